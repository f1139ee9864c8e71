/*
 * Fetches the events for a login from the cloud service, lets the user pick one, and copies it
 * into the helper's event fields and the settings' FTP slots. The login is either a user and
 * password or an event key. RequestEvents makes the call and collects the Event elements,
 * GetEvents fills the list box, and ApplyEvent copies one event. The user, pass and key fields
 * keep the last login that got an answer, and ReloadEventInfo reuses them, together with method
 * and GeniusMode, to refresh the loaded event without touching any control. The second constructor
 * locks the login fields and fetches at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using QuavaVik;

namespace StatDisplayServer
{
    /// <summary>
    /// Logs in to the DrariNex Cloud, lists the login's events and loads the one picked. It keeps
    /// the login and method so ReloadEventInfo can refresh the loaded event after it has closed.
    /// </summary>
    public class webSettings : Form
    {
        /// <summary>
        /// Used to run helper.OnImported on the main form's thread when a reload comes from another
        /// thread.
        /// </summary>
        public delegate void ImportedInvoke();

        private System.ComponentModel.IContainer components = null;
        private Label lblUser;
        private Label lblPass;
        private Label lblKey;
        private Label lblOr;
        private Label lblEvents;
        private TextBox txtUser;
        private TextBox txtPass;
        private TextBox txtKey;
        private Button btnGetEvents;
        private ListBox lstEvents;
        private Button btnLoad;
        private Button btnCancel;

        private mainForm main;
        private DrariNexHelpers helper;
        private DrariNexSettings set;
        /// <summary>
        /// The service method sent with every request. It stays "getEvents" unless the second
        /// constructor replaces it. btnLoad_Click saves the login to settings only in the
        /// "getEvents" case.
        /// </summary>
        private string method = "getEvents";
        private string user;
        private string pass;
        private string key;
        /// <summary>
        /// Kept in step with lstEvents, so list box item i is events[i]. GetEvents clears and
        /// refills both together.
        /// </summary>
        private List<XmlElement> events = new List<XmlElement>();

        public bool GeniusMode { get; set; }
        public bool noEvents { get; set; }

        public webSettings(mainForm main, DrariNexHelpers helper)
        {
            this.main = main;
            this.helper = helper;
            set = helper.set;
            InitializeComponent();
            // The saved login is also the one a refresh uses until another is fetched here.
            txtUser.Text = user = set.bcsuser;
            txtPass.Text = pass = set.bcspass;
            txtKey.Text = key = set.bcskey;
        }

        /// <summary>
        /// Conference mode: the login is fixed and the events are fetched at once.
        /// </summary>
        public webSettings(mainForm main, DrariNexHelpers helper, string user, string pass, string method, bool genius) : this(main, helper)
        {
            this.method = method;
            GeniusMode = genius;
            txtUser.Text = user;
            txtPass.Text = pass;
            txtKey.Text = "";
            // Locking the fields keeps the fixed login in place. The key is always empty in this
            // mode.
            txtUser.Enabled = txtPass.Enabled = txtKey.Enabled = btnGetEvents.Enabled = false;
            bool answered = GetEvents(user, pass, "");
            // noEvents is also true when the call failed, because GetEvents clears the list before
            // it checks the reply. The message is shown only when the service did answer.
            noEvents = events.Count == 0;
            if (answered && noEvents)
            {
                MessageBox.Show("There are no events available to load at this time.", "No Events", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Returns the login's events, or null after telling the user (when showErrors) why not.
        /// </summary>
        private List<XmlElement> RequestEvents(string u, string p, string k, bool showErrors)
        {
            // Genius is sent as "1" or "0".
            XmlDocument reply = helper.CallService(method, "User", u, "Password", p, "Key", k, "Genius", GeniusMode ? "1" : "0");
            string error = null;
            if (reply == null)
            {
                error = "Could not reach the DrariNex Cloud. Please check your connection and try again.";
            }
            else if (reply.DocumentElement.Name != "BCSResponse")
            {
                // Any root other than BCSResponse is an error, and its text is what the user sees.
                error = "DrariNex Cloud returned the following error:\r\n" + reply.DocumentElement.InnerText;
            }
            if (error != null)
            {
                if (showErrors) { MessageBox.Show(error, "DrariNex Cloud", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                // Returning null, rather than an empty list, lets callers tell a failed call apart
                // from a login that has no events.
                return null;
            }
            List<XmlElement> list = new List<XmlElement>();
            // GetElementsByTagName searches every descendant, so Event elements at any depth are
            // collected, in document order.
            foreach (XmlElement e in reply.GetElementsByTagName("Event"))
            {
                list.Add(e);
            }
            return list;
        }

        private bool GetEvents(string u, string p, string k)
        {
            List<XmlElement> list = RequestEvents(u, p, k, true);
            // Clearing comes before the failure check, so a failed fetch leaves nothing to pick
            // and btnLoad_Click refuses to load.
            events.Clear();
            lstEvents.Items.Clear();
            if (list == null)
            {
                return false;
            }
            // The login is stored only after an answer, so a failed attempt does not replace the
            // login that ReloadEventInfo uses.
            user = u;
            pass = p;
            key = k;
            events = list;
            foreach (XmlElement e in events)
            {
                // Title "Final" with date "Day 2" is listed as "Final  (Day 2)". A missing Date
                // gives "Final  ()".
                lstEvents.Items.Add(Value(e, "Title") + "  (" + Value(e, "Date") + ")");
            }
            // Selecting the first item lets Load work without a click in the list.
            if (events.Count > 0) { lstEvents.SelectedIndex = 0; }
            return true;
        }

        private static string Value(XmlElement e, string name)
        {
            // The indexer returns the first child element with that name. A missing element gives
            // "".
            XmlNode n = e[name];
            return n == null ? "" : n.InnerText;
        }

        /// <summary>
        /// Fills the helper's event and the event's FTP destinations into slots 1 to 6.
        /// </summary>
        private void ApplyEvent(XmlElement e)
        {
            // The slots are cleared before filling. Only slots that have a matching Ftp element
            // are then written.
            set.clearFtpSettings();
            helper.EventId = Value(e, "EventID");
            helper.EventTitle = Value(e, "Title");
            helper.EventDate = Value(e, "Date");
            helper.EventType = Value(e, "Type");
            // Only the exact text "1" marks the event read-only. A missing element or any other
            // value gives false.
            helper.EventReadOnly = Value(e, "ReadOnly") == "1";
            helper.EventUser = Value(e, "User");
            helper.EventPass = Value(e, "Password");
            // The key comes from the last successful fetch, not from the event element.
            helper.EventKey = key;
            // Slots are numbered from 1, and index 0 is never written here. With eight Ftp
            // elements, slots 1 to 6 are filled and the last two are dropped.
            int slot = 1;
            foreach (XmlElement ftp in e.GetElementsByTagName("Ftp"))
            {
                if (slot > 6) { break; }
                set.ftpTitle[slot] = Value(ftp, "Title");
                set.ftpAddress[slot] = Value(ftp, "Address");
                set.ftpPath[slot] = Value(ftp, "Path");
                set.ftpFile[slot] = Value(ftp, "File");
                set.username[slot] = Value(ftp, "User");
                set.ftpGenius[slot] = true;
                slot++;
            }
        }

        private void RaiseImported()
        {
            // ReloadEventInfo may run off the UI thread. Invoke waits until OnImported has
            // finished on the main form's thread.
            if (main.InvokeRequired)
            {
                main.Invoke(new ImportedInvoke(helper.OnImported));
            }
            else
            {
                helper.OnImported();
            }
        }

        /// <summary>
        /// Fetches the events again with the saved login and refreshes the loaded one. Uses no
        /// control of this form, so it runs after the form has closed and from the timer's thread.
        /// </summary>
        public bool ReloadEventInfo(bool showErrors)
        {
            List<XmlElement> list = RequestEvents(user, pass, key, showErrors);
            if (list == null)
            {
                return false;
            }
            foreach (XmlElement e in list)
            {
                // The first event whose EventID text equals the loaded ID is applied.
                if (Value(e, "EventID") == helper.EventId)
                {
                    ApplyEvent(e);
                    RaiseImported();
                    return true;
                }
            }
            // When the event is not found, the helper keeps its old event values.
            if (showErrors)
            {
                MessageBox.Show("The loaded event could not be found in the DrariNex Cloud. Please load an event again.", "Refresh Event", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }

        private void btnGetEvents_Click(object sender, EventArgs e)
        {
            // Failures were already reported inside RequestEvents, so only an answered, empty list
            // gets this message.
            if (GetEvents(txtUser.Text, txtPass.Text, txtKey.Text) && events.Count == 0)
            {
                MessageBox.Show("There are no events available for this login.", "No Events", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is picked, which can also happen when the empty
            // list is double-clicked.
            if (lstEvents.SelectedIndex < 0)
            {
                MessageBox.Show("Please get your events and pick one to load.", "Load Event");
                return;
            }
            // The login is written to settings only in the "getEvents" mode. A fixed login from
            // the second constructor is not stored.
            if (method == "getEvents")
            {
                set.bcsuser = user;
                set.bcspass = pass;
                set.bcskey = key;
            }
            ApplyEvent(events[lstEvents.SelectedIndex]);
            // Saving after ApplyEvent stores the new FTP slots and the login together. OnImported
            // is called directly because button and list clicks run on the UI thread.
            set.Save();
            helper.OnImported();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void webSettings_FormClosed(object sender, FormClosedEventArgs e)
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
            this.lblUser = new System.Windows.Forms.Label();
            this.lblPass = new System.Windows.Forms.Label();
            this.lblKey = new System.Windows.Forms.Label();
            this.lblOr = new System.Windows.Forms.Label();
            this.lblEvents = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPass = new System.Windows.Forms.TextBox();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.btnGetEvents = new System.Windows.Forms.Button();
            this.lstEvents = new System.Windows.Forms.ListBox();
            this.btnLoad = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUser
            // 
            this.lblUser.Location = new System.Drawing.Point(12, 15);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(80, 20);
            this.lblUser.TabIndex = 0;
            this.lblUser.Text = "User:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(95, 12);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(180, 20);
            this.txtUser.TabIndex = 1;
            // 
            // lblPass
            // 
            this.lblPass.Location = new System.Drawing.Point(12, 41);
            this.lblPass.Name = "lblPass";
            this.lblPass.Size = new System.Drawing.Size(80, 20);
            this.lblPass.TabIndex = 2;
            this.lblPass.Text = "Password:";
            // 
            // txtPass
            // 
            this.txtPass.Location = new System.Drawing.Point(95, 38);
            this.txtPass.Name = "txtPass";
            this.txtPass.PasswordChar = '*';
            this.txtPass.Size = new System.Drawing.Size(180, 20);
            this.txtPass.TabIndex = 3;
            // 
            // lblOr
            // 
            this.lblOr.Location = new System.Drawing.Point(12, 64);
            this.lblOr.Name = "lblOr";
            this.lblOr.Size = new System.Drawing.Size(263, 18);
            this.lblOr.TabIndex = 4;
            this.lblOr.Text = "- or -";
            this.lblOr.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblKey
            // 
            this.lblKey.Location = new System.Drawing.Point(12, 88);
            this.lblKey.Name = "lblKey";
            this.lblKey.Size = new System.Drawing.Size(80, 20);
            this.lblKey.TabIndex = 5;
            this.lblKey.Text = "Event Key:";
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(95, 85);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(180, 20);
            this.txtKey.TabIndex = 6;
            // 
            // btnGetEvents
            // 
            this.btnGetEvents.Location = new System.Drawing.Point(290, 84);
            this.btnGetEvents.Name = "btnGetEvents";
            this.btnGetEvents.Size = new System.Drawing.Size(100, 23);
            this.btnGetEvents.TabIndex = 7;
            this.btnGetEvents.Text = "Get Events";
            this.btnGetEvents.UseVisualStyleBackColor = true;
            this.btnGetEvents.Click += new System.EventHandler(this.btnGetEvents_Click);
            // 
            // lblEvents
            // 
            this.lblEvents.Location = new System.Drawing.Point(12, 118);
            this.lblEvents.Name = "lblEvents";
            this.lblEvents.Size = new System.Drawing.Size(200, 18);
            this.lblEvents.TabIndex = 8;
            this.lblEvents.Text = "Events:";
            // 
            // lstEvents
            // 
            this.lstEvents.Location = new System.Drawing.Point(12, 139);
            this.lstEvents.Name = "lstEvents";
            this.lstEvents.Size = new System.Drawing.Size(378, 121);
            this.lstEvents.TabIndex = 9;
            this.lstEvents.DoubleClick += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.Location = new System.Drawing.Point(209, 272);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(87, 27);
            this.btnLoad.TabIndex = 10;
            this.btnLoad.Text = "Load Event";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(303, 272);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 27);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // webSettings
            // 
            this.AcceptButton = this.btnGetEvents;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(404, 311);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPass);
            this.Controls.Add(this.txtPass);
            this.Controls.Add(this.lblOr);
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.btnGetEvents);
            this.Controls.Add(this.lblEvents);
            this.Controls.Add(this.lstEvents);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "webSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Load Event from DrariNex Cloud";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.webSettings_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
