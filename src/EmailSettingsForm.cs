/*
 * Dialog for editing the SMTP server, port and username kept in AppSettings, while the password
 * lives only in the form and is read through Password. The settings constructor fills the fields
 * from the stored configuration. The caller copies them back with ApplyTo after the dialog closes.
 * The test button builds a throwaway settings object from the current fields and sends through
 * EmailAlertService without changing the caller's configuration.
 */
using System.ComponentModel;
using RealSonde.Models;

namespace RealSonde
{
    public class EmailSettingsForm : Form
    {
        private IContainer components;
        private Label lblServer;
        private TextBox txtServer;
        private Label lblPort;
        private NumericUpDown numPort;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnTest;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>The current SMTP password as typed (never stored in the configuration).</summary>
        public string Password => txtPassword.Text;

        // Recipient of the test message.
        private string _testRecipient = "";
        /// <summary>
        /// Language for the test-result messages: any value other than "en" shows the Hungarian
        /// text.
        /// </summary>
        private string _language = "hu";

        public EmailSettingsForm() => InitializeComponent();

        public EmailSettingsForm(AppSettings cfg, string transientPassword) : this()
        {
            txtServer.Text = cfg.SmtpServer;
            // Clamped to the control's 1–65535 range, because setting Value outside
            // Minimum/Maximum throws; a stored 0, for example, shows as 1.
            numPort.Value = Math.Clamp(cfg.SmtpPort, 1, 65535);
            txtUser.Text = cfg.SmtpUsername;
            txtPassword.Text = transientPassword;
            _testRecipient = cfg.Email;
            _language = cfg.Language;
            ApplyLanguage(cfg.Language);
            // Wired only here, so a form built with the parameterless constructor has a test
            // button that does nothing.
            btnTest.Click += async (_, _) => await SendTestEmailAsync();
        }

        private void ApplyLanguage(string language)
        {
            string T(string hu, string en) => Localization.For(language, hu, en);
            Text = T("E-mail beállítások", "E-mail settings");
            lblServer.Text = T("SMTP-kiszolgáló:", "SMTP server:");
            // The label reads the same in both languages, so it is not passed through the
            // translator.
            lblPort.Text = "SMTP port:";
            lblUser.Text = T("Felhasználó:", "Username:");
            lblPassword.Text = T("Jelszó:", "Password:");
            btnCancel.Text = T("Mégse", "Cancel");
            btnTest.Text = T("Tesztüzenet küldése", "Send test message");
        }

        /// <summary>
        /// Sends a test message with the values currently in the form (without saving them) and
        /// reports the result straight away, so the settings can be sanity-checked before closing.
        /// </summary>
        private async Task SendTestEmailAsync()
        {
            // The recipient and language come from the configuration passed in when the dialog
            // opened, because the form has no fields for them.
            var cfg = new AppSettings { Email = _testRecipient, Language = _language };
            // Copies server, port and user only; the password goes to the send call separately and
            // is never written into settings.
            ApplyTo(cfg);
            // Disabled during the send so tests cannot overlap; the finally block re-enables it
            // even when the send throws.
            btnTest.Enabled = false;
            try
            {
                await RealSonde.Services.EmailAlertService.SendTestEmailAsync(cfg, txtPassword.Text);
                MessageBox.Show(this, Localization.For(_language, "Tesztüzenet elküldve.", "Test message sent."),
                    "Real Sonde", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Localization.For(_language, "Tesztüzenet küldési hiba: ", "Test message error: ") + ex.Message,
                    "Real Sonde", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { btnTest.Enabled = true; }
        }

        /// <summary>Writes the form fields back into the given configuration object.</summary>
        public void ApplyTo(AppSettings cfg)
        {
            cfg.SmtpServer = txtServer.Text.Trim();
            cfg.SmtpPort = (int)numPort.Value;
            cfg.SmtpUsername = txtUser.Text.Trim();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            lblServer = new Label();
            txtServer = new TextBox();
            lblPort = new Label();
            numPort = new NumericUpDown();
            lblUser = new Label();
            txtUser = new TextBox();
            lblPassword = new Label();
            txtPassword = new TextBox();
            btnTest = new Button();
            btnOK = new Button();
            btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)numPort).BeginInit();
            SuspendLayout();

            // lblServer
            lblServer.Location = new Point(15, 22);
            lblServer.Size = new Size(110, 21);
            lblServer.Text = "SMTP-kiszolgáló:";

            // txtServer
            txtServer.Location = new Point(140, 18);
            txtServer.Size = new Size(289, 23);

            // lblPort
            lblPort.Location = new Point(15, 61);
            lblPort.Size = new Size(110, 21);
            lblPort.Text = "SMTP-port:";

            // numPort
            numPort.Location = new Point(140, 57);
            numPort.Size = new Size(93, 23);
            numPort.Minimum = 1;
            numPort.Maximum = 65535;
            numPort.Value = 465;

            // lblUser
            lblUser.Location = new Point(15, 99);
            lblUser.Size = new Size(110, 21);
            lblUser.Text = "Felhasználó:";

            // txtUser
            txtUser.Location = new Point(140, 95);
            txtUser.Size = new Size(289, 23);

            // lblPassword
            lblPassword.Location = new Point(15, 137);
            lblPassword.Size = new Size(110, 21);
            lblPassword.Text = "Jelszó:";

            // txtPassword
            txtPassword.Location = new Point(140, 133);
            txtPassword.Size = new Size(289, 23);
            txtPassword.UseSystemPasswordChar = true;

            // btnTest
            btnTest.Location = new Point(15, 174);
            btnTest.Name = "btnTest";
            btnTest.Size = new Size(171, 28);
            btnTest.Text = "Tesztüzenet küldése";
            btnTest.UseVisualStyleBackColor = true;

            // btnOK
            btnOK.Location = new Point(240, 174);
            btnOK.Size = new Size(88, 28);
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;

            // btnCancel
            btnCancel.Location = new Point(340, 174);
            btnCancel.Size = new Size(88, 28);
            btnCancel.Text = "Mégse";
            btnCancel.DialogResult = DialogResult.Cancel;

            // EmailSettingsForm
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(449, 217);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "E-mail beállítások";
            Controls.Add(lblServer);
            Controls.Add(txtServer);
            Controls.Add(lblPort);
            Controls.Add(numPort);
            Controls.Add(lblUser);
            Controls.Add(txtUser);
            Controls.Add(lblPassword);
            Controls.Add(txtPassword);
            Controls.Add(btnTest);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            ((System.ComponentModel.ISupportInitialize)numPort).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
