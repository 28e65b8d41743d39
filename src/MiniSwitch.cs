using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace RealSonde;

/// <summary>
/// A small on/off switch: a rounded track with a knob that sits on the right when on. A click or
/// Space toggles it while Enabled; setting Checked from code raises CheckedChanged as well.
/// </summary>
public class MiniSwitch : Control
{
    private bool _checked;

    public MiniSwitch()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
                 ControlStyles.UserPaint | ControlStyles.Selectable, true);
        Cursor = Cursors.Hand;
    }

    public event EventHandler? CheckedChanged;

    [DefaultValue(false)]
    public bool Checked
    {
        get => _checked;
        set
        {
            if (_checked == value) return;
            _checked = value;
            Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        if (Enabled) Checked = !Checked;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (Enabled && e.KeyCode == Keys.Space) Checked = !Checked;
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        base.OnEnabledChanged(e);
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(BackColor);
        // The track is 30x16 centred in the control; the knob is a circle inside it.
        var track = new Rectangle((Width - 30) / 2, (Height - 16) / 2, 30, 16);
        Color trackColor = !Enabled ? Color.Gainsboro : _checked ? Color.FromArgb(0, 120, 215) : Color.DarkGray;
        using (var path = new GraphicsPath())
        {
            path.AddArc(track.Left, track.Top, track.Height, track.Height, 90, 180);
            path.AddArc(track.Right - track.Height, track.Top, track.Height, track.Height, 270, 180);
            path.CloseFigure();
            using var brush = new SolidBrush(trackColor);
            g.FillPath(brush, path);
        }
        int knob = track.Height - 4;
        int x = _checked ? track.Right - knob - 2 : track.Left + 2;
        using var knobBrush = new SolidBrush(Enabled ? Color.White : Color.WhiteSmoke);
        g.FillEllipse(knobBrush, x, track.Top + 2, knob, knob);
        if (Focused) ControlPaint.DrawFocusRectangle(g, ClientRectangle);
    }
}
