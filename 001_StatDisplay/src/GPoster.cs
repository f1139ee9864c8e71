/*
 * Wraps event text in an XML request envelope, POSTs it over HTTP to PostAddress, and checks the
 * XML reply. Callers set EventContent through a constructor or UpdateData, then await PostData.
 * PostData runs BuildPost, sends the request and passes the reply to CheckResponse. An accepted
 * reply is kept in PostResponse; when SaveLocation is not empty, SaveXML extracts the inner XML to
 * TempFile and FileCopy copies it to each listed path. Outcomes are reported only through the
 * light, error, message and complete events.
 */
using System;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Xml;
using System.Net.Http;
using System.Threading.Tasks;
using static StatDisplay.GListener;
using QuavaVik;

namespace StatDisplay
{
    public class GPoster
    {
        /// <summary>
        /// SaveXML writes this file first, and FileCopy then copies it to each target.
        /// </summary>
        private string TempFile;
        DrariNexHelpers helper = new DrariNexHelpers();

        #region PROPERTIES
        public string PostAddress { get; set; }
        public string UserId { get; set; }
        public string UserPass { get; set; }
        /// <summary>
        /// The constructors fill this with Int32.Parse, so a non-numeric eid throws from the
        /// constructor.
        /// </summary>
        public int EventId { get; set; }
        public string EventContent { get; set; }
        public string XmlFile { get; set; }
        public string PostResponse { get; set; }
        /// <summary>
        /// BuildPost rebuilds this on every PostData call.
        /// </summary>
        public XmlDocument PostContent { get; set; }
        public string SaveLocation { get; set; }
        public long timestamp;
        #endregion

        #region delegates

        public event TransmitterEventDelegate TransmitterMessageEvent;
        protected virtual void OnTransmitterMessage(TransmitterEventArgs e)
        {
            if (TransmitterMessageEvent != null)
            {
                TransmitterMessageEvent(e);
            }
        }
        public event TransmitterEventDelegate TransmitterStopEvent;
        protected virtual void OnTransmitterStop(TransmitterEventArgs e)
        {
            if (TransmitterStopEvent != null)
            {
                TransmitterStopEvent(e);
            }
        }
        public event TransmitterEventDelegate TransmitterLightEvent;
        protected virtual void OnTransmitterLight(TransmitterEventArgs e)
        {
            if (TransmitterLightEvent != null)
            {
                TransmitterLightEvent(e);
            }
        }

        public event TransmitterEventDelegate TransmitterCompleteEvent;
        protected virtual void OnTransmitterComplete(TransmitterEventArgs e)
        {
            if (TransmitterCompleteEvent != null)
            {
                TransmitterCompleteEvent(e);
            }
        }
        public event TransmitterEventDelegate TransmitterErrorEvent;
        protected virtual void OnTransmitterError(TransmitterEventArgs e)
        {
            if (TransmitterErrorEvent != null)
            {
                TransmitterErrorEvent(e);
            }
        }
        #endregion

        #region PRIVATES
        private bool _transmitSuccessful;
        private bool _transmitFailed;
        #endregion

        #region getters
        public bool TransmitSuccessful { get { return _transmitSuccessful; } }
        public bool TransmitFailed { get { return _transmitFailed; } }
        #endregion

        #region constructors
        /// <summary>
        /// Constructor for the GPoster Object
        /// </summary>
        /// <param name="pAddress"> URI for the middleware endpoint</param>
        /// <param name="userid">The Username for the API</param>
        /// <param name="userpass">The Password for the API</param>
        /// <param name="eid">The Event Id for the connection</param>
        /// <param name="saveLocation">Semicolon separated list of local files to save the returned XML to</param>
        /// <param name="tempfile">Temporary file for the returned XML</param>
        public GPoster(string pAddress, string userid, string userpass, string eid, string saveLocation, string tempfile)
        {
            UserId = userid;
            UserPass = userpass;
            PostAddress = pAddress;
            EventId = Int32.Parse(eid);
            SaveLocation = saveLocation;
            this.timestamp = Int64.Parse(GListener.GetTimestamp(DateTime.Now));
            TempFile = tempfile;
        }
        public GPoster(string pAddress, string userid, string userpass, string eid, string eventdata, string saveLocation, string tempfile)
        {
            UserId = userid;
            UserPass = userpass;
            PostAddress = pAddress;
            EventId = Int32.Parse(eid);
            EventContent = eventdata;
            SaveLocation = saveLocation;
            this.timestamp = Int64.Parse(GListener.GetTimestamp(DateTime.Now));
            TempFile = tempfile;
        }
        #endregion

