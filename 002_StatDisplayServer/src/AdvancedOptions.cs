/*
 * Shows the listener address and port, local XML copy, auto-refresh, update-check and logging
 * settings in a dialog and writes them back on Save. Edits go to the settings object taken from
 * helper.set. The constructor leaves the controls at their designer defaults, so RefreshSettings
 * must run before the dialog is shown. Save, Cancel, Escape and the window's close button all end
 * in FormClosed, which hands focus back to the main form.
 */
using System;
using System.Windows.Forms;
using QuavaVik;

namespace StatDisplayServer
{
    /// <summary>
    /// Edits the listener's connection, local XML copy, refresh, update and logging settings.
    /// </summary>
    public class AdvancedOptions : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblAddress;
        private Label lblPort;
        private Label lblSaveLocation;
        private Label lblLogfile;
        private TextBox txtListeningAddress;
        private NumericUpDown numListeningPort;
        private CheckBox chkSaveXml;
        private TextBox txtSaveLocation;
        private CheckBox chkAutoRefresh;
        private CheckBox chkCheckUpdates;
        private CheckBox chkLogging;
        private TextBox txtLogfile;
        private Button btnSave;
        private Button btnCancel;

        private mainForm main;
        private DrariNexSettings set;

        public AdvancedOptions(DrariNexHelpers helper, mainForm main)
        {
            this.main = main;
            set = helper.set;
            InitializeComponent();
        }

        public void RefreshSettings()
        {
            txtListeningAddress.Text = set.listeningAddress;
            // NumericUpDown throws when Value falls outside Minimum..Maximum (1..65535), so the
            // stored port is clamped first: a stored 0 shows as 1 and 70000 shows as 65535.
            numListeningPort.Value = Math.Max(numListeningPort.Minimum, Math.Min(numListeningPort.Maximum, set.listeningPort));
            chkSaveXml.Checked = set.saveXml;
            txtSaveLocation.Text = set.saveLocation;
            chkAutoRefresh.Checked = set.autoRefresh;
            chkCheckUpdates.Checked = set.checkUpdates;
            chkLogging.Checked = set.logging;
            txtLogfile.Text = set.logfile;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Text fields are trimmed, so "  host " is stored as "host", and an all-space entry is
            // stored as an empty string.
            set.listeningAddress = txtListeningAddress.Text.Trim();
            // The cast cannot overflow because the control only holds whole values from 1 to
            // 65535.
            set.listeningPort = (int)numListeningPort.Value;
            set.saveXml = chkSaveXml.Checked;
            set.saveLocation = txtSaveLocation.Text.Trim();
            set.autoRefresh = chkAutoRefresh.Checked;
            set.checkUpdates = chkCheckUpdates.Checked;
            set.logging = chkLogging.Checked;
            set.logfile = txtLogfile.Text.Trim();
            // Saving comes before Close because Close raises FormClosed, which reactivates the
            // main form, and by then the new values are already stored.
            set.Save();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Nothing is written back, so the settings object keeps its values from before the
            // dialog opened.
            Close();
        }

