/*
 * Tests the listener's event work from the main form: loading events by login, by key and in
 * conference mode, refreshing, wrapping up, the advanced settings and the browser links. Each test
 * builds its own mainForm with NewMain and drives it through its private handlers and fields by
 * name, using Click, Call, Get and SetText. It then checks the state held in main.helper, the
 * state of the controls and the text of the dialog last shown. A test that needs the Cloud to be
 * unreachable points webServiceAddress at a port taken from FreePort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using StatDisplayServer;
using Xunit;

namespace StatDisplay.Tests
{
    public class EventTests : ProgramTest
    {
        [Fact]
        public void LoadNewEventShowsItUnlocksItAndFillsItsFtpDestinations()
        {
            mainForm main = NewMain();
            // The arguments read as user, password, key and event id, as the key-only load further
            // down shows. This is a user login with no key, so EventKey is expected to stay empty
            // after the load.
            LoadEvent(main, "coach", "whistle", "", "1002");

            Assert.Equal("1002", main.helper.EventId);
            Assert.Equal("post1002", main.helper.EventUser);
            Assert.True(string.IsNullOrEmpty(main.helper.EventKey));
            Assert.Equal("coach", main.helper.set.bcsuser);
            // The FTP arrays are checked from index 1. The event's two destinations are expected
            // in slots 1 and 2, and slot 3 is expected not to carry the genius flag.
            Assert.Equal(new[] { "Scoreboard", "Radio" }, main.helper.set.ftpTitle.Skip(1).Take(2));
            Assert.Equal("radio", main.helper.set.username[2]);
            Assert.True(main.helper.set.ftpGenius[1] && main.helper.set.ftpGenius[2] && !main.helper.set.ftpGenius[3]);
            Assert.StartsWith("Eagles vs. Bears (Football)", Get<TextBox>(main, "txtCurrentEvent").Text);
            // Control state is read through Ui.Run here, as in every other read of a form's
            // Enabled flag in these tests.
            Assert.True(Ui.Run(() => main.Enabled && Get<Button>(main, "btnReload").Enabled && Get<Button>(main, "btnFtpDestinations").Enabled));
            // The listener was told the event's sport: football asks for the event stream.
            Assert.Contains("\"ev\"", Get<string>(Get<object>(main, "gListener"), "connectionString"));
        }

        [Fact]
        public void WrongLoginEmptyListAndNoPickAreReported()
        {
            mainForm main = NewMain();
            Click(main, "btnWeb_Click");
            webSettings web = Get<webSettings>(main, "webSettings");
            SetText(web, "txtUser", "coach");
            SetText(web, "txtPass", "wrong");
            Click(web, "btnGetEvents_Click");
            Assert.Contains("Invalid login", Ui.DialogText());

            // This login is accepted but owns no events, so it must give a different message from
            // the wrong password above.
            SetText(web, "txtUser", "scout");
            SetText(web, "txtPass", "binoculars");
            Click(web, "btnGetEvents_Click");
            Assert.Contains("no events available for this login", Ui.DialogText());

            // With no row picked, the load is refused and no event is set, so EventId keeps its
            // initial null.
            Click(web, "btnLoad_Click");
            Assert.Contains("pick one to load", Ui.DialogText());
            Assert.Null(main.helper.EventId);

            // Nothing answers on the new address, so the post in CallService fails and it returns
            // null. The dialog must then report that the Cloud is unreachable, not that the login
            // is bad.
            main.helper.set.webServiceAddress = "http://127.0.0.1:" + FreePort() + "/";
            Click(web, "btnGetEvents_Click");
            Assert.Contains("Could not reach the DrariNex Cloud", Ui.DialogText());
        }

        [Fact]
        public void ConferenceModeListsTheConferenceEventsOrSaysThereAreNone()
        {
            string config = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "config.xml");
            // The config.xml beside the executable holds the conference user and pass that
            // ReadConfigXML reads. The finally block deletes it so that no later test starts in
            // conference mode.
            File.WriteAllText(config, "<configuration><appName>League Listener</appName><appId>league</appId><graphic>none.png</graphic>"
                + "<gid>7</gid><user>league</user><pass>conf2026</pass></configuration>");
            try
            {
                mainForm main = NewMain();
                // The limited setting is set before ReadConfigXML is called. The title check that
                // follows shows that the config's appName was taken.
                Get<System.Configuration.SettingsBase>(main, "windowSettings")["limited"] = 1;
                Call(main, "ReadConfigXML");
                Assert.StartsWith("League Listener", Ui.Run(() => main.Text));

                Click(main, "btnWeb_Click");
                webSettings web = Get<webSettings>(main, "webSettings");
                Assert.False(web.noEvents);
                // This conference login is expected to list exactly one event, 1001.
                Assert.Equal(new[] { "1001" }, Get<List<System.Xml.XmlElement>>(web, "events").Select(e => e["EventID"].InnerText));
                Click(web, "btnLoad_Click");
                Assert.Equal("1001", main.helper.EventId);

                // This second conference login has an empty list. The dialog must set noEvents,
                // report it, and leave the main form enabled.
                main.helper.set.confuser = "quietleague";
                main.helper.set.confpass = "hush";
                Click(main, "btnWeb_Click");
                Assert.True(Get<webSettings>(main, "webSettings").noEvents);
                Assert.Contains("no events available to load", Ui.DialogText());
                Assert.True(Ui.Run(() => main.Enabled));
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void RefreshFollowsTheCloudByHandAndByTimerAndReportsAMissingEvent()
        {
            WriteSettings(CloudUrl, CloudUrl, "<autoRefresh>True</autoRefresh>");
            mainForm main = NewMain();
            LoadEvent(main, "coach", "whistle", "", "1001");
            // The event is wrapped up straight through CallService with its posting login, outside
            // the form. Only a refresh from the Cloud can therefore bring ReadOnly into the
            // helper.
            main.helper.CallService("wrapUpEvent", "User", "post1001", "Password", "pw1001", "EventID", "1001");
            // A load dialog opened and cancelled since leaves the refresh on the saved login.
            Click(main, "btnWeb_Click");
            Click(Get<webSettings>(main, "webSettings"), "btnCancel_Click");

            Click(main, "btnReload_Click");
            // EventReadOnly being true shows that the reload fetched the event again instead of
            // keeping the copy loaded above.
            Assert.True(main.helper.EventReadOnly);

            // The 4-minute timer's tick, on a thread of its own: Imported still reaches the UI thread.
            Thread raisedOn = null;
            main.helper.Imported += () => raisedOn = Thread.CurrentThread;
            // The private timer handler is found by reflection and called with a null sender and
            // null arguments. Wait keeps raisedOn from being checked before the tick has finished.
            Task.Run(() => typeof(mainForm).GetMethod("EventConfigTimerElapsed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(main, new object[] { null, null })).Wait();
            Assert.Same(Ui.Thread, raisedOn);

            // An id that the service is expected not to hold makes the next reload report the
            // event missing.
            main.helper.EventId = "9999";
            Click(main, "btnReload_Click");
            Assert.Contains("could not be found", Ui.DialogText());
        }

        [Fact]
        public void AdvancedSettingsAreSavedAndUsedByTheNextStart()
        {
            // The port is taken before the form starts, and nothing listens on it. Saving it as
            // the listening port makes the later start fail.
            int closedPort = FreePort();
            mainForm main = NewMain();
            LoadEvent(main, "coach", "whistle", "", "1001");
            Click(main, "advancedBtn_Click");
            AdvancedOptions options = Get<AdvancedOptions>(main, "advancedOptions");
            // While AdvancedOptions is open, the main form stays disabled until btnSave_Click
            // runs.
            Assert.False(Ui.Run(() => main.Enabled));
            Ui.Run(() => Get<NumericUpDown>(options, "numListeningPort").Value = closedPort);
            Ui.Run(() => Get<CheckBox>(options, "chkSaveXml").Checked = true);
            // Several save locations go in one semicolon-separated string, and that string is
            // written unchanged as savelocation.
            SetText(options, "txtSaveLocation", "x.xml;y.xml");
            Click(options, "btnSave_Click");

            Assert.True(Ui.Run(() => main.Enabled));
            // The settings file is read back from disk, so the test checks what the next start
            // will load and not only the in-memory values.
            string file = File.ReadAllText((string)AppSettings["settingsPath"]);
            Assert.Contains("<listeningport>" + closedPort + "</listeningport>", file);
            Assert.Contains("<savelocation>x.xml;y.xml</savelocation>", file);

            // Nothing listens on the new port, so the next start can't reach the scoring app.
            Click(main, "startBtn_Click");
            // This failure message is polled for with Ui.WaitFor instead of being read once, as
            // the other clicks in this file are.
            Assert.True(Ui.WaitFor(() => Ui.DialogText().Contains("Could not connect to Scoring app")));
        }

        [Fact]
        public void WrapUpMakesTheEventReadOnlyAndStartIsRefused()
        {
            mainForm main = NewMain();
            LoadEvent(main, "coach", "whistle", "", "1001");
            Click(main, "btnFinish_Click");
            // The wrap-up goes through the finish dialog's button. After it, the helper must show
            // ReadOnly and the main form must be enabled again.
            Click(Get<finishSettings>(main, "finishsettings"), "btnWrapUp_Click");
            Assert.True(main.helper.EventReadOnly);
            Assert.Contains("has been wrapped up", Ui.DialogText());
            Assert.True(Ui.Run(() => main.Enabled));

            Click(main, "startBtn_Click");
            Assert.Contains("marked as 'Read only'", Ui.DialogText());
            // Start is refused before any transmission begins, so isTransmitting stays false.
            Assert.False(Get<bool>(main, "isTransmitting"));

            // A second finish on a wrapped-up event only reports it and leaves the main form
            // enabled.
            Click(main, "btnFinish_Click");
            Assert.Contains("already been wrapped up", Ui.DialogText());
            Assert.True(Ui.Run(() => main.Enabled));
        }

        [Fact]
        public void BrowserLinksCarryTheLoginHashAndAKeyEventWrapsUpOnTheSite()
        {
            mainForm main = NewMain();
            // No user or password, only a key. The hash below must therefore come from the key
            // alone.
            LoadEvent(main, "", "", "EVT-KEY-42", "1002");
            string hash = main.GetLoginHash();
            Assert.NotEqual("", hash);
            // The login string appends the event's posting user and the hash as query parameters.
            // Every event-tools link below ends with it.
            Assert.Equal("&txtUserId=post1002&txtPassHash=" + hash, Call(main, "GetLoginHashString"));

            string tools = "https://www.sportsfeed.example/admin/event-tools/";
            AssertOpens(tools + "teams.php?eventid=1002&txtUserId=post1002&txtPassHash=" + hash, () => Click(main, "btnTeams_Click"));
            AssertOpens(tools + "ftp-destinations.php?eventid=1002&txtUserId=post1002&txtPassHash=" + hash,
                () => Ui.Run(() => Get<ToolStripMenuItem>(main, "ftpToolStripMenuItem").PerformClick()));
            AssertOpens(tools + "archive-event.php?eventid=1002&txtUserId=post1002&txtPassHash=" + hash, () => Click(main, "btnFinish_Click"));
            // For this key event, finish opens the archive page on the site instead of creating
            // the finish dialog, so finishsettings stays null.
            Assert.Null(Get<finishSettings>(main, "finishsettings"));
            AssertOpens("https://stats.sportsfeed.example/statmonitr/?id=1002&media=1", () => Click(main, "btnView_Click"));
            // The stat tool login sends the same hash, but as txtKeyHash with no user id.
            AssertOpens("https://www.sportsfeed.example/admin/login.php?&txtKeyHash=" + hash, () => Click(main, "goToStatToolStripMenuItem_Click"));

            main.helper.set.bcskey = "NO-SUCH-KEY";
            // A key the service does not know gives an empty hash, not an exception.
            Assert.Equal("", main.GetLoginHash());
        }

        [Fact]
        public void ActiveFtpDestinationsAreListed()
        {
            mainForm main = NewMain();
            LoadEvent(main, "coach", "whistle", "", "1002");
            // The link handler is called directly with a null sender and null event arguments.
            Call(main, "linkFtp_LinkClicked", null, null);
            // The listing numbers each destination and puts the user, address, path and file in
            // parentheses, as the second check shows.
            Assert.Contains("#1  - Scoreboard", Ui.DialogText());
            Assert.Contains("(radio@ftp.radio.test/live/fb.xml)", Ui.DialogText());

            // A caller's button closes the dialog, shown modeless too.
            Ui.Run(() =>
            {
                Button close = new Button { Text = "Close" };
                // DialogForm also takes extra buttons. Here one is shown modeless with Show, and
                // the caller's button alone must close and dispose it.
                QuavaVik.DialogForm dialog = new QuavaVik.DialogForm("text", "caption", new[] { close });
                dialog.Show();
                close.PerformClick();
                Assert.True(dialog.IsDisposed);
            });
        }
    }
}
