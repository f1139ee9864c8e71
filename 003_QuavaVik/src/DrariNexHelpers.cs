using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;

namespace QuavaVik
{
    /// <summary>
    /// Holds the loaded event and the shared settings, and makes the calls to the DrariNex Cloud
    /// that the start-up, support and event tools need.
    /// </summary>
    public class DrariNexHelpers
    {
        public delegate void ImportedDelegate();
        /// <summary>
        /// Raised when an event has been loaded or refreshed.
        /// </summary>
        public event ImportedDelegate Imported;

        public DrariNexSettings set = new DrariNexSettings();

        // The loaded event; all null until one is loaded.
        public string EventId { get; set; }
        public string EventUser { get; set; }
        public string EventPass { get; set; }
        public string EventKey { get; set; }
        public string EventTitle { get; set; }
        public string EventDate { get; set; }
        public string EventType { get; set; }
        public bool EventReadOnly { get; set; }

        public void OnImported()
        {
            if (Imported != null)
            {
                Imported();
            }
        }

        /// <summary>
        /// Posts &lt;BCSResponse&gt;&lt;Method&gt;method&lt;/Method&gt;...&lt;/BCSResponse&gt; to
        /// the service, the parameters given as name, value pairs. Returns the reply document, whose
        /// root is BCSResponse or BCSError, or null when the post failed or the reply is not XML.
        /// </summary>
        public XmlDocument CallService(string method, params string[] parameters)
        {
            XmlDocument query = new XmlDocument();
            XmlElement root = query.CreateElement("BCSResponse");
            XmlElement m = query.CreateElement("Method");
            m.InnerText = method;
            root.AppendChild(m);
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                XmlElement p = query.CreateElement(parameters[i]);
                p.InnerText = parameters[i + 1];
                root.AppendChild(p);
            }
            query.AppendChild(root);

            HttpPost http = new HttpPost(set.webServiceAddress, query.OuterXml);
            http.Post();
            if (http.PostSuccessful != HttpPost.SuccessfulPost.Success)
            {
                return null;
            }
            try
            {
                XmlDocument reply = new XmlDocument();
                reply.XmlResolver = null;
                reply.LoadXml(http.PostResponse);
                return reply;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// The reply's text when the service answered with BCSResponse, else null.
        /// </summary>
        private string CallServiceText(string method, params string[] parameters)
        {
            XmlDocument reply = CallService(method, parameters);
            if (reply == null || reply.DocumentElement.Name != "BCSResponse")
            {
                return null;
            }
            return reply.DocumentElement.InnerText;
        }

        public string GetTempPath()
        {
            string path = set.temporaryFolderLocation;
            if (!Directory.Exists(path))
            {
                return Path.GetTempPath();
            }
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Under Mono another instance shows as the runtime's process, so its command line is read
        /// for this program's file name.
        /// </summary>
        public void DetectOtherInstances()
        {
            Process current = Process.GetCurrentProcess();
            string exe = Path.GetFileName(Application.ExecutablePath);
            foreach (Process p in Process.GetProcesses())
            {
                if (p.Id == current.Id)
                {
                    continue;
                }
                string cmdline = "/proc/" + p.Id + "/cmdline";
                bool same = p.ProcessName == current.ProcessName;
                try
                {
                    same = same || (File.Exists(cmdline) && File.ReadAllText(cmdline).Contains(exe));
                }
                catch (Exception) { }
                if (same)
                {
                    MessageBox.Show("Another copy of the DrariNex Listener is already running. This copy will now close.", "DrariNex Listener", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(0);
                }
            }
        }

        public void checkConnection()
        {
            if (!checkService(set.netCheckAddress))
            {
                MessageBox.Show("No internet connection could be found. The listener needs one to reach the DrariNex Cloud.", "No Internet Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public static bool checkService(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 8000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode >= 200 && (int)response.StatusCode < 300;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void CheckAnnouncement(string app)
        {
            string text = CallServiceText("getAnnouncement", "App", app);
            if (!String.IsNullOrEmpty(text))
            {
                DialogForm dialog = new DialogForm(text, "DrariNex Announcement");
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// The whole reply, holding a Settings element, for DrariNexSettings.ImportSettings.
        /// </summary>
        public string UpdateSettings()
        {
            XmlDocument reply = CallService("getSettings");
            if (reply == null || reply.DocumentElement.Name != "BCSResponse")
            {
                return "";
            }
            return reply.OuterXml;
        }

        /// <summary>
        /// Returns false when version is the newest; otherwise offers the update and, when the user
        /// takes it, downloads it to the temp folder, starts it and closes the program.
        /// </summary>
        public bool CheckUpdates(string method, string version, string exe, string app)
        {
            string url = CallServiceText(method, "Version", version, "App", app);
            if (String.IsNullOrEmpty(url) || url == "0")
            {
                return false;
            }
            if (MessageBox.Show("A new version of the listener is available. Would you like to download and install it now?", "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                string file = GetTempPath() + exe;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, file);
                    }
                    Process.Start(file);
                    Application.Exit();
                }
                catch (Exception e)
                {
                    MessageBox.Show("The update could not be installed: " + e.Message + "\r\n" + file, "Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return true;
        }

        public void PostLogFile(string log, string eventData)
        {
            if (CallServiceText("postLogFile", "Log", log, "EventData", eventData) != null)
            {
                MessageBox.Show("The log was received by DrariNex.", "Log Sent");
            }
            else
            {
                MessageBox.Show("The log could not be sent to DrariNex. Please try again later.", "Log Not Sent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Mono on Linux has no access rules to read: there the folder's existence answers, and the
        /// caller's test of opening the file decides the rest.
        /// </summary>
        public static bool DirectoryHasPermission(string path, FileSystemRights right)
        {
            try
            {
                AuthorizationRuleCollection rules = Directory.GetAccessControl(path).GetAccessRules(true, true, typeof(SecurityIdentifier));
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                bool allowed = false;
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (!rule.IdentityReference.Equals(identity.User) && !identity.Groups.Contains(rule.IdentityReference))
                    {
                        continue;
                    }
                    if ((rule.FileSystemRights & right) == right)
                    {
                        if (rule.AccessControlType == AccessControlType.Deny)
                        {
                            return false;
                        }
                        allowed = true;
                    }
                }
                return allowed;
            }
            catch (PlatformNotSupportedException)
            {
                return Directory.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Mono no longer hands an address to the desktop, so where Process.Start(url) throws,
        /// xdg-open is asked to open it.
        /// </summary>
        public static void OpenAddress(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Process.Start("xdg-open", url);
            }
        }

        public static void DetectAdmin()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                MessageBox.Show("The listener needs to be run as an administrator to create its settings folder.", "Administrator Rights Needed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