        #region methods
        /// <summary>
        /// Builds BCSResponse with children in a fixed order: Method, User, Password, EventID,
        /// ReturnXml, EventData. Setting InnerText escapes the user, password and id text.
        /// ReturnXml is "1" exactly when SaveLocation is not empty, which is the same test PostData
        /// uses before saving.
        /// </summary>
        private void BuildPost()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement response = doc.CreateElement("BCSResponse");

            XmlElement method = doc.CreateElement("Method");
            method.InnerText = "postGeniusEvent";

            XmlElement User = doc.CreateElement("User");
            User.InnerText = UserId;

            XmlElement password = doc.CreateElement("Password");
            password.InnerText = UserPass;

            XmlElement eid = doc.CreateElement("EventID");
            eid.InnerText = EventId.ToString();

            XmlElement returnXml = doc.CreateElement("ReturnXml");
            returnXml.InnerText = SaveLocation != "" ? "1" : "0";

            XmlElement eventData = doc.CreateElement("EventData");
            XmlCDataSection cdata = doc.CreateCDataSection(EventContent);
            eventData.AppendChild(cdata);

            response.AppendChild(method);
            response.AppendChild(User);
            response.AppendChild(password);
            response.AppendChild(eid);
            response.AppendChild(returnXml);
            response.AppendChild(eventData);

            doc.AppendChild(response);

            this.PostContent = doc;
        }

        /// <summary>
        /// Does not rebuild the envelope; the next PostData call builds it from the new text.
        /// </summary>
        public void UpdateData(string d)
        {
            EventContent = d;
            this.timestamp = Int64.Parse(GListener.GetTimestamp(DateTime.Now));
        }

