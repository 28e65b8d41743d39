namespace RealSonde;

partial class SettingsForm
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblRtl;
    private System.Windows.Forms.ComboBox cmbRtl;
    private System.Windows.Forms.Label lblPpm;
    private System.Windows.Forms.NumericUpDown numPpm;
    private System.Windows.Forms.Label lblGain;
    private System.Windows.Forms.ComboBox cmbGain;
    private System.Windows.Forms.Label lblPosition;
    private System.Windows.Forms.Label lblLatitude;
    private System.Windows.Forms.TextBox txtLatitude;
    private System.Windows.Forms.Label lblLongitude;
    private System.Windows.Forms.TextBox txtLongitude;
    private System.Windows.Forms.Label lblAltitude;
    private System.Windows.Forms.TextBox txtStationAlt;
    private System.Windows.Forms.Label lblAltitudeUnit;
    private System.Windows.Forms.Label lblCallsign;
    private System.Windows.Forms.TextBox txtCallsign;
    private System.Windows.Forms.Label lblEmail;
    private System.Windows.Forms.TextBox txtEmail;
    private System.Windows.Forms.Label lblDistance;
    private System.Windows.Forms.NumericUpDown numDistance;
    private System.Windows.Forms.Label lblDistanceUnit;
    private System.Windows.Forms.Button btnEmailSettings;
    private System.Windows.Forms.GroupBox grpStatusText;
    private System.Windows.Forms.Label lblAntenna;
    private System.Windows.Forms.TextBox txtAntenna;
    private System.Windows.Forms.Label lblRadio;
    private System.Windows.Forms.TextBox txtRadio;
    private System.Windows.Forms.Label lblSoftware;
    private System.Windows.Forms.Label lblSoftwareValue;
    private System.Windows.Forms.Label lblLanguage;
    private System.Windows.Forms.ComboBox cmbLanguage;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lblRtl = new System.Windows.Forms.Label();
        cmbRtl = new System.Windows.Forms.ComboBox();
        lblPpm = new System.Windows.Forms.Label();
        numPpm = new System.Windows.Forms.NumericUpDown();
        lblGain = new System.Windows.Forms.Label();
        cmbGain = new System.Windows.Forms.ComboBox();
        lblPosition = new System.Windows.Forms.Label();
        lblLatitude = new System.Windows.Forms.Label();
        txtLatitude = new System.Windows.Forms.TextBox();
        lblLongitude = new System.Windows.Forms.Label();
        txtLongitude = new System.Windows.Forms.TextBox();
        lblAltitude = new System.Windows.Forms.Label();
        txtStationAlt = new System.Windows.Forms.TextBox();
        lblAltitudeUnit = new System.Windows.Forms.Label();
        lblCallsign = new System.Windows.Forms.Label();
        txtCallsign = new System.Windows.Forms.TextBox();
        lblEmail = new System.Windows.Forms.Label();
        txtEmail = new System.Windows.Forms.TextBox();
        lblDistance = new System.Windows.Forms.Label();
        numDistance = new System.Windows.Forms.NumericUpDown();
        lblDistanceUnit = new System.Windows.Forms.Label();
        btnEmailSettings = new System.Windows.Forms.Button();
        grpStatusText = new System.Windows.Forms.GroupBox();
        lblAntenna = new System.Windows.Forms.Label();
        txtAntenna = new System.Windows.Forms.TextBox();
        lblRadio = new System.Windows.Forms.Label();
        txtRadio = new System.Windows.Forms.TextBox();
        lblSoftware = new System.Windows.Forms.Label();
        lblSoftwareValue = new System.Windows.Forms.Label();
        lblLanguage = new System.Windows.Forms.Label();
        cmbLanguage = new System.Windows.Forms.ComboBox();
        btnOK = new System.Windows.Forms.Button();
        btnCancel = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)numPpm).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numDistance).BeginInit();
        grpStatusText.SuspendLayout();
        SuspendLayout();
        // 
        // lblRtl
        // 
        lblRtl.Location = new System.Drawing.Point(13, 17);
        lblRtl.Size = new System.Drawing.Size(73, 23);
        lblRtl.Text = "RTL stick:";
        // 
        // cmbRtl
        // 
        cmbRtl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cmbRtl.DropDownWidth = 410;
        cmbRtl.Location = new System.Drawing.Point(86, 14);
        cmbRtl.Name = "cmbRtl";
        cmbRtl.Size = new System.Drawing.Size(309, 23);
        // 
        // lblPpm
        // 
        lblPpm.Location = new System.Drawing.Point(580, 17);
        lblPpm.Size = new System.Drawing.Size(39, 23);
        lblPpm.Text = "PPM:";
        // 
        // numPpm
        // 
        numPpm.Location = new System.Drawing.Point(625, 14);
        numPpm.Maximum = new decimal(new int[] { 150, 0, 0, 0 });
        numPpm.Minimum = new decimal(new int[] { 150, 0, 0, int.MinValue });
        numPpm.Name = "numPpm";
        numPpm.Size = new System.Drawing.Size(82, 23);
        // 
        // lblGain
        // 
        lblGain.Location = new System.Drawing.Point(406, 17);
        lblGain.Size = new System.Drawing.Size(61, 23);
        lblGain.Text = "Erősítés:";
        // 
        // cmbGain
        // 
        cmbGain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
        cmbGain.Location = new System.Drawing.Point(470, 14);
        cmbGain.Name = "cmbGain";
        cmbGain.Size = new System.Drawing.Size(97, 23);
        // 
        // lblPosition
        // 
        lblPosition.Location = new System.Drawing.Point(13, 49);
        lblPosition.Size = new System.Drawing.Size(108, 23);
        lblPosition.Text = "Saját pozíció:";
        // 
        // lblLatitude
        // 
        lblLatitude.Location = new System.Drawing.Point(121, 49);
        lblLatitude.Size = new System.Drawing.Size(70, 23);
        lblLatitude.Text = "Szélesség:";
        // 
        // txtLatitude
        // 
        txtLatitude.Location = new System.Drawing.Point(194, 46);
        txtLatitude.Name = "txtLatitude";
        txtLatitude.Size = new System.Drawing.Size(100, 23);
        // 
        // lblLongitude
        // 
        lblLongitude.Location = new System.Drawing.Point(302, 49);
        lblLongitude.Size = new System.Drawing.Size(83, 23);
        lblLongitude.Text = "Hosszúság:";
        // 
        // txtLongitude
        // 
        txtLongitude.Location = new System.Drawing.Point(387, 46);
        txtLongitude.Name = "txtLongitude";
        txtLongitude.Size = new System.Drawing.Size(103, 23);
        // 
        // lblAltitude
        // 
        lblAltitude.Location = new System.Drawing.Point(501, 49);
        lblAltitude.Size = new System.Drawing.Size(76, 23);
        lblAltitude.Text = "Magasság:";
        // 
        // txtStationAlt
        // 
        txtStationAlt.Location = new System.Drawing.Point(580, 46);
        txtStationAlt.Name = "txtStationAlt";
        txtStationAlt.Size = new System.Drawing.Size(87, 23);
        // 
        // lblAltitudeUnit
        // 
        lblAltitudeUnit.Location = new System.Drawing.Point(677, 49);
        lblAltitudeUnit.Size = new System.Drawing.Size(22, 23);
        lblAltitudeUnit.Text = "m";
        // 
        // lblCallsign
        // 
        lblCallsign.Location = new System.Drawing.Point(13, 81);
        lblCallsign.Size = new System.Drawing.Size(140, 23);
        lblCallsign.Text = "SondeHub azonosító:";
        // 
        // txtCallsign
        // 
        txtCallsign.Location = new System.Drawing.Point(154, 78);
        txtCallsign.MaxLength = 30;
        txtCallsign.Name = "txtCallsign";
        txtCallsign.Size = new System.Drawing.Size(234, 23);
        // 
        // lblEmail
        // 
        lblEmail.Location = new System.Drawing.Point(13, 113);
        lblEmail.Size = new System.Drawing.Size(140, 23);
        lblEmail.Text = "E-mail cím:";
        // 
        // txtEmail
        // 
        txtEmail.Location = new System.Drawing.Point(154, 110);
        txtEmail.Name = "txtEmail";
        txtEmail.Size = new System.Drawing.Size(218, 23);
        // 
        // lblDistance
        // 
        lblDistance.Location = new System.Drawing.Point(381, 113);
        lblDistance.Size = new System.Drawing.Size(65, 23);
        lblDistance.Text = "Értesítés:";
        // 
        // numDistance
        // 
        numDistance.Location = new System.Drawing.Point(448, 110);
        numDistance.Maximum = new decimal(new int[] { 20000, 0, 0, 0 });
        numDistance.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        numDistance.Name = "numDistance";
        numDistance.Size = new System.Drawing.Size(78, 23);
        numDistance.Value = new decimal(new int[] { 200, 0, 0, 0 });
        // 
        // lblDistanceUnit
        // 
        lblDistanceUnit.Location = new System.Drawing.Point(532, 113);
        lblDistanceUnit.Size = new System.Drawing.Size(26, 23);
        lblDistanceUnit.Text = "km";
        // 
        // btnEmailSettings
        // 
        btnEmailSettings.Location = new System.Drawing.Point(564, 108);
        btnEmailSettings.Name = "btnEmailSettings";
        btnEmailSettings.Size = new System.Drawing.Size(166, 28);
        btnEmailSettings.Text = "E-mail beállítások...";
        // 
        // grpStatusText
        // 
        grpStatusText.Controls.Add(lblAntenna);
        grpStatusText.Controls.Add(txtAntenna);
        grpStatusText.Controls.Add(lblRadio);
        grpStatusText.Controls.Add(txtRadio);
        grpStatusText.Controls.Add(lblSoftware);
        grpStatusText.Controls.Add(lblSoftwareValue);
        grpStatusText.Location = new System.Drawing.Point(13, 142);
        grpStatusText.Name = "grpStatusText";
        grpStatusText.Size = new System.Drawing.Size(717, 109);
        grpStatusText.TabStop = false;
        grpStatusText.Text = "Status text";
        // 
        // lblAntenna
        // 
        lblAntenna.Location = new System.Drawing.Point(12, 20);
        lblAntenna.Size = new System.Drawing.Size(122, 23);
        lblAntenna.Text = "Antenna:";
        // 
        // txtAntenna
        // 
        txtAntenna.Location = new System.Drawing.Point(141, 17);
        txtAntenna.MaxLength = 120;
        txtAntenna.Name = "txtAntenna";
        txtAntenna.Size = new System.Drawing.Size(559, 23);
        // 
        // lblRadio
        // 
        lblRadio.Location = new System.Drawing.Point(12, 49);
        lblRadio.Size = new System.Drawing.Size(122, 23);
        lblRadio.Text = "Radio:";
        // 
        // txtRadio
        // 
        txtRadio.Location = new System.Drawing.Point(141, 46);
        txtRadio.MaxLength = 120;
        txtRadio.Name = "txtRadio";
        txtRadio.Size = new System.Drawing.Size(559, 23);
        // 
        // lblSoftware
        // 
        lblSoftware.Location = new System.Drawing.Point(12, 78);
        lblSoftware.Size = new System.Drawing.Size(122, 23);
        lblSoftware.Text = "Software:";
        // 
        // lblSoftwareValue
        // 
        lblSoftwareValue.Location = new System.Drawing.Point(141, 78);
        lblSoftwareValue.Name = "lblSoftwareValue";
        lblSoftwareValue.Size = new System.Drawing.Size(559, 23);
        lblSoftwareValue.Text = AppInfo.DisplayName + " (by N0CALL)";
        // 
        // lblLanguage
        // 
        lblLanguage.Location = new System.Drawing.Point(409, 81);
        lblLanguage.Name = "lblLanguage";
        lblLanguage.Size = new System.Drawing.Size(68, 23);
        lblLanguage.Text = "Nyelv:";
        // 
        // cmbLanguage
        // 
        cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cmbLanguage.Items.AddRange(new object[] { "Magyar", "English" });
        cmbLanguage.Location = new System.Drawing.Point(479, 78);
        cmbLanguage.Name = "cmbLanguage";
        cmbLanguage.Size = new System.Drawing.Size(145, 23);
        // 
        // btnOK
        // 
        btnOK.DialogResult = System.Windows.Forms.DialogResult.None;
        btnOK.Location = new System.Drawing.Point(538, 263);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(94, 29);
        btnOK.Text = "OK";
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(639, 263);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(91, 29);
        btnCancel.Text = "Mégse";
        // 
        // SettingsForm
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(748, 307);
        Controls.Add(lblRtl);
        Controls.Add(cmbRtl);
        Controls.Add(lblPpm);
        Controls.Add(numPpm);
        Controls.Add(lblGain);
        Controls.Add(cmbGain);
        Controls.Add(lblPosition);
        Controls.Add(lblLatitude);
        Controls.Add(txtLatitude);
        Controls.Add(lblLongitude);
        Controls.Add(txtLongitude);
        Controls.Add(lblAltitude);
        Controls.Add(txtStationAlt);
        Controls.Add(lblAltitudeUnit);
        Controls.Add(lblCallsign);
        Controls.Add(txtCallsign);
        Controls.Add(lblEmail);
        Controls.Add(txtEmail);
        Controls.Add(lblDistance);
        Controls.Add(numDistance);
        Controls.Add(lblDistanceUnit);
        Controls.Add(btnEmailSettings);
        Controls.Add(grpStatusText);
        Controls.Add(lblLanguage);
        Controls.Add(cmbLanguage);
        Controls.Add(btnOK);
        Controls.Add(btnCancel);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Beállítások";
        ((System.ComponentModel.ISupportInitialize)numPpm).EndInit();
        ((System.ComponentModel.ISupportInitialize)numDistance).EndInit();
        grpStatusText.ResumeLayout(false);
        grpStatusText.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
