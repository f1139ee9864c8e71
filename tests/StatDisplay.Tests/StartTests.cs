/*
 * Tests start-up and settings handling: creating, saving and reloading the settings file, merging
 * imported settings, falling back on old or broken files, building the main window's images,
 * start-up switching to the fallback service, the update check and download, and folder permission
 * and temp path rules. Each test uses ProgramTest's per-test folder, servers and settings file,
 * and code that touches forms or settings runs on the UI thread through Ui.Run.
 */
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;
using QuavaVik;
using StatDisplayServer;
using Xunit;

namespace StatDisplay.Tests
{
    public class StartTests : ProgramTest
    {
        [Fact]
        public void SettingsFileIsCreatedBesideTheExeSavedAndReloaded()
        {
            string beside = Path.Combine(Application.StartupPath, "DrariNexSettings.xml");
            File.Delete(beside);
            // An empty settingsPath makes the constructor create its file beside the executable
            // and record that path.
            AppSettings["settingsPath"] = "";
            try
            {
                Ui.Run(() =>
                {
                    DrariNexSettings set = new DrariNexSettings();
                    Assert.True(File.Exists(beside));
                    // Backslashes are replaced so the comparison holds whichever separator the
                    // stored path uses.
                    Assert.Equal(beside, ((string)AppSettings["settingsPath"]).Replace('\\', '/'));
                    set.listeningPort = 4321;
                    set.saveLocation = "a.xml;b.xml";
                    set.bcspass = "whistle";
                    set.Save();
                    // The login's password is not kept in clear.
                    Assert.DoesNotContain("whistle", File.ReadAllText(beside));
                    DrariNexSettings again = new DrariNexSettings();
                    Assert.Equal(4321, again.listeningPort);
                    Assert.Equal("a.xml;b.xml", again.saveLocation);
                    // The password reads back unchanged, so the stored form is turned back into
                    // clear text on load.
                    Assert.Equal("whistle", again.bcspass);
                });
            }
            finally
            {
                // The file beside the executable is removed even when an assertion fails, so it
                // does not outlast the test.
                File.Delete(beside);
            }
        }

        [Fact]
        public void SettingsImportMergesByNameIgnoresBadTextAndABrokenFileFallsBackToDefaults()
        {
            string path = (string)AppSettings["settingsPath"];
            DrariNexSettings set = Ui.Run(() => new DrariNexSettings());
            // Imported settings arrive wrapped in BCSResponse; known and unknown elements are both
            // written to the file.
            set.ImportSettings("<BCSResponse><Settings><autoRefresh>True</autoRefresh><newKey>added</newKey></Settings></BCSResponse>");
            // Text that is not XML leaves the file unchanged, as the checks below show.
            set.ImportSettings("not xml");
            string file = File.ReadAllText(path);
            Assert.Contains("<autoRefresh>True</autoRefresh>", file);
            Assert.Contains("<newKey>added</newKey>", file);
            // Load rereads the file, so the imported autoRefresh value reaches the property.
            set.Load();
            Assert.True(set.autoRefresh);

            // A file of an older layout, without a listening port and with a password in clear,
            // keeps what it holds and takes the default port.
            File.WriteAllText(path, "<Settings><webServiceAddress>http://127.0.0.1:9/</webServiceAddress><bcspass>whistle</bcspass></Settings>");
            set.Load();
            Assert.Equal("http://127.0.0.1:9/", set.webServiceAddress);
            Assert.Equal("whistle", set.bcspass);
            Assert.Equal(7677, set.listeningPort);

            // A file that is not settings is rebuilt from the defaults.
            File.WriteAllText(path, "<Other/>");
            set.Load();
            // The rebuilt file gives the default service address.
            Assert.Equal("https://www.sportsfeed.example/service/", set.webServiceAddress);
        }