        /// <summary>
        /// "&amp;" is replaced first, so that the entities added by the later replacements are not
        /// escaped a second time. For example, a&lt;b&amp;"c" becomes
        /// a&amp;lt;b&amp;amp;&amp;quot;c&amp;quot;.
        /// </summary>
        public static string EscapeXMLValue(string xmlString)
        {
            if (xmlString == null) throw new ArgumentNullException("xmlString");

            return xmlString
                .Replace("&", "&amp;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;")
                .Replace(">", "&gt;")
                .Replace("<", "&lt;");
        }
        /// <summary>
        /// Returns a Task so callers can await it. Any exception is caught here and reported, and
        /// the reply is kept only when CheckResponse accepts it.
        /// </summary>
        public async Task PostData()
        {
            try
            {
                BuildPost();
                OnTransmitterLight(new TransmitterEventArgs(1, TransmitterEventArgs.Light.send, "Posting to DrariNex Cloud..."));
                // A new HttpClient per post, disposed with its reply; the content is sent with the
                // default text/plain type.
                using (var client = new HttpClient())
                using (var d = new StringContent(this.PostContent.OuterXml))
                using (HttpResponseMessage response = await client.PostAsync(this.PostAddress, d))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        string responseString = await response.Content.ReadAsStringAsync();
                        if (CheckResponse(responseString))
                        {
                            this.PostResponse = responseString;
                            if (SaveLocation != "")
                            {
                                SaveXML();
                            }
                        }
                        
                    }
                    else
                    {
                        // Every non-success status code is reported with the same fixed text.
                        throw new Exception("500 -- Server Error");
                    }
                }
            }
            catch (Exception e)
            {
                OnTransmitterLight(new TransmitterEventArgs(1, TransmitterEventArgs.Light.red));

                OnTransmitterError(new TransmitterEventArgs("Error posting to DrariNex Cloud: " + e.Message, true));
            }
            finally
            {
                // This runs after both success and failure, always with null args, so handlers
                // must not dereference the args.
                OnTransmitterComplete(null);
            }
        }
        /// <summary>
        /// PostResponse already parsed in CheckResponse, so loading it again here succeeds. The
        /// root's InnerText is expected to hold XML as text; for example,
        /// &lt;BCSResponse&gt;&amp;lt;a/&amp;gt;&lt;/BCSResponse&gt; yields "&lt;a/&gt;", which is
        /// parsed to check it before being written. When the root is not BCSResponse, nothing is
        /// saved and nothing is reported.
        /// </summary>
        private void SaveXML()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(PostResponse);

            XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);

            if (doc.DocumentElement.Name == "BCSResponse")
            {
                string result = doc.GetElementsByTagName("BCSResponse").Item(0).InnerText;
                XmlDocument resultDoc = new XmlDocument();
                try
                {
                    resultDoc.LoadXml(result.Trim());
                    File.WriteAllText(this.TempFile, result.Trim());
                    FileCopy();
                }
                catch (XmlException)
                {
                    OnTransmitterMessage(new TransmitterEventArgs("Could not write XML to save destination. XML received was not complete."));
                }
                catch (Exception e)
                {
                    OnTransmitterMessage(new TransmitterEventArgs("Could not write XML to save destination. Err Msg: " + e.Message));
                }
            }
        }

        /// <summary>
        /// Splits SaveLocation on ";" and drops empty entries. With "a.xml;b.xml", the success
        /// texts are "#1" and "#2". With a single target such as ";a.xml", the text carries no
        /// number. Each target is overwritten.
        /// </summary>
        private void FileCopy()
        {
            string[] paths = new[] { ";" };
            string[] files = SaveLocation.Split(paths, System.StringSplitOptions.RemoveEmptyEntries);
            int i = files.Length > 1 ? 1 : 0;
            foreach(string file in files )
            {
                try
                {
                    FileInfo fileInfo1 = new FileInfo(TempFile);
                    File.Copy(TempFile, file, true);
                    FileInfo fileInfo2 = new FileInfo(file);
                    // A length match is taken as a successful copy; a mismatch reports nothing.
                    if (fileInfo1.Length == fileInfo2.Length)
                    {
                        OnTransmitterMessage(new TransmitterEventArgs("Local File Copy " + (i != 0 ? "#" + i + " " : "")  + "successful."));
                    }
                }
                catch (IOException)
                {
                    // Any IOException gets this fixed text; other exceptions report their own
                    // message.
                    OnTransmitterMessage(new TransmitterEventArgs("File Copy to " + file + " - Error copying file. Stats XML file doesn't exist."));
                }
                catch (Exception e)
                {
                    OnTransmitterMessage(new TransmitterEventArgs("File Copy to " + file + " - Error copying file. Err Msg: " + e.Message));
                }
                // Each target keeps its own number, copied or not.
                ++i;
            }
        }

        /// <summary>
        /// Response checker
        /// </summary>
        private bool CheckResponse(string response)
        {
            if(string.IsNullOrEmpty(response))
            {
                OnTransmitterLight(new TransmitterEventArgs(1, TransmitterEventArgs.Light.red));

                OnTransmitterError(new TransmitterEventArgs("No message received from DrariNex Cloud.", true));
                return false;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(response);    
            } catch (XmlException)
            {
                OnTransmitterLight(new TransmitterEventArgs(1, TransmitterEventArgs.Light.red));

                OnTransmitterError(new TransmitterEventArgs("Bad response received from DrariNex Cloud: " + response, true));
                return false;
            }
            
            XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);

            if(doc.DocumentElement.Name == "BCSResponse")
            {
                OnTransmitterLight(new TransmitterEventArgs(1, TransmitterEventArgs.Light.green, "Event sent successfully to DrariNex Cloud!"));
                return true;
            } else if (doc.DocumentElement.Name == "BCSError")
            {
                OnTransmitterLight(new TransmitterEventArgs(1, TransmitterEventArgs.Light.red));

                OnTransmitterError(new TransmitterEventArgs("DrariNex Cloud returned following Error:\r\n" + doc.GetElementsByTagName("BCSError").Item(0).InnerText, true));
                return false;
            } else
            {
                OnTransmitterLight(new TransmitterEventArgs(1, TransmitterEventArgs.Light.red));

                OnTransmitterError(new TransmitterEventArgs("Unknown error received posting to DrariNex Cloud:" + response, true));
                return false;
            }
        }
        #endregion
    }
}
