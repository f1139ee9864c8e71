/*
 * Keeps the program's configuration in an XML file whose location is remembered in the application
 * settings, which also supply the default for every value. The constructor makes sure that
 * location is usable, choosing a new one through GetSettingsPath when it is empty or fails
 * TestFile, and then calls Load. Load reads each key into string-backed fields, lets CheckDefaults
 * fill whatever was missing from the application settings, and writes the merged result back
 * through Save. If anything throws, RestoreDefaults replaces all fields with the application
 * settings instead. Save writes the whole file, but falls back to SaveLocal, which stores into the
 * application settings, once a file error has been shown or no path is known. Passwords pass
 * through Protect when written and Unprotect when read, so Save puts them in the file as per-user
 * DPAPI ciphertext.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;

namespace QuavaVik
{
    /// <summary>
    /// One instance holds a full copy of the settings in its fields. Only Protect and Unprotect are
    /// static. Construction already touches the disk and may show message boxes or a folder dialog.
    /// </summary>
    public class DrariNexSettings
    {
        //application settings
        private QuavaVik.Properties.Settings set = QuavaVik.Properties.Settings.Default;
        /// <summary>
        /// Only a mirror of the remembered location: RestoreDefaults and CheckDefaults copy
        /// set.settingsPath into it, while Load, Save and ImportSettings all read set.settingsPath
        /// directly.
        /// </summary>
        private string _settingsPath;
        /// <summary>
        /// Number of FTP slots that Load reads and Save writes, against arrays of seven entries.
        /// With the default 6, Load reads keys numbered 1 to 6 into indices 0 to 5 and Save writes
        /// the same six. Index 6 is therefore filled only by RestoreDefaults or CheckDefaults, from
        /// the seventh application settings entries.
        /// </summary>
        private int _ftpDestinations = 6;
        //Get or set the location of the file we're writing with this class
        public string settingsPath
        {
            get { return _settingsPath; }
            set { _settingsPath = value; }
        }
        //ftp settings

        public int ftpDestinations
        {
            get { return Convert.ToInt32(_ftpDestinations); }
            // Save sizes its element arrays at seven, so a value above 7 makes Save index past
            // them; Load clamps against the array length and is not affected.
            set { _ftpDestinations = value; }
        }
        /// <summary>
        /// Each bool and int setting is backed by a string, so a key absent from the file stays
        /// null and CheckDefaults can tell it apart from a stored false. Getters go through
        /// Convert, which gives false or 0 for null, parses "True" and "true" alike, and throws
        /// FormatException for other text, including an empty string read from an empty element.
        /// </summary>
        private string _checkUpdates { get; set; }

        public bool checkUpdates
        {
            get { return Convert.ToBoolean(_checkUpdates); }
            set { _checkUpdates = value.ToString(); }
        }
        private string _autoRefresh { get; set; }

        public bool autoRefresh
        {
            get { return Convert.ToBoolean(_autoRefresh); }
            set { _autoRefresh = value.ToString(); }
        }
        private string _copyFile { get; set; }

        public bool copyFile
        {
            get { return Convert.ToBoolean(_copyFile); }
            set { _copyFile = value.ToString(); }
        }
        public string filePath { get; set; }
        private string _firstrun { get; set; }

        public bool firstrun
        {
            get { return Convert.ToBoolean(_firstrun); }
            set { _firstrun = value.ToString(); }
        }
        private string _httpmode { get; set; }

        public bool httpmode
        {
            get { return Convert.ToBoolean(_httpmode); }
            set { _httpmode = value.ToString(); }
        }
        public string logfile { get; set; }
        private string _logging { get; set; }

        public bool logging
        {
            get { return Convert.ToBoolean(_logging); }
            set { _logging = value.ToString(); }
        }
        private string _monitor { get; set; }

        public bool monitor
        {
            get { return Convert.ToBoolean(_monitor); }
            set { _monitor = value.ToString(); }
        }
        public string netcopyFilename { get; set; }
        public string netcopyPath { get; set; }
        private string _rememberLogin { get; set; }

        public bool rememberLogin
        {
            get { return Convert.ToBoolean(_rememberLogin); }
            set { _rememberLogin = value.ToString(); }
        }
        private string _saveSettings { get; set; }

        public bool saveSettings
        {
            get { return Convert.ToBoolean(_saveSettings); }
            set { _saveSettings = value.ToString(); }
        }
        private string _tray { get; set; }
        private string _statcrewType { get; set; }

        /// <summary>
        /// SaveLocal uses int.Parse on the backing string, which, unlike Convert.ToInt32 here, also
        /// throws on null. RestoreDefaults and CheckDefaults both supply it from an int setting.
        /// </summary>
        public int statcrewType
        {
            get { return Convert.ToInt32(_statcrewType); }
            set { _statcrewType = value.ToString(); }
        }
        public string temporaryFolderLocation { get; set; }
        public string webserverfallbackAddress { get; set; }
        public string webserverPrimaryAddress { get; set; }
        public string webServiceAddress { get; set; }
        public string netCheckAddress { get; set; }
        public string bcsuser { get; set; }
        /// <summary>
        /// Held decrypted in memory. Load and RestoreDefaults pass it through Unprotect; Save and
        /// SaveLocal pass it through Protect.
        /// </summary>
        public string bcspass { get; set; }
        public string bcskey { get; set; }
        public string confuser { get; set; }
        public string confpass { get; set; }
        public string connectionString { get; set; }
        private string _saveXml { get; set; }
        public bool saveXml
        {
            get { return Convert.ToBoolean(_saveXml); }
            set { _saveXml = value.ToString(); }
        }
        private string _saveLocation { get; set; }
        public string saveLocation
        {
            get { return _saveLocation; }
            set { _saveLocation = value; }
        }
        // ftp settings
        public string[] ftpAddress = new string[7];
        /// <summary>
        /// Each FTP array has seven slots, and slot i is stored under keys numbered i + 1. Slot 0
        /// takes the unnumbered application settings, and RestoreDefaults and CheckDefaults give it
        /// a fixed title.
        /// </summary>
        public string[] ftpFile = new string[7];
        public string[] ftpPath = new string[7];
        public string[] ftpTitle = new string[7];
        public string[] username = new string[7];
        public string[] password = new string[7];
        public bool[] ftpGenius = new bool[7];
        /// <summary>
        /// Both hold "True"/"False" text, or null when unset, and are read through getFtpPassive
        /// and getActive. _active has an eighth entry that no loading or saving code uses; only
        /// ClearActives, clearFtpSettings and the accessors can reach it.
        /// </summary>
        private string[] _ftpPassive = new string[7];
        private string[] _active = new string[8];
        // get and set the values of the prototype arrays above
        public bool getFtpPassive(int i)
        {
            // An empty entry is rewritten to "False" before parsing, so it reads as false and is
            // saved as "False" next time. A null entry also reads as false through Convert but
            // stays null. i must be 0 to 6, or the array access throws.
            if (_ftpPassive[i] == "")
            {
                 _ftpPassive[i] = "False";
            }
            return Convert.ToBoolean(_ftpPassive[i]);
        }

        /// <summary>
        /// Same handling as getFtpPassive, with valid indices 0 to 7.
        /// </summary>
        public bool getActive(int i)
        {
            if (_active[i] == "")
            {
                _active[i] = "False";
            }
            return Convert.ToBoolean(_active[i]);
        }


        public void setFtpPassive(int i, bool b)
        {
            // bool.ToString gives "True" or "False", the same text that RestoreDefaults and
            // CheckDefaults produce from bool settings.
            _ftpPassive[i] = b.ToString();
        }
        public void setActive(int i, bool b)
        {
            _active[i] = b.ToString();
        }

        /// <summary>
        /// Zero means unset: CheckDefaults replaces 0 with the application setting.
        /// </summary>
        public int listeningPort { get; set; }
        public string listeningAddress { get; set; }

        /// <summary>
        /// Set after the first file access warning is shown, and never cleared here. While it is
        /// true, the warnings are not repeated and Save diverts to SaveLocal instead of writing the
        /// XML file.
        /// </summary>
        bool errorShown = false;


        /// <summary>
        /// Reports whether the file inside folder path can be opened for reading and writing. Both
        /// permission checks must pass before any file is touched. A missing file is created empty
        /// first and created is set to true; created is never set back to false, so a caller
        /// reusing the flag across calls keeps an earlier true. Any exception from the file calls
        /// is written to the console and reported as false.
        /// </summary>
        bool TestPath(string path, string file, ref bool created) // tests a path to see if a file can be written and created
        {
            if (!DrariNexHelpers.DirectoryHasPermission(path, System.Security.AccessControl.FileSystemRights.WriteData))
            {
                return false;
            }

            if (!DrariNexHelpers.DirectoryHasPermission(path, System.Security.AccessControl.FileSystemRights.Write))
            {
                return false;
            }

            try
            {
                if (!File.Exists(path + "\\" + file))
                {
                    // The stream returned by File.Create is closed at once, so the FileStream
                    // below can open the file.
                    File.Create(path + "\\" + file).Close();
                    created = true;
                }

                using (FileStream fs = new FileStream(path + "\\" + file, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // A stream opened with FileAccess.ReadWrite reports CanWrite, so getting here
                    // means the open succeeded.
                    if (fs.CanWrite)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }

            return false;

        }

        /// <summary>
        /// Runs the same open test as TestPath on a full file name, but without the permission
        /// checks or a created flag. The constructor uses it to confirm that a remembered path
        /// still works. If the file was missing, an empty one is left behind.
        /// </summary>
        bool TestFile(string file)
        {


            try
            {
                if (!File.Exists(file))
                {
                    File.Create(file).Close();
                }

                using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    if (fs.CanWrite)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }

            return false;

        }
        /// <summary>
        /// Tries three folders in order: the program's startup folder, a Broadcastr folder under
        /// local application data, and a Broadcastr folder on the desktop. It returns the full path
        /// of DrariNexSettings.xml in the first folder that passes TestPath. When the file had to
        /// be created, RestoreDefaults first loads the application settings into the fields.
        /// Returns "" when no folder works and none is picked.
        /// </summary>
        string GetSettingsPath()
        {

            string app_path = System.Windows.Forms.Application.StartupPath;
            string app_data = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string desktop_path = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            string file = "DrariNexSettings.xml";
            bool created = false;
            
            //Check to see if application directory exists, and if we can write to it
            if (app_path != null && TestPath(app_path, file, ref created))
            {
                string path = app_path + "\\" + file;
                // A freshly created file is empty, so the constructor's later Load cannot parse
                // it. Its catch then runs RestoreDefaults and Save, which writes the full file.
                if (created)
                {
                    RestoreDefaults();
                }

                return path;
            }

            //Check local application data to see if we can write to it
            try
            {
                // Directory creation can throw for lack of rights. The catch below only calls
                // DrariNexHelpers.DetectAdmin and then moves on to the desktop attempt.
                if (app_data != null)
                {
                    // TestPath checks rights on the folder itself, so the folder is created first.
                    if (!Directory.Exists(app_data + "\\Broadcastr"))
                    {
                        Directory.CreateDirectory(app_data + "\\Broadcastr");
                    }
                    if (TestPath(app_data + "\\Broadcastr\\", file, ref created))
                    {
                        string path = app_data + @"\Broadcastr\" + file;

                        if (created)
                        {
                            RestoreDefaults();
                        }

                        return path;
                    }
                }
            }
            catch
            {
                // After this call, control falls through to the desktop attempt.
                DrariNexHelpers.DetectAdmin();
            }

            //Check to see if we have desktop permissions
            try
            {
                if (desktop_path != null)
                {
                    if (!Directory.Exists(desktop_path + "\\Broadcastr"))
                    {
                        Directory.CreateDirectory(desktop_path + "\\Broadcastr");
                    }

                    if (TestPath(desktop_path + "\\Broadcastr\\", file, ref created))
                    {
                        // Shown on every run that ends up in this folder, not only when the file
                        // is new.
                        System.Windows.Forms.MessageBox.Show("Due to permissions restrictions in effect on this computer, we've saved Broadcastr's settings file to your desktop in the folder 'Broadcastr'.", "User does not have admin access", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        string path = desktop_path + "\\Broadcastr\\" + file;

                        if (created)
                        {
                            RestoreDefaults();
                        }

                        return path;
                    }
                }
            }
            catch
            {
                // The settings file goes into the folder picked in the dialog.
                string path = promptForPath();
                // The picked folder gets no TestPath check. If the file is missing there, Load's
                // File.Exists test fails and its catch writes defaults there with Save.
                if (string.Empty != path)
                    return path + "\\" + file;
            }

            // Reached when the desktop attempt returns false without throwing, or when the dialog
            // is cancelled. An empty path makes Load use CheckDefaults only and makes Save go to
            // SaveLocal.
            return "";
        }

        /// <summary>
        /// Returns the chosen folder, or "" when the dialog is closed any other way than OK.
        /// </summary>
        string promptForPath()
        {
            System.Windows.Forms.MessageBox.Show("We're having trouble writing to a settings file on the computer. Please select a folder with write permissions (such as the Desktop)");
            System.Windows.Forms.FolderBrowserDialog win = new System.Windows.Forms.FolderBrowserDialog();

            if (win.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return win.SelectedPath;
            }
            return "";

        }
        public DrariNexSettings()
        {

            // An empty remembered path means no location has been chosen yet. A non-empty one is
            // re-tested and replaced if the file can no longer be opened for writing. The new path
            // is saved to the application settings at once, so later runs start from it.
            if (set.settingsPath == "")
            {
                set.settingsPath = GetSettingsPath();
                set.Save();
            }
            else if (!TestFile(set.settingsPath))
            {

                set.settingsPath = GetSettingsPath();
                set.Save();
            }



            // Load runs on every construction, so each new instance re-reads the file and, on
            // success or on most failures, rewrites it.
            Load();

        }



        /// <summary>
        /// Returns the inner text of the first element with this tag anywhere in the document, or
        /// null when there is none or the lookup throws. An element that exists but is empty gives
        /// "", not null, so CheckDefaults will not replace it.
        /// </summary>
        string LoadSetting(string key, XmlDocument x)
        {
            try
            {
                if (x.GetElementsByTagName(key).Item(0) == null) { return null; }
                return x.GetElementsByTagName(key).Item(0).InnerText;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Afterwards every slot is null, and getActive and getFtpPassive read false. Save calls
        /// ToString on the title, address, file, path, username and password slots, so those must
        /// be set again before Save.
        /// </summary>
        public void clearFtpSettings()
        {
            ftpAddress = new string[7];
            ftpFile = new string[7];
            ftpPath = new string[7];
            ftpTitle = new string[7];
            username = new string[7];
            password = new string[7];
            ftpGenius = new bool[7];
            _ftpPassive = new string[7];
            _active = new string[8];
        }
        /// <summary>
        /// Always returns true; a failure shows only as the fields being reset to the application
        /// settings. Order matters: values are read first, CheckDefaults fills the keys still null,
        /// and Save rewrites the file so it gains any key it lacked.
        /// </summary>
        public bool Load()
        {


            try
            {
                //Check to see if the proper save locations exist
                string path = set.settingsPath;
                // With no file location, only the application settings can supply values, and
                // nothing is written.
                if (path == "")
                {
                    CheckDefaults();
                    return true;
                }

                // A missing file goes to the general catch. That catch restores defaults and lets
                // Save create the file at this path.
                if (!File.Exists(path))
                {
                    throw new Exception();
                }

                //Test to see if we can even write to the settings file
                FileStream fs = File.OpenWrite(path);
                // File.OpenWrite itself throws UnauthorizedAccessException when access is denied.
                // The catch for it shows the warning once and sets errorShown, after which Save
                // writes to the application settings instead.
                if (!fs.CanWrite)
                {
                    throw new UnauthorizedAccessException();
                }

                fs.Close();

                XmlDocument doc = new XmlDocument();
                // An empty or malformed file makes XmlDocument.Load throw XmlException, which the
                // general catch handles.
                doc.Load(path);

                // A parsable document without a Settings element is treated the same as a broken
                // file.
                if (doc.GetElementsByTagName("Settings").Count < 1)
                {
                    throw new System.Exception();
                }


                filePath = LoadSetting("filePath", doc);
                logfile = LoadSetting("logfile", doc);
                netcopyFilename = LoadSetting("netcopyFilename", doc);
                netcopyPath = LoadSetting("netcopyPath", doc);
                temporaryFolderLocation = LoadSetting("temporaryFolderLocation", doc);
                webserverfallbackAddress = LoadSetting("webserverfallbackAddress", doc);
                webserverPrimaryAddress = LoadSetting("webserverPrimaryAddress", doc);
                webServiceAddress = LoadSetting("webServiceAddress", doc);
                netCheckAddress = LoadSetting("netCheckAddress", doc);
                bcsuser = LoadSetting("bcsuser", doc);
                // Passwords are decrypted here and kept in clear in memory until Save or SaveLocal
                // protects them again.
                bcspass = Unprotect(LoadSetting("bcspass", doc));
                bcskey = LoadSetting("bcskey", doc);
                _checkUpdates = LoadSetting("checkUpdates", doc);
                _autoRefresh = LoadSetting("autoRefresh", doc);
                _copyFile = LoadSetting("copyFile", doc);
                _rememberLogin = LoadSetting("rememberLogin", doc);
                _saveSettings = LoadSetting("saveSettings", doc);
                _statcrewType = LoadSetting("statcrewType", doc);
                _logging = LoadSetting("logging", doc);
                _monitor = LoadSetting("monitor", doc);
                _firstrun = LoadSetting("firstrun", doc);
                _httpmode = LoadSetting("httpmode", doc);
                // The keys savexml, savelocation, listeningport and listeningaddress are lower
                // case, unlike the property names. GetElementsByTagName matches case-sensitively,
                // so Save must write the same spelling.
                _saveXml = LoadSetting("savexml", doc);
                _saveLocation = LoadSetting("savelocation", doc);


                // A missing or non-numeric listeningport is read as 0, which CheckDefaults fills
                // from the application settings, as it does every other missing key.
                int port;
                int.TryParse(LoadSetting("listeningport", doc), out port);
                listeningPort = port;
                listeningAddress = LoadSetting("listeningaddress", doc);



                // Clamped to the array length, so an ftpDestinations above 7 cannot overrun the
                // arrays here. With the default 6, the loop covers indices 0 to 5.
                int length = (ftpTitle.Length > ftpDestinations) ? ftpDestinations : ftpTitle.Length;

                for (int i = 0; i < length; i++)
                {

                    // Keys are numbered from 1: index 0 reads active1, and index 5 reads active6.
                    _active[i] = LoadSetting("active" + (i + 1), doc);
                    _ftpPassive[i] = LoadSetting("ftpPassive" + (i + 1), doc);
                    ftpTitle[i] = LoadSetting("ftpTitle" + (i + 1), doc);
                    ftpAddress[i] = LoadSetting("ftpAddress" + (i + 1), doc);
                    ftpFile[i] = LoadSetting("ftpFile" + (i + 1), doc);
                    ftpPath[i] = LoadSetting("ftpPath" + (i + 1), doc);
                    username[i] = LoadSetting("username" + (i + 1), doc);
                    password[i] = Unprotect(LoadSetting("password" + (i + 1), doc));
                }

                // CheckDefaults only replaces nulls, so values read from the file win and missing
                // keys take the application settings. Save then writes the merged set back. If
                // Save throws outside its own try, the general catch below restores defaults and
                // saves again.
                CheckDefaults();
                Save();



            }
            catch (UnauthorizedAccessException)
            {
                // No Save follows here. errorShown is now true, so any later Save goes to the
                // application settings.
                if (!errorShown)
                {
                    System.Windows.Forms.MessageBox.Show("Broadcastr is unable to access the settings file in it's application directory. Make sure that it has authorization to make changes to its program files; check with your IT Administrator for more info.", "File Access Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    errorShown = true;
                }

                RestoreDefaults();
            }
            catch (Exception)
            {
                // Every other failure (missing file, bad XML or no Settings element) discards what
                // was read and writes the application settings' values as a fresh file. If that
                // write fails, Save shows its own warning and sets errorShown.
                RestoreDefaults();
                Save();

            }

            return true;
        }

        /// <summary>
        /// Writes every setting as a flat child of a single Settings root, replaces the whole file,
        /// and always returns true. It calls ToString on the string-backed flags and on each FTP
        /// slot's title, address, file, path, username and password, so these must be non-null, as
        /// Load, RestoreDefaults or CheckDefaults leave them when the application settings hold
        /// values. The active and passive flags may be null.
        /// </summary>
        public bool Save()
        {

            // Once an error has been shown, or when no file location exists, the values go to the
            // application settings through SaveLocal instead.
            if (!errorShown && set.settingsPath != "")
            {

                XmlDocument doc = new XmlDocument();



                XmlElement settings = doc.CreateElement("Settings");
                XmlElement child = doc.CreateElement("checkUpdates");
                child.InnerText = _checkUpdates.ToString();
                settings.AppendChild(child);

                XmlElement el2 = doc.CreateElement("autoRefresh");
                el2.InnerText = _autoRefresh.ToString();
                settings.AppendChild(el2);

                XmlElement el3 = doc.CreateElement("copyFile");
                el3.InnerText = _copyFile.ToString();
                settings.AppendChild(el3);

                XmlElement el4 = doc.CreateElement("firstrun");
                el4.InnerText = _firstrun.ToString();
                settings.AppendChild(el4);

                XmlElement el6 = doc.CreateElement("saveSettings");
                el6.InnerText = _saveSettings.ToString();
                settings.AppendChild(el6);

                XmlElement el7 = doc.CreateElement("logging");
                el7.InnerText = _logging.ToString();
                settings.AppendChild(el7);

                XmlElement el8 = doc.CreateElement("httpmode");
                el8.InnerText = _httpmode.ToString();
                settings.AppendChild(el8);

                XmlElement el5 = doc.CreateElement("rememberLogin");
                el5.InnerText = _rememberLogin.ToString();
                settings.AppendChild(el5);

                XmlElement el9 = doc.CreateElement("monitor");
                el9.InnerText = _monitor.ToString();
                settings.AppendChild(el9);

                XmlElement el10 = doc.CreateElement("statcrewType");
                el10.InnerText = _statcrewType.ToString();
                settings.AppendChild(el10);



                // Plain string settings are written as they are. A value of "" produces an empty
                // element, which LoadSetting reads back as "", not null, so CheckDefaults leaves
                // it.
                XmlElement el17 = doc.CreateElement("filePath");
                el17.InnerText = filePath;
                settings.AppendChild(el17);

                XmlElement el18 = doc.CreateElement("temporaryFolderLocation");
                el18.InnerText = temporaryFolderLocation;
                settings.AppendChild(el18);

                XmlElement el19 = doc.CreateElement("bcsuser");
                el19.InnerText = bcsuser;
                settings.AppendChild(el19);

                XmlElement el20 = doc.CreateElement("bcspass");
                // Protect returns empty text unchanged, so an unset password stays empty in the
                // file.
                el20.InnerText = Protect(bcspass);
                settings.AppendChild(el20);

                XmlElement el21 = doc.CreateElement("bcskey");
                el21.InnerText = bcskey;
                settings.AppendChild(el21);


                XmlElement el22 = doc.CreateElement("logfile");
                el22.InnerText = logfile;
                settings.AppendChild(el22);

                XmlElement el23 = doc.CreateElement("netcopyFilename");
                el23.InnerText = netcopyFilename;
                settings.AppendChild(el23);

                XmlElement el24 = doc.CreateElement("netcopyPath");
                el24.InnerText = netcopyPath;
                settings.AppendChild(el24);

                XmlElement el25 = doc.CreateElement("webserverfallbackAddress");
                el25.InnerText = webserverfallbackAddress;
                settings.AppendChild(el25);



                XmlElement el26 = doc.CreateElement("webserverPrimaryAddress");
                el26.InnerText = webserverPrimaryAddress;
                settings.AppendChild(el26);

                XmlElement el27 = doc.CreateElement("webServiceAddress");
                el27.InnerText = webServiceAddress;
                settings.AppendChild(el27);



                XmlElement el28 = doc.CreateElement("netCheckAddress");
                el28.InnerText = netCheckAddress;
                settings.AppendChild(el28);

                XmlElement el29 = doc.CreateElement("listeningport");
                // The port is an int, so an unset port is written as 0, which CheckDefaults treats
                // as missing on the next Load.
                el29.InnerText = listeningPort.ToString();
                settings.AppendChild(el29);

                XmlElement el30 = doc.CreateElement("listeningaddress");
                el30.InnerText = listeningAddress;
                settings.AppendChild(el30);

                XmlElement el31 = doc.CreateElement("savexml");
                el31.InnerText = _saveXml.ToString();
                settings.AppendChild(el31);

                XmlElement el32 = doc.CreateElement("savelocation");
                el32.InnerText = _saveLocation;
                settings.AppendChild(el32);







                // Slot j is written under keys numbered j + 1, matching Load. With ftpDestinations
                // at 6, slot 6 is left out of the file.
                XmlElement[] a_el = new XmlElement[7];
                XmlElement[] title_el = new XmlElement[7];
                XmlElement[] address_el = new XmlElement[7];
                XmlElement[] file_el = new XmlElement[7];
                XmlElement[] uname_el = new XmlElement[7];
                XmlElement[] pwd_el = new XmlElement[7];
                XmlElement[] passive_el = new XmlElement[7];
                XmlElement[] ftppath_el = new XmlElement[7];
                for (int j = 0; j < ftpDestinations; j++)
                {
                    int k = j + 1;
                    a_el[j] = doc.CreateElement("active" + k);
                    // A null flag is written as an empty element. On the next Load it comes back
                    // as "", which getActive and getFtpPassive turn into "False".
                    a_el[j].InnerText = (_active[j] != null) ? _active[j].ToString() : "";
                    settings.AppendChild(a_el[j]);

                    title_el[j] = doc.CreateElement("ftpTitle" + k);
                    title_el[j].InnerText = ftpTitle[j].ToString();
                    settings.AppendChild(title_el[j]);

                    address_el[j] = doc.CreateElement("ftpAddress" + k);
                    address_el[j].InnerText = ftpAddress[j].ToString();
                    settings.AppendChild(address_el[j]);

                    file_el[j] = doc.CreateElement("ftpFile" + k);
                    file_el[j].InnerText = ftpFile[j].ToString();
                    settings.AppendChild(file_el[j]);

                    ftppath_el[j] = doc.CreateElement("ftpPath" + k);
                    ftppath_el[j].InnerText = ftpPath[j].ToString();
                    settings.AppendChild(ftppath_el[j]);

                    uname_el[j] = doc.CreateElement("username" + k);
                    uname_el[j].InnerText = username[j].ToString();
                    settings.AppendChild(uname_el[j]);

                    pwd_el[j] = doc.CreateElement("password" + k);
                    pwd_el[j].InnerText = Protect(password[j].ToString());
                    settings.AppendChild(pwd_el[j]);

                    passive_el[j] = doc.CreateElement("ftpPassive" + k);
                    passive_el[j].InnerText = (_ftpPassive[j] != null) ? _ftpPassive[j].ToString() : "";
                    settings.AppendChild(passive_el[j]);


                }

                // The root is attached after all its children, so doc.Save writes a single
                // Settings element, which Load and ImportSettings look up by name.
                doc.AppendChild(settings);

                try
                {
                    // Only the file write is guarded. A failure here shows the warning once and
                    // sets errorShown, so later Save calls go to SaveLocal; the method still
                    // returns true.
                    doc.Save(set.settingsPath);
                }
                catch (Exception)
                {
                    if (!errorShown)
                    {
                        System.Windows.Forms.MessageBox.Show("Broadcastr is unable to write to the settings file in it's application directory. Make sure that it has authorization to make changes to its program files or try running this program as an Administrator; check with your IT Administrator for more info on write privileges on your computer.", "File Access Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        errorShown = true;
                    }
                }

                return true;
            }
            else
            {

                SaveLocal();
                return true;

            }

        }

        /// <summary>
        /// Copies the fields into the application settings and saves them; this is the fallback
        /// store when the file cannot be used. int.Parse needs _statcrewType to be numeric text,
        /// and passwords are stored protected, as in the file. Only FTP indices 1 to 6 are copied,
        /// into the settings numbered 2 to 7.
        /// </summary>
        private void SaveLocal()
        {

            set.checkUpdates = checkUpdates;
            set.autoRefresh = autoRefresh;
            set.copyFile = Convert.ToBoolean(_copyFile);
            set.firstrun = Convert.ToBoolean(_firstrun);
            set.saveSettings = Convert.ToBoolean(_saveSettings);
            set.logging = logging;
            set.httpmode = httpmode;
            set.rememberLogin = Convert.ToBoolean(_rememberLogin);
            set.monitor = Convert.ToBoolean(_monitor);
            set.statcrewType = int.Parse(_statcrewType);
            set.filePath = filePath;
            set.temporaryFolderLocation = temporaryFolderLocation;
            set.bcsuser = bcsuser;
            set.bcspass = Protect(bcspass);
            set.bcskey = bcskey;
            set.logfile = logfile;
            set.netcopyFilename = netcopyFilename;
            set.netcopyPath = netcopyPath;
            set.saveXml = saveXml;
            set.saveLocation = saveLocation;
            set.webserverfallbackAddress = webserverfallbackAddress;
            set.webserverPrimaryAddress = webserverPrimaryAddress;
            set.webServiceAddress = webServiceAddress;
            set.netCheckAddress = netCheckAddress;





            set.ftpAddress2 = ftpAddress[1];
            set.ftpAddress3 = ftpAddress[2];
            set.ftpAddress4 = ftpAddress[3];
            set.ftpAddress5 = ftpAddress[4];
            set.ftpAddress6 = ftpAddress[5];
            set.ftpAddress7 = ftpAddress[6];


            // getActive reads a null or empty entry (an empty element in the file) as false.
            set.active2 = getActive(1);
            set.active3 = getActive(2);
            set.active4 = getActive(3);
            set.active5 = getActive(4);
            set.active6 = getActive(5);
            set.active7 = getActive(6);

            set.ftpTitle2 = ftpTitle[1];
            set.ftpTitle3 = ftpTitle[2];
            set.ftpTitle4 = ftpTitle[3];
            set.ftpTitle5 = ftpTitle[4];
            set.ftpTitle6 = ftpTitle[5];
            set.ftpTitle7 = ftpTitle[6];

            set.ftpFile2 = ftpFile[1];
            set.ftpFile3 = ftpFile[2];
            set.ftpFile4 = ftpFile[3];
            set.ftpFile5 = ftpFile[4];
            set.ftpFile6 = ftpFile[5];
            set.ftpFile7 = ftpFile[6];

            set.ftpPath2 = ftpPath[1];
            set.ftpPath3 = ftpPath[2];
            set.ftpPath4 = ftpPath[3];
            set.ftpPath5 = ftpPath[4];
            set.ftpPath6 = ftpPath[5];
            set.ftpPath7 = ftpPath[6];

            set.username2 = username[1];
            set.username3 = username[2];
            set.username4 = username[3];
            set.username5 = username[4];
            set.username6 = username[5];
            set.username7 = username[6];

            set.password2 = Protect(password[1]);
            set.password3 = Protect(password[2]);
            set.password4 = Protect(password[3]);
            set.password5 = Protect(password[4]);
            set.password6 = Protect(password[5]);
            set.password7 = Protect(password[6]);

            set.listeningPort = listeningPort;
            set.listeningAddress = listeningAddress;


            // Persists the application settings, including the settingsPath value chosen by the
            // constructor.
            set.Save();

  
        }

        /// <summary>
        /// Reads the application setting directly, not the webServiceAddress field loaded from the
        /// file, so the two can differ after Load.
        /// </summary>
        public string getDefaultUrl()
        {
            return set.webServiceAddress;
        }

        /// <summary>
        /// Passwords are stored encrypted for the current user (DPAPI), as base64.
        /// </summary>
        static string Protect(string text)
        {
            // Null and empty text are returned unchanged, not encrypted, so Unprotect gets the
            // same empty value back. Because the scope is CurrentUser, a file copied to another
            // user account no longer decrypts, and Unprotect then returns the base64 text itself.
            if (string.IsNullOrEmpty(text)) { return text; }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Text that does not decrypt is a password stored in clear by an earlier save, and is
        /// read as it is; the next save encrypts it.
        /// </summary>
        static string Unprotect(string text)
        {
            if (string.IsNullOrEmpty(text)) { return text; }
            // The catch handles both FromBase64String failing on text that is not base64 and DPAPI
            // rejecting data it cannot decrypt.
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return text;
            }
        }


        /// <summary>
        /// Overwrites every field with the application settings, whatever was loaded before; unlike
        /// CheckDefaults, it keeps no existing value. Slot 0 takes the unnumbered settings, gets a
        /// fixed title and has its passive flag set to "true". Slots 1 to 6 take the settings
        /// numbered 2 to 7.
        /// </summary>
        private void RestoreDefaults()
        {

            settingsPath = set.settingsPath;
          
            _checkUpdates = set.checkUpdates.ToString();
            _autoRefresh = set.autoRefresh.ToString();
            _copyFile = set.copyFile.ToString();

            filePath = set.filePath;
         
            _firstrun = set.firstrun.ToString();
            _httpmode = set.httpmode.ToString();
            logfile = set.logfile;
            _logging = set.logging.ToString();
            _monitor = set.monitor.ToString();
            netcopyFilename = set.netcopyFilename;
            netcopyPath = set.netcopyPath;
            _rememberLogin = set.rememberLogin.ToString();
            _saveSettings = set.saveSettings.ToString();
            _statcrewType = set.statcrewType.ToString();
            temporaryFolderLocation = set.temporaryFolderLocation;
            webserverfallbackAddress = set.webserverfallbackAddress;
            webserverPrimaryAddress = set.webserverPrimaryAddress;
            webServiceAddress = set.webServiceAddress;
            netCheckAddress = set.netCheckAddress;
            bcsuser = set.bcsuser;
            bcspass = Unprotect(set.bcspass);
            bcskey = set.bcskey;
            _saveXml = set.saveXml.ToString();
            _saveLocation = set.saveLocation;




            _active[0] = set.active1.ToString();
            ftpTitle[0] = "DrariNex Cloud";
            ftpAddress[0] = set.ftpAddress;
            ftpFile[0] = set.ftpFile;
            // Lower-case "true" parses through Convert.ToBoolean just like "True".
            _ftpPassive[0] = "true";
            ftpPath[0] = set.ftpPath;
            username[0] = set.username;
            password[0] = set.password;


            _active[1] = set.active2.ToString();
            ftpTitle[1] = set.ftpTitle2;
            ftpAddress[1] = set.ftpAddress2;
            ftpFile[1] = set.ftpFile2;
            _ftpPassive[1] = set.ftpPassive2.ToString();
            ftpPath[1] = set.ftpPath2;
            username[1] = set.username2;
            password[1] = Unprotect(set.password2);


            _active[2] = set.active3.ToString();
            ftpTitle[2] = set.ftpTitle3;
            ftpAddress[2] = set.ftpAddress3;
            ftpFile[2] = set.ftpFile3;
            _ftpPassive[2] = set.ftpPassive3.ToString();
            ftpPath[2] = set.ftpPath3;
            username[2] = set.username3;
            password[2] = Unprotect(set.password3);


            _active[3] = set.active4.ToString();
            ftpTitle[3] = set.ftpTitle4;
            ftpAddress[3] = set.ftpAddress4;
            ftpFile[3] = set.ftpFile4;
            _ftpPassive[3] = set.ftpPassive4.ToString();
            ftpPath[3] = set.ftpPath4;
            username[3] = set.username4;
            password[3] = Unprotect(set.password4);


            _active[4] = set.active5.ToString();
            ftpTitle[4] = set.ftpTitle5;
            ftpAddress[4] = set.ftpAddress5;
            ftpFile[4] = set.ftpFile5;
            _ftpPassive[4] = set.ftpPassive5.ToString();
            ftpPath[4] = set.ftpPath5;
            username[4] = set.username5;
            password[4] = Unprotect(set.password5);


            _active[5] = set.active6.ToString();
            ftpTitle[5] = set.ftpTitle6;
            ftpAddress[5] = set.ftpAddress6;
            ftpFile[5] = set.ftpFile6;
            _ftpPassive[5] = set.ftpPassive6.ToString();
            ftpPath[5] = set.ftpPath6;
            username[5] = set.username6;
            password[5] = Unprotect(set.password6);


            _active[6] = set.active7.ToString();
            ftpTitle[6] = set.ftpTitle7;
            ftpAddress[6] = set.ftpAddress7;
            ftpFile[6] = set.ftpFile7;
            _ftpPassive[6] = set.ftpPassive7.ToString();
            ftpPath[6] = set.ftpPath7;
            username[6] = set.username7;
            password[6] = Unprotect(set.password7);


            listeningPort = set.listeningPort;
            listeningAddress = set.listeningAddress;

        }

        /// <summary>
        /// Fills only the fields that are still null, or a listening port of 0, from the
        /// application settings, and leaves values read from the file alone. For example, a file
        /// lacking monitor leaves _monitor null, so it becomes set.monitor.ToString(), while a file
        /// holding monitor False keeps "False".
        /// </summary>
        private void CheckDefaults()
        {
            settingsPath = settingsPath == null ? set.settingsPath : settingsPath;

            _checkUpdates = _checkUpdates == null ? set.checkUpdates.ToString() : _checkUpdates;
            _autoRefresh = _autoRefresh == null ? set.autoRefresh.ToString() : _autoRefresh;
            _copyFile = _copyFile == null ? set.copyFile.ToString() : _copyFile;
            filePath = filePath == null ? set.filePath : filePath;
            _firstrun = _firstrun == null ? set.firstrun.ToString() : _firstrun;
            _httpmode = _httpmode == null ? set.httpmode.ToString() : _httpmode;
            logfile = logfile == null ? set.logfile : logfile;
            _logging = _logging == null ? set.logging.ToString() : _logging;
            _monitor = _monitor == null ? set.monitor.ToString() : _monitor;
            netcopyFilename = netcopyFilename == null ? set.netcopyFilename : netcopyFilename;
            netcopyPath = netcopyPath == null ? set.netcopyPath : netcopyPath;
            _rememberLogin = _rememberLogin == null ? set.rememberLogin.ToString() : _rememberLogin;
            _saveSettings = _saveSettings == null ? set.saveSettings.ToString() : _saveSettings;
            _statcrewType = _statcrewType == null ? set.statcrewType.ToString() : _statcrewType;
            temporaryFolderLocation = temporaryFolderLocation == null ? set.temporaryFolderLocation : temporaryFolderLocation;
            webserverfallbackAddress = webserverfallbackAddress == null ? set.webserverfallbackAddress : webserverfallbackAddress;
            webserverPrimaryAddress = webserverPrimaryAddress == null ? set.webserverPrimaryAddress : webserverPrimaryAddress;
            webServiceAddress = webServiceAddress == null ? set.webServiceAddress : webServiceAddress;
            netCheckAddress = netCheckAddress == null ? set.netCheckAddress : netCheckAddress;
            bcsuser = bcsuser == null ? set.bcsuser : bcsuser;
            bcspass = bcspass == null ? Unprotect(set.bcspass) : bcspass;
            bcskey = bcskey == null ? set.bcskey : bcskey;
            _saveXml = _saveXml == null ? set.saveXml.ToString() : _saveXml;
            _saveLocation = _saveLocation == null ? set.saveLocation : saveLocation;


            _active[0] = _active[0] == null ? set.active1.ToString() : _active[0];
            // The first slot's title is set unconditionally, so an ftpTitle1 read from the file
            // never survives.
            ftpTitle[0] = "DrariNex Cloud";
            ftpAddress[0] = ftpAddress[0] == null ? set.ftpAddress : ftpAddress[0];
            ftpFile[0] = ftpFile[0] == null ? set.ftpFile : ftpFile[0];
            _ftpPassive[0] = _ftpPassive[0] == null ? "true" : _ftpPassive[0];
            ftpPath[0] = ftpPath[0] == null ? set.ftpPath : ftpPath[0];
            username[0] = username[0] == null ? set.username : username[0];
            password[0] = password[0] == null ? set.password : password[0];


            _active[1] = _active[1] == null ? set.active2.ToString() : _active[1];
            ftpTitle[1] = ftpTitle[1] == null ? set.ftpTitle2 : ftpTitle[1];
            ftpAddress[1] = ftpAddress[1] == null ? set.ftpAddress2 : ftpAddress[1];
            ftpFile[1] = ftpFile[1] == null ? set.ftpFile2 : ftpFile[1];
            _ftpPassive[1] = _ftpPassive[1] == null ? set.ftpPassive2.ToString() : _ftpPassive[1];
            ftpPath[1] = ftpPath[1] == null ? set.ftpPath2 : ftpPath[1];
            username[1] = username[1] == null ? set.username2 : username[1];
            password[1] = password[1] == null ? Unprotect(set.password2) : password[1];


            _active[2] = _active[2] == null ? set.active3.ToString() : _active[2];
            ftpTitle[2] = ftpTitle[2] == null ? set.ftpTitle3 : ftpTitle[2];
            ftpAddress[2] = ftpAddress[2] == null ? set.ftpAddress3 : ftpAddress[2];
            ftpFile[2] = ftpFile[2] == null ? set.ftpFile3 : ftpFile[2];
            _ftpPassive[2] = _ftpPassive[2] == null ? set.ftpPassive3.ToString() : _ftpPassive[2];
            ftpPath[2] = ftpPath[2] == null ? set.ftpPath3 : ftpPath[2];
            username[2] = username[2] == null ? set.username3 : username[2];
            password[2] = password[2] == null ? Unprotect(set.password3) : password[2];

            _active[3] = _active[3] == null ? set.active4.ToString() : _active[3];
            ftpTitle[3] = ftpTitle[3] == null ? set.ftpTitle4 : ftpTitle[3];
            ftpAddress[3] = ftpAddress[3] == null ? set.ftpAddress4 : ftpAddress[3];
            ftpFile[3] = ftpFile[3] == null ? set.ftpFile4 : ftpFile[3];
            _ftpPassive[3] = _ftpPassive[3] == null ? set.ftpPassive4.ToString() : _ftpPassive[3];
            ftpPath[3] = ftpPath[3] == null ? set.ftpPath4 : ftpPath[3];
            username[3] = username[3] == null ? set.username4 : username[3];
            password[3] = password[3] == null ? Unprotect(set.password4) : password[3];

            _active[4] = _active[4] == null ? set.active5.ToString() : _active[4];
            ftpTitle[4] = ftpTitle[4] == null ? set.ftpTitle5 : ftpTitle[4];
            ftpAddress[4] = ftpAddress[4] == null ? set.ftpAddress5 : ftpAddress[4];
            ftpFile[4] = ftpFile[4] == null ? set.ftpFile5 : ftpFile[4];
            _ftpPassive[4] = _ftpPassive[4] == null ? set.ftpPassive5.ToString() : _ftpPassive[4];
            ftpPath[4] = ftpPath[4] == null ? set.ftpPath5 : ftpPath[4];
            username[4] = username[4] == null ? set.username5 : username[4];
            password[4] = password[4] == null ? Unprotect(set.password5) : password[4];


            _active[5] = _active[5] == null ? set.active6.ToString() : _active[5];
            ftpTitle[5] = ftpTitle[5] == null ? set.ftpTitle6 : ftpTitle[5];
            ftpAddress[5] = ftpAddress[5] == null ? set.ftpAddress6 : ftpAddress[5];
            ftpFile[5] = ftpFile[5] == null ? set.ftpFile6 : ftpFile[5];
            _ftpPassive[5] = _ftpPassive[5] == null ? set.ftpPassive6.ToString() : _ftpPassive[5];
            ftpPath[5] = ftpPath[5] == null ? set.ftpPath6 : ftpPath[5];
            username[5] = username[5] == null ? set.username6 : username[5];
            password[5] = password[5] == null ? Unprotect(set.password6) : password[5];


            _active[6] = _active[6] == null ? set.active7.ToString() : _active[6];
            ftpTitle[6] = ftpTitle[6] == null ? set.ftpTitle7 : ftpTitle[6];
            ftpAddress[6] = ftpAddress[6] == null ? set.ftpAddress7 : ftpAddress[6];
            ftpFile[6] = ftpFile[6] == null ? set.ftpFile7 : ftpFile[6];
            _ftpPassive[6] = _ftpPassive[6] == null ? set.ftpPassive7.ToString() : _ftpPassive[6];
            ftpPath[6] = ftpPath[6] == null ? set.ftpPath7 : ftpPath[6];
            username[6] = username[6] == null ? set.username7 : username[6];
            password[6] = password[6] == null ? Unprotect(set.password7) : password[6];


            // A port stored explicitly as 0 is replaced as well.
            listeningPort = listeningPort == 0 ? set.listeningPort : listeningPort;
            listeningAddress = listeningAddress == null ? set.listeningAddress : listeningAddress;

        }

        /// <summary>
        /// Nulls all eight active flags, so getActive reports false for each. Save writes them as
        /// empty elements until Load or CheckDefaults refills them.
        /// </summary>
        public void ClearActives()
        {
            for (int i = 0; i < _active.Length; i++)
            {
                _active[i] = null;
            }
            return;
        }

        /// <summary>
        /// Merges the settings in an XML text into the file on disk, key by key, without changing
        /// the fields of this instance; a later Load picks them up. Any failure is swallowed: bad
        /// XML, no Settings element, or a local file that is missing or unreadable. The file is
        /// rewritten only by the final Save.
        /// </summary>
        public void ImportSettings(string x)
        {

            if (!string.IsNullOrEmpty(x))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser does not fetch external resources that the
                    // imported text refers to.
                    doc.XmlResolver = null;
                    doc.LoadXml(x);
                    XmlNodeList nl = doc.GetElementsByTagName("Settings");
                    if (nl.Count < 1)
                    {
                        throw new System.Exception();
                    }

                    // Only the children of the first Settings element are merged.
                    XmlNodeList childNodes = nl.Item(0).ChildNodes;


                    XmlDocument localConfig = new XmlDocument();
                    // The local file must already exist and parse, or the catch ends the import.
                    localConfig.Load(set.settingsPath);
                    XmlElement localSettings = localConfig.DocumentElement;

                    for (int i = 0; i < childNodes.Count; i++)
                    {
                        XmlNode newnode = childNodes[i];
                        // check if key name exists in the local settings file
                        XmlNodeList oldnode = localSettings.GetElementsByTagName(newnode.Name);
                        // Matching is by element name, case-sensitive, against any descendant of
                        // the local root, and only the first match is updated. For example,
                        // importing <Settings><monitor>True</monitor><extra>x</extra></Settings>
                        // replaces the text of monitor and appends a new extra element.
                        if (oldnode.Count > 0)
                        {
                            // Imported password text is stored as given. Unprotect reads it back
                            // unchanged if it is not DPAPI data for this user, and the next Save
                            // protects it.
                            oldnode.Item(0).InnerText = newnode.InnerText;
                        }
                        else
                        {
                            // if it doesn't exist, create it (probably to deal with a new version's settings file)
                            XmlElement element = localConfig.CreateElement(newnode.Name);
                            element.InnerText = newnode.InnerText;
                            localSettings.AppendChild(element);
                        }
                    }

                    // Saved to set.settingsPath, the same path Save and Load use.
                    localConfig.Save(set.settingsPath);
                }
                catch (Exception)
                {

                }
            }

        }

    }
}