        private void AdvancedOptions_FormClosed(object sender, FormClosedEventArgs e)
        {
            main.ActivateMain();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblAddress = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblSaveLocation = new System.Windows.Forms.Label();
            this.lblLogfile = new System.Windows.Forms.Label();
            this.txtListeningAddress = new System.Windows.Forms.TextBox();
            this.numListeningPort = new System.Windows.Forms.NumericUpDown();
            this.chkSaveXml = new System.Windows.Forms.CheckBox();
            this.txtSaveLocation = new System.Windows.Forms.TextBox();
            this.chkAutoRefresh = new System.Windows.Forms.CheckBox();
            this.chkCheckUpdates = new System.Windows.Forms.CheckBox();
            this.chkLogging = new System.Windows.Forms.CheckBox();
            this.txtLogfile = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numListeningPort)).BeginInit();
            this.SuspendLayout();
            // 
            // lblAddress
            // 
            this.lblAddress.Location = new System.Drawing.Point(12, 15);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(150, 20);
            this.lblAddress.TabIndex = 0;
            this.lblAddress.Text = "Scoring app address:";
            // 
            // txtListeningAddress
            // 
            this.txtListeningAddress.Location = new System.Drawing.Point(165, 12);
            this.txtListeningAddress.Name = "txtListeningAddress";
            this.txtListeningAddress.Size = new System.Drawing.Size(200, 20);
            this.txtListeningAddress.TabIndex = 1;
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(12, 41);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(150, 20);
            this.lblPort.TabIndex = 2;
            this.lblPort.Text = "Scoring app port:";
            // 
            // numListeningPort
            // 
            this.numListeningPort.Location = new System.Drawing.Point(165, 38);
            this.numListeningPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numListeningPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numListeningPort.Name = "numListeningPort";
            this.numListeningPort.Size = new System.Drawing.Size(80, 20);
            this.numListeningPort.TabIndex = 3;
            this.numListeningPort.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // chkSaveXml
            // 
            this.chkSaveXml.Location = new System.Drawing.Point(12, 70);
            this.chkSaveXml.Name = "chkSaveXml";
            this.chkSaveXml.Size = new System.Drawing.Size(353, 20);
            this.chkSaveXml.TabIndex = 4;
            this.chkSaveXml.Text = "Save the returned stats XML to local files";
            this.chkSaveXml.UseVisualStyleBackColor = true;
            // 
            // lblSaveLocation
            // 
            this.lblSaveLocation.Location = new System.Drawing.Point(12, 96);
            this.lblSaveLocation.Name = "lblSaveLocation";
            this.lblSaveLocation.Size = new System.Drawing.Size(353, 18);
            this.lblSaveLocation.TabIndex = 5;
            this.lblSaveLocation.Text = "Files to save to (separate with \";\"):";
            // 
            // txtSaveLocation
            // 
            this.txtSaveLocation.Location = new System.Drawing.Point(12, 117);
            this.txtSaveLocation.Name = "txtSaveLocation";
            this.txtSaveLocation.Size = new System.Drawing.Size(353, 20);
            this.txtSaveLocation.TabIndex = 6;
            // 
            // chkAutoRefresh
            // 
            this.chkAutoRefresh.Location = new System.Drawing.Point(12, 146);
            this.chkAutoRefresh.Name = "chkAutoRefresh";
            this.chkAutoRefresh.Size = new System.Drawing.Size(353, 20);
            this.chkAutoRefresh.TabIndex = 7;
            this.chkAutoRefresh.Text = "Refresh the loaded event every 4 minutes";
            this.chkAutoRefresh.UseVisualStyleBackColor = true;
            // 
            // chkCheckUpdates
            // 
            this.chkCheckUpdates.Location = new System.Drawing.Point(12, 170);
            this.chkCheckUpdates.Name = "chkCheckUpdates";
            this.chkCheckUpdates.Size = new System.Drawing.Size(353, 20);
            this.chkCheckUpdates.TabIndex = 8;
            this.chkCheckUpdates.Text = "Check for updates at start";
            this.chkCheckUpdates.UseVisualStyleBackColor = true;
            // 
            // chkLogging
            // 
            this.chkLogging.Location = new System.Drawing.Point(12, 194);
            this.chkLogging.Name = "chkLogging";
            this.chkLogging.Size = new System.Drawing.Size(353, 20);
            this.chkLogging.TabIndex = 9;
            this.chkLogging.Text = "Write the activity log to a file";
            this.chkLogging.UseVisualStyleBackColor = true;
            // 
            // lblLogfile
            // 
            this.lblLogfile.Location = new System.Drawing.Point(12, 220);
            this.lblLogfile.Name = "lblLogfile";
            this.lblLogfile.Size = new System.Drawing.Size(353, 18);
            this.lblLogfile.TabIndex = 10;
            this.lblLogfile.Text = "Log file:";
            // 
            // txtLogfile
            // 
            this.txtLogfile.Location = new System.Drawing.Point(12, 241);
            this.txtLogfile.Name = "txtLogfile";
            this.txtLogfile.Size = new System.Drawing.Size(353, 20);
            this.txtLogfile.TabIndex = 11;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(184, 276);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(87, 27);
            this.btnSave.TabIndex = 12;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(278, 276);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 27);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AdvancedOptions
            // 
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(379, 315);
            this.Controls.Add(this.lblAddress);
            this.Controls.Add(this.txtListeningAddress);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.numListeningPort);
            this.Controls.Add(this.chkSaveXml);
            this.Controls.Add(this.lblSaveLocation);
            this.Controls.Add(this.txtSaveLocation);
            this.Controls.Add(this.chkAutoRefresh);
            this.Controls.Add(this.chkCheckUpdates);
            this.Controls.Add(this.chkLogging);
            this.Controls.Add(this.lblLogfile);
            this.Controls.Add(this.txtLogfile);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Advanced Settings";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AdvancedOptions_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.numListeningPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
