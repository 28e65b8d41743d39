namespace RealSonde
{
    /// <summary>
    /// NumericUpDown tuned for frequencies: besides the up/down arrows it also responds to the
    /// mouse wheel (scroll up = higher frequency), and holding <c>Ctrl</c> while scrolling switches
    /// to a 0.001 step for fine tuning.
    /// </summary>
    public class FrequencyUpDown : NumericUpDown
    {
        /// <summary>
        /// Base is not called, so the built-in wheel step is not applied on top of this one.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (!Enabled || e.Delta == 0)
                return;

            // Ctrl always uses 0.001, regardless of Increment.
            decimal step = ModifierKeys.HasFlag(Keys.Control) ? 0.001m : Increment;
            // One notch is 120 delta units. Holding the wheel repeats WM_MOUSEWHEEL, so e.Delta can
            // be a multiple of 120 (several notches per message) - count each full 120 as one step,
            // otherwise scrolling uses only the trigger notch of every burst and feels like it skips.
            decimal delta = Math.Sign(e.Delta) * step * Math.Max(1, Math.Abs(e.Delta / 120));
            // With Increment 0.01, a delta of -360 lowers the value by 0.03. A delta of 40 still
            // moves one step. Clamping keeps fast scrolls from throwing at the limits.
            Value = Math.Clamp(Value + delta, Minimum, Maximum);
        }
    }
}
