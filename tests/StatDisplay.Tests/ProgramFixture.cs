using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CloudStub;
using QuavaVik;
using ScoringFeedStub;
using StatDisplayServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StatDisplay.Tests
{
    /// <summary>
    /// One thread runs every window, as the program's own UI thread. Modal dialogs opened there
    /// are recorded and answered by a timer, so no test waits on one.
    /// </summary>
    public static class Ui
    {
        private static Control marshal;
        public static Thread Thread;
        public static readonly List<string> Dialogs = new List<string>();
        /// <summary>The button pressed on a dialog that has it; otherwise the dialog is closed.</summary>
        public static string Answer = "No";

        private static readonly object startLock = new object();

        /// <summary>Started on first use, outside the type's initializer, which the thread reads.</summary>
        private static Control Marshal()
        {
            lock (startLock)
            {
                if (marshal == null) { Start(); }
                return marshal;
            }
        }

        private static void Start()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread = new Thread(() =>
            {
                Control control = new Control();
                control.CreateControl();
                marshal = control;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
                ready.Set();
                // Application.Exit (the program's Exit) ends a loop; the next one starts at once.
                while (true) { Application.Run(); }
            });
            Thread.IsBackground = true;
            Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
            ready.WaitOne();
        }

        public static T Run<T>(Func<T> f)
        {
            return (T)Marshal().Invoke(f);
        }

        public static void Run(Action a)
        {
            Marshal().Invoke(a);
        }

        public static bool WaitFor(Func<bool> condition, int ms = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (Run(condition)) { return true; }
                Thread.Sleep(100);
            }
            return false;
        }

        public static string DialogText()
        {
            lock (Dialogs) { return string.Join("\n", Dialogs); }
        }

        private static void AnswerDialogs()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                string said = f.Text + ": " + (text != null ? text.GetValue(f) : string.Join(" ", All(f).Select(c => c.Text)));
                lock (Dialogs) { Dialogs.Add(said); }
                Button answer = All(f).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == Answer);
                if (answer != null) { answer.PerformClick(); } else { f.Close(); }
            }
        }

        private static IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control grand in All(child)) { yield return grand; }
            }
        }
    }

    /// <summary>
    /// Each test gets its own cloud and scoring-app stand-ins on free loopback ports and a settings
    /// file pointing the program at them, then drives the program's forms on the UI thread.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "dnx-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly CloudServer Cloud;
        protected readonly FeedServer Feed;
        protected readonly string CloudUrl;
        protected readonly int FeedPort;
        protected readonly List<Form> Forms = new List<Form>();
        /// <summary>What the program handed to the desktop to open, a line each.</summary>
        protected static readonly string Opened;

        /// <summary>
        /// A recording xdg-open goes first on PATH, so links and updates are opened into a file.
        /// </summary>
        static ProgramTest()
        {
            string bin = Path.Combine(Path.GetTempPath(), "dnx-tests-bin");
            Directory.CreateDirectory(bin);
            Opened = Path.Combine(bin, "opened.txt");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> " + Opened + "\n");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
        }

        protected ProgramTest()
        {
            Directory.CreateDirectory(Dir);
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            Cloud = new CloudServer(Path.Combine(stubs, "cloud-data.xml"), FreePort());
            Cloud.Start();
            CloudUrl = "http://127.0.0.1:" + Cloud.Port + "/";
            FeedPort = FreePort();
            Feed = new FeedServer(FeedPort, Directory.GetFiles(stubs, "*.jsonl").OrderBy(f => f)) { PauseMs = 100, PingMs = 500 };
            Feed.Start();
            lock (Ui.Dialogs) { Ui.Dialogs.Clear(); }
            Ui.Answer = "No";
            WriteSettings(CloudUrl, CloudUrl, "");
        }

        protected static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Writes DrariNexSettings.xml with the given addresses and points the application
        /// settings' settingsPath at it. Extra elements go in as they are.
        /// </summary>
        protected string WriteSettings(string service, string fallback, string extra)
        {
            string path = Path.Combine(Dir, "DrariNexSettings.xml");
            File.WriteAllText(path, "<Settings><firstrun>False</firstrun><webServiceAddress>" + service + "</webServiceAddress>"
                + "<webserverPrimaryAddress>" + service + "</webserverPrimaryAddress><webserverfallbackAddress>" + fallback + "</webserverfallbackAddress>"
                + "<netCheckAddress>" + fallback + "</netCheckAddress><listeningaddress>127.0.0.1</listeningaddress>"
                + "<listeningport>" + FeedPort + "</listeningport><temporaryFolderLocation>" + Dir + "</temporaryFolderLocation>" + extra + "</Settings>");
            AppSettings["settingsPath"] = path;
            return path;
        }

        protected static System.Configuration.SettingsBase AppSettings
        {
            get
            {
                Type t = typeof(DrariNexSettings).Assembly.GetType("QuavaVik.Properties.Settings");
                return (System.Configuration.SettingsBase)t.GetProperty("Default").GetValue(null);
            }
        }

        protected mainForm NewMain()
        {
            return Ui.Run(() =>
            {
                mainForm f = new mainForm();
                IntPtr handle = f.Handle;
                Forms.Add(f);
                return f;
            });
        }

        /// <summary>The address the program hands to the desktop reaches the recording xdg-open.</summary>
        protected static void AssertOpens(string address, Action open)
        {
            File.Delete(Opened);
            open();
            Assert.True(Ui.WaitFor(() => File.Exists(Opened) && File.ReadAllText(Opened).EndsWith("\n")));
            Assert.Equal(address, File.ReadAllText(Opened).Trim());
        }

        /// <summary>Calls a member of the program's form as its button or menu does.</summary>
        protected static object Call(object target, string method, params object[] args)
        {
            return Ui.Run(() => target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args));
        }

        protected static void Click(object target, string handler)
        {
            Call(target, handler, null, EventArgs.Empty);
        }

        protected static T Get<T>(object target, string field)
        {
            return Ui.Run(() => (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target));
        }

        protected static void SetText(object target, string field, string text)
        {
            Ui.Run(() => Get<Control>(target, field).Text = text);
        }

        /// <summary>Loads an event through Load new event, the way a user does.</summary>
        protected webSettings LoadEvent(mainForm main, string user, string pass, string key, string eventId)
        {
            Click(main, "btnWeb_Click");
            webSettings web = Get<webSettings>(main, "webSettings");
            SetText(web, "txtUser", user);
            SetText(web, "txtPass", pass);
            SetText(web, "txtKey", key);
            Click(web, "btnGetEvents_Click");
            int index = Ui.Run(() => Get<List<System.Xml.XmlElement>>(web, "events").FindIndex(e => e["EventID"].InnerText == eventId));
            Ui.Run(() => Get<ListBox>(web, "lstEvents").SelectedIndex = index);
            Click(web, "btnLoad_Click");
            return web;
        }

        public void Dispose()
        {
            Ui.Run(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { f.Dispose(); }
                foreach (Form f in Forms) { f.Dispose(); }
            });
            Cloud.Stop();
            Feed.Stop();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
