/*
 * Drives the listening path end to end: a test loads an event through the web settings form and
 * starts listening, and the program then reads the feed server on FeedPort and posts what it reads
 * to the cloud server. That work finishes on other threads, so the assertions poll with
 * Ui.WaitFor. The tests also cover manual push, sending the log, stopping, the error paths, a
 * restart of GListener on a one-thread context, and saving on exit.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using StatDisplayServer;
using Xunit;

namespace StatDisplay.Tests
{
    public class ListeningTests : ProgramTest
    {
        /// <summary>
        /// The monitor box belongs to the UI thread, so its text is read through Ui.Run.
        /// </summary>
        private static string Log(mainForm main)
        {
            return Ui.Run(() => Get<TextBox>(main, "monitorTxt").Text);
        }

        [Fact]
        public void ListeningPostsTheFeedSavesTheReturnedXmlAndWritesTheLogFile()
        {
            string a = Path.Combine(Dir, "a.xml"), b = Path.Combine(Dir, "b.xml"), log = Path.Combine(Dir, "log.txt");
            // This folder is never created, so the copy to this third save location fails while
            // the first two still succeed.
            string missing = Path.Combine(Dir, "no-such-folder", "c.xml");
            // savelocation lists its targets separated by semicolons; these extra elements are
            // added to the settings written by WriteSettings.
            WriteSettings(CloudUrl, CloudUrl, "<savexml>True</savexml><savelocation>" + a + ";" + b + ";" + missing + "</savelocation><logging>True</logging><logfile>" + log + "</logfile>");
            mainForm main = NewMain();
            LoadEvent(main, "coach", "whistle", "", "1001");
            Click(main, "startBtn_Click");

            // Five message types in the basketball feed, each kept once at its latest.
            Assert.True(Ui.WaitFor(() => File.Exists(b) && File.ReadAllText(b).Contains("messages=\"5\"")));
            // Every save location gets the same document.
            Assert.Equal(File.ReadAllText(a), File.ReadAllText(b));
            Assert.Contains("<away>3</away>", File.ReadAllText(a));
            // Each cloud post body starts with the event id, a colon and a bracket.
            Assert.StartsWith("1001: [", Cloud.Posts.Last());
            // The second light is checked through the green channel of one pixel of its image,
            // read on the UI thread.
            Assert.Equal(170, Ui.Run(() => ((Bitmap)main.picLight[1].Image).GetPixel(1, 1).G));
            Assert.Contains("Event sent successfully", File.ReadAllText(log));
            Assert.Contains("Starting listening...", File.ReadAllText(log));
            Assert.Contains("File Copy to " + missing + " - Error copying file", Log(main));
        }

        [Fact]
        public void ManualPushAndLogTransmitWhileListeningThenStopWithoutAnErrorDialog()
        {
            mainForm main = NewMain();
            LoadEvent(main, "coach", "whistle", "", "1002");
            Click(main, "startBtn_Click");
            // The wait also requires btnManual to be enabled, so ManualPush runs only after
            // listening has fully started.
            Assert.True(Ui.WaitFor(() => Cloud.Posts.Any(p => p.Contains("\"touchdown\"")) && Get<Button>(main, "btnManual").Enabled));

            // The count is taken before the push, so only a new post can satisfy the wait below.
            int posts = Cloud.Posts.Count;
            Click(main, "ManualPush");
            Assert.True(Ui.WaitFor(() => Cloud.Posts.Count > posts));

            Click(main, "transmitErrorLogToSupportToolStripMenuItem_Click");
            // Single also proves that exactly one log upload reached the cloud.
            Assert.Contains("Event sent successfully", Cloud.Logs.Single());
            Assert.Contains("log was received", Ui.DialogText());

            Click(main, "stopBtn_Click");
            Assert.True(Ui.WaitFor(() => !Get<bool>(main, "isTransmitting")));
            // The stop must not raise a dialog reporting that the connection was terminated.
            Assert.DoesNotContain("terminated", Ui.DialogText());
        }

        [Fact]
        public void NoEventCloudRefusalAndScoringAppLeavingAreReported()
        {
            mainForm main = NewMain();
            Click(main, "startBtn_Click");
            // Without a loaded event, start shows a dialog and does not begin listening.
            Assert.Contains("requires that an event be loaded", Ui.DialogText());

            LoadEvent(main, "coach", "whistle", "", "1001");
            // The password is changed after loading, so the cloud refuses the login, and the
            // refusal shows in the monitor log.
            main.helper.EventPass = "wrong";
            Click(main, "startBtn_Click");
            Assert.True(Ui.WaitFor(() => Log(main).Contains("Invalid login for this event")));

            Feed.Stop();
            // Once the feed server stops, the connection drops; the wait is longer than WaitFor's
            // default of 15 s.
            Assert.True(Ui.WaitFor(() => !Get<bool>(main, "isTransmitting"), 20000));
            Assert.Contains("Connection to Scoring app closed.", Log(main));
            // Either wording of the failure is accepted.
            Assert.Matches("ERROR: .*(Connection was not received|Disconnected)", Log(main));
        }

        /// <summary>One thread that runs what is posted to it in turn, as a window's thread does.</summary>
        private class OneThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Queue of posted actions, consumed by the single thread in the order they were added.
            /// </summary>
            private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

            public OneThreadContext()
            {
                Thread thread = new Thread(() =>
                {
                    // Installing this context on its own thread means code running there that
                    // captures the current context posts back to this same queue.
                    SetSynchronizationContext(this);
                    // The loop blocks while the queue is empty and never ends, so the thread lives
                    // as long as the process.
                    foreach (Action a in work.GetConsumingEnumerable()) { a(); }
                });
                // A background thread, so it does not keep the test process alive.
                thread.IsBackground = true;
                thread.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                work.Add(() => d(state));
            }
        }

        [Fact]
        public void StartingAgainBeforeTheStoppedConnectionClosedWaitsForItWithoutBlockingItsThread()
        {
            // A thread of its own, so that a hang there stops no other test.
            OneThreadContext window = new OneThreadContext();
            // GListener is used directly, without the form, bound to the feed server's port.
            GListener listener = new GListener("127.0.0.1", FeedPort);
            listener.SetSport("bbgame");
            int connected = 0;
            // The handler increments with Interlocked, because the test thread reads the count
            // while listener threads may be writing it.
            listener.ListenerMessageEvent += e => { if (e.message.StartsWith("Successfully connected")) { Interlocked.Increment(ref connected); } };
            window.Post(_ => listener.StartListening(), null);
            Assert.True(SpinWait.SpinUntil(() => connected == 1, 10000));
            // The stopped connection's read ends on the same thread, after this call returns.
            window.Post(_ => { listener.StopListening(); listener.StartListening(); }, null);
            Assert.True(SpinWait.SpinUntil(() => connected == 2, 10000));
            window.Post(_ => listener.StopListening(), null);
        }

        [Fact]
        public void ExitSavesTheSettingsOnceAndCloses()
        {
            mainForm main = NewMain();
            int closings = 0;
            Ui.Run(() => { main.Show(); main.FormClosing += (s, e) => closings++; });
            // Only the in-memory port changes; the file assertion below can pass only if Exit
            // writes the settings.
            main.helper.set.listeningPort = 4555;
            Click(main, "exitToolStripMenuItem_Click");
            Assert.Contains("<listeningport>4555</listeningport>", File.ReadAllText((string)AppSettings["settingsPath"]));
            // Exactly one FormClosing event shows that the window closes once and is not closed
            // again.
            Assert.Equal(1, closings);
            Assert.True(Ui.Run(() => main.IsDisposed));
        }
    }
}