        [Fact]
        public void MainWindowBuildsWithItsImagesAndIcons()
        {
            mainForm main = NewMain();
            Ui.Run(() =>
            {
                Assert.NotNull(main.Icon);
                Assert.NotNull(Get<NotifyIcon>(main, "notifyIcon1").Icon);
                Assert.NotNull(Get<PictureBox>(main, "listenerLogo").Image);
                // Each light method replaces the image of the light at that index, so the images
                // are checked again after every change of state.
                main.GoGreenLight(0);
                main.GoYellowLight(1);
                Assert.NotNull(main.picLight[0].Image);
                Assert.NotNull(main.picLight[1].Image);
                main.GoRedLight(0);
                main.GoSendLight(1);
                main.GoConnectLight(0);
                main.GoNoLight(1);
                Assert.NotNull(main.picLight[0].Image);
                Assert.NotNull(main.picLight[1].Image);
            });
        }

        [Fact]
        public void StartUpFallsBackToTheWorkingServiceShowsTheAnnouncementAndImportsSettings()
        {
            string log = Path.Combine(Dir, "statblog.txt");
            // The primary address uses a port that FreePort has already released, so nothing
            // listens there and the working cloud is reached only as the fallback.
            string path = WriteSettings("http://127.0.0.1:" + FreePort() + "/", CloudUrl,
                "<checkUpdates>True</checkUpdates><logging>True</logging><logfile>" + log + "</logfile>");
            mainForm main = NewMain();
            Ui.Run(() => main.Show());

            Assert.True(Ui.WaitFor(() => Ui.DialogText().Contains("Would you like to load a new event?") && File.Exists(log)));
            // After start-up, the working fallback address has become the service address.
            Assert.Equal(CloudUrl, main.helper.set.webServiceAddress);
            Assert.Contains("Welcome to the DrariNex Cloud stand-in", Ui.DialogText());
            Assert.DoesNotContain("new version", Ui.DialogText());
            // The cloud's settings were imported into the settings file during start-up.
            Assert.Contains("<autoRefresh>True</autoRefresh>", File.ReadAllText(path));

            // A post that failed on the unreachable address goes through when tried again.
            HttpPost post = new HttpPost(main.helper.set.webserverPrimaryAddress, "<BCSResponse><Method>getAnnouncement</Method><App>listener</App></BCSResponse>");
            post.Post();
            // The same HttpPost object is reused below after its Uri changes, which shows that a
            // failed post leaves it usable.
            Assert.Equal(HttpPost.SuccessfulPost.Failed, post.PostSuccessful);
            post.Uri = CloudUrl;
            post.Post();
            Assert.Contains("Welcome", post.PostResponse);
        }

        [Fact]
        public void UpdateCheckSaysCurrentOrOffersAndDownloadsTheNewerVersion()
        {
            mainForm main = NewMain();
            Click(main, "downloadUpdateToolStripMenuItem_Click");
            Assert.Contains("most current version", Ui.DialogText());
            Assert.DoesNotContain("A new version", Ui.DialogText());

            // An older listener is offered the listener's update.
            Get<System.Configuration.SettingsBase>(main, "windowSettings")["appVersion"] = "1.9.0";
            Ui.Answer = "Yes";
            Click(main, "downloadUpdateToolStripMenuItem_Click");
            // The download lands in the temporary folder taken from the settings, which here is
            // Dir.
            string update = Path.Combine(Dir, "ListenerUpdate.exe");
            Assert.Equal(File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "update-package.txt")), File.ReadAllText(update));
        }

        [Fact]
        public void FolderPermissionAndTempPathFollowTheFolder()
        {
            Assert.True(DrariNexHelpers.DirectoryHasPermission(Dir, FileSystemRights.Write));
            // A folder that does not exist reports no write permission.
            Assert.False(DrariNexHelpers.DirectoryHasPermission(Path.Combine(Dir, "missing"), FileSystemRights.Write));

            DrariNexHelpers helper = Ui.Run(() => new DrariNexHelpers());
            // The configured temporary folder is returned with a trailing separator.
            Assert.Equal(Dir + Path.DirectorySeparatorChar, helper.GetTempPath());
            helper.set.temporaryFolderLocation = Path.Combine(Dir, "missing");
            // When the configured folder is missing, the system temp path is used instead.
            Assert.Equal(Path.GetTempPath(), helper.GetTempPath());
        }
    }
}
