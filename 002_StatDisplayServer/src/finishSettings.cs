/*
 * Asks the cloud service to wrap up the loaded event and, if the call succeeds, marks that event
 * read-only on the helper. The caller fills the label with RefreshSettings and calls LoadCheck,
 * which closes the dialog with a message when no event is loaded or the event is already
 * read-only. The request sends the event's own user, password and ID from the helper, so an event
 * must have been applied there first. Every way of closing hands focus back to the main form.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using QuavaVik;

namespace StatDisplayServer
{
    /// <summary>
    /// Wraps up the loaded event in the DrariNex Cloud, after which it is read-only.
    /// </summary>
    public class finishSettings : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblInfo;
        private Label lblEvent;
        private Button btnWrapUp;
        private Button btnCancel;

        private mainForm main;
        private DrariNexHelpers helper;

        public finishSettings(mainForm main, DrariNexHelpers helper)
        {
            this.main = main;
            this.helper = helper;
            InitializeComponent();
        }

        public void RefreshSettings()
        {
            // The date line is left out when the date is empty. A title "Cup", no date and ID "42"
            // show as "Cup\r\nEvent ID: 42"; with date "Day 2" the text is "Cup\r\n(Day
            // 2)\r\nEvent ID: 42".
            lblEvent.Text = helper.EventTitle + (String.IsNullOrEmpty(helper.EventDate) ? "" : "\r\n(" + helper.EventDate + ")") + "\r\nEvent ID: " + helper.EventId;
        }

        public void LoadCheck()
        {
            // The empty-ID check comes first, so a missing event is reported even if the read-only
            // flag is still set.
            if (String.IsNullOrEmpty(helper.EventId))
            {
                MessageBox.Show("No event is loaded. Load an event before wrapping it up.", "Wrap Up Event");
                Close();
            }
            else if (helper.EventReadOnly)
            {
                MessageBox.Show("This event has already been wrapped up and is read-only.", "Wrap Up Event");
                Close();
            }
        }

        private void btnWrapUp_Click(object sender, EventArgs e)
        {
            // Arguments after the method name go in name/value pairs.
            XmlDocument reply = helper.CallService("wrapUpEvent", "User", helper.EventUser, "Password", helper.EventPass, "EventID", helper.EventId);
            // Only a reply whose root element is BCSResponse counts as success. Any other root is
            // treated as an error message.
            if (reply != null && reply.DocumentElement.Name == "BCSResponse")
            {
                // Setting the flag makes LoadCheck refuse this event the next time the dialog
                // opens.
                helper.EventReadOnly = true;
                MessageBox.Show("The event has been wrapped up. No more data can be sent to it.", "Wrap Up Event");
                Close();
            }
            else
            {
                // A null reply means the service could not be reached. Otherwise the error root's
                // text is shown. The dialog stays open so the user can try again.
                MessageBox.Show("The event could not be wrapped up" + (reply == null ? ": the DrariNex Cloud could not be reached." : ":\r\n" + reply.DocumentElement.InnerText), "Wrap Up Event", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void finishSettings_FormClosed(object sender, FormClosedEventArgs e)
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
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblEvent = new System.Windows.Forms.Label();
            this.btnWrapUp = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(340, 36);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "Wrapping up marks the event as final. No more stats can be sent to it afterwards.";
            // 
            // lblEvent
            // 
            this.lblEvent.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEvent.Location = new System.Drawing.Point(12, 54);
            this.lblEvent.Name = "lblEvent";
            this.lblEvent.Size = new System.Drawing.Size(340, 54);
            this.lblEvent.TabIndex = 1;
            this.lblEvent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnWrapUp
            // 
            this.btnWrapUp.Location = new System.Drawing.Point(158, 120);
            this.btnWrapUp.Name = "btnWrapUp";
            this.btnWrapUp.Size = new System.Drawing.Size(100, 27);
            this.btnWrapUp.TabIndex = 2;
            this.btnWrapUp.Text = "Wrap Up";
            this.btnWrapUp.UseVisualStyleBackColor = true;
            this.btnWrapUp.Click += new System.EventHandler(this.btnWrapUp_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(265, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 27);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // finishSettings
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(364, 159);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblEvent);
            this.Controls.Add(this.btnWrapUp);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "finishSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Wrap Up Event";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.finishSettings_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
