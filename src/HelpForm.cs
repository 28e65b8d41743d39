/*
 * Help window with a Hungarian and an English read-only page stacked in the same docked area. The
 * constructor shows only the page for Localization.CurrentLanguage and localizes the title and
 * close button, skipping this in the designer.
 */
using System.ComponentModel;

namespace RealSonde
{
    public class HelpForm : Form
    {
        private IContainer components;
        private Panel bottomPanel;
        private Button buttonClose;
        private RichTextBox helpTextHungarian;
        private RichTextBox helpTextEnglish;

        /// <summary>
        /// Creates the help window and selects the page for the active language.
        /// </summary>
        public HelpForm()
        {
            InitializeComponent();

            // No language switching at design time.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // Only "en", in any letter case, selects English; every other value shows the
            // Hungarian page.
            var english = string.Equals(Localization.CurrentLanguage, "en", StringComparison.OrdinalIgnoreCase);
            helpTextHungarian.Visible = !english;
            helpTextEnglish.Visible = english;
            // Both pages are docked to Fill over the same area, so the visible page is also raised
            // to the top of the z-order.
            if (english) helpTextEnglish.BringToFront();
            else helpTextHungarian.BringToFront();

            Text = Localization.T("Súgó", "Help") + " – " + AppInfo.DisplayName;
            buttonClose.Text = Localization.T("Bezárás", "Close");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                components?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HelpForm));
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.helpTextHungarian = new System.Windows.Forms.RichTextBox();
            this.helpTextEnglish = new System.Windows.Forms.RichTextBox();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();

            // bottomPanel
            this.bottomPanel.Controls.Add(this.buttonClose);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 381);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Padding = new System.Windows.Forms.Padding(12, 8, 12, 8);
            this.bottomPanel.Size = new System.Drawing.Size(624, 56);
            this.bottomPanel.TabIndex = 2;

            // buttonClose
            this.buttonClose.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(522, 12);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(90, 30);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Bezárás";
            this.buttonClose.UseVisualStyleBackColor = true;

            // helpTextHungarian
            this.helpTextHungarian.BackColor = System.Drawing.SystemColors.Window;
            this.helpTextHungarian.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.helpTextHungarian.Dock = System.Windows.Forms.DockStyle.Fill;
            this.helpTextHungarian.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.helpTextHungarian.Location = new System.Drawing.Point(0, 0);
            this.helpTextHungarian.Margin = new System.Windows.Forms.Padding(12);
            this.helpTextHungarian.Name = "helpTextHungarian";
            this.helpTextHungarian.ReadOnly = true;
            this.helpTextHungarian.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.helpTextHungarian.Size = new System.Drawing.Size(624, 381);
            this.helpTextHungarian.TabIndex = 0;
            this.helpTextHungarian.Text = resources.GetString("helpTextHungarian.Text");

            // helpTextEnglish (hidden by default; the language page is swapped at runtime)
            this.helpTextEnglish.BackColor = System.Drawing.SystemColors.Window;
            this.helpTextEnglish.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.helpTextEnglish.Dock = System.Windows.Forms.DockStyle.Fill;
            this.helpTextEnglish.Font = new System.Drawing.Font("Segoe UI Semibold", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.helpTextEnglish.Location = new System.Drawing.Point(0, 0);
            this.helpTextEnglish.Margin = new System.Windows.Forms.Padding(12);
            this.helpTextEnglish.Name = "helpTextEnglish";
            this.helpTextEnglish.ReadOnly = true;
            this.helpTextEnglish.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.helpTextEnglish.Size = new System.Drawing.Size(624, 381);
            this.helpTextEnglish.TabIndex = 1;
            this.helpTextEnglish.Text = "Real Sonde \n\nXX0XXX\n\noperator@sonde.example";
            this.helpTextEnglish.Visible = false;

            // HelpForm
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(624, 437);
            this.Controls.Add(this.helpTextEnglish);
            this.Controls.Add(this.helpTextHungarian);
            this.Controls.Add(this.bottomPanel);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(480, 320);
            this.Name = "HelpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Súgó – Real Sonde";
            this.bottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
