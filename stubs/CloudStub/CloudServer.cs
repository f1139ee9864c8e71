// STAND-IN for the DrariNex Cloud web service, which can't be had here. It is not the real
// service: a small HTTP server on 127.0.0.1 that answers the listener's protocol from a data file
// of logins, events, announcements, settings and versions (cloud-data.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    public class CloudServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly XmlDocument data = new XmlDocument();
        private readonly string dataDir;
        private readonly object dataLock = new object();

        public int Port { get; private set; }
        /// <summary>Logs received through postLogFile.</summary>
        public List<string> Logs = new List<string>();
        /// <summary>Each accepted postGeniusEvent's EventData, as "eventId: data".</summary>
        public List<string> Posts = new List<string>();

        public CloudServer(string dataFile, int port)
        {
            data.Load(dataFile);
            dataDir = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-data.xml");
            new CloudServer(file, port).Start();
            Console.WriteLine("DrariNex Cloud stand-in listening on http://127.0.0.1:" + port + "/ with " + file);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Thread t = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            string reply;
            byte[] body = null;
            try
            {
                if (context.Request.HttpMethod == "GET")
                {
                    string path = context.Request.Url.AbsolutePath;
                    if (path.StartsWith("/update/"))
                    {
                        body = UpdateFile(path.Substring("/update/".Length));
                        if (body == null) { context.Response.StatusCode = 404; }
                        reply = "";
                    }
                    else
                    {
                        reply = context.Request.QueryString["command"] == "ping" ? "pong" : "DrariNex Cloud stand-in";
                    }
                }
                else
                {
                    string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    XmlDocument request = new XmlDocument();
                    request.XmlResolver = null;
                    request.LoadXml(text);
                    lock (dataLock)
                    {
                        reply = Answer(request.DocumentElement);
                    }
                }
            }
            catch (Exception e)
            {
                reply = Error("Bad request: " + e.Message);
            }
            if (body == null) { body = Encoding.UTF8.GetBytes(reply); }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Param(XmlElement request, string name)
        {
            XmlElement e = request[name];
            return e == null ? "" : e.InnerText;
        }

        private static string Ok(string text)
        {
            return "<BCSResponse>" + Escape(text) + "</BCSResponse>";
        }

        private static string Error(string text)
        {
            return "<BCSError>" + Escape(text) + "</BCSError>";
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        private string Answer(XmlElement request)
        {
            string user = Param(request, "User"), password = Param(request, "Password");
            switch (Param(request, "Method"))
            {
                case "getPasswordHash":
                    {
                        string key = Param(request, "Key");
                        if (FindLogin(user, password) != null) { return Ok(Hash(user + ":" + password)); }
                        if (key != "" && data.SelectSingleNode("/CloudData/Login[@Key='" + Quote(key) + "']") != null) { return Ok(Hash(key)); }
                        return Ok("0");
                    }
                case "getEvents":
                case "getConferenceEvents":
                    return ListEvents(request, user, password);
                case "postGeniusEvent":
                    return PostEvent(request, user, password);
                case "wrapUpEvent":
                    {
                        XmlElement ev = FindEvent(Param(request, "EventID"), user, password);
                        if (ev == null) { return Error("Invalid login for this event."); }
                        ev.SetAttribute("ReadOnly", "1");
                        return Ok("1");
                    }
                case "getAnnouncement":
                    {
                        XmlNode a = data.SelectSingleNode("/CloudData/Announcement[@App='" + Quote(Param(request, "App")) + "']");
                        return Ok(a == null ? "" : a.InnerText);
                    }
                case "getSettings":
                    {
                        XmlNode s = data.SelectSingleNode("/CloudData/Settings");
                        return "<BCSResponse>" + (s == null ? "" : s.OuterXml) + "</BCSResponse>";
                    }
                case "checkMyAppVersion":
                    {
                        string app = Param(request, "App");
                        XmlElement v = (XmlElement)data.SelectSingleNode("/CloudData/Version[@App='" + Quote(app) + "']");
                        Version have;
                        if (v == null || (Version.TryParse(Param(request, "Version"), out have) && have >= new Version(v.GetAttribute("Number"))))
                        {
                            return Ok("0");
                        }
                        return Ok("http://127.0.0.1:" + Port + "/update/" + Uri.EscapeDataString(app));
                    }
                case "postLogFile":
                    Logs.Add(Param(request, "Log"));
                    return Ok("1");
                default:
                    return Error("Unknown method.");
            }
        }

        private static string Quote(string value)
        {
            return value.Replace("'", "");
        }

        private static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        private XmlNode FindLogin(string user, string password)
        {
            if (user == "") { return null; }
            return data.SelectSingleNode("/CloudData/Login[@User='" + Quote(user) + "' and @Password='" + Quote(password) + "']");
        }

        /// <summary>The event with this id whose posting login is user and password.</summary>
        private XmlElement FindEvent(string id, string user, string password)
        {
            return (XmlElement)data.SelectSingleNode("/CloudData/Event[@EventID='" + Quote(id) + "' and @User='" + Quote(user) + "' and @Password='" + Quote(password) + "']");
        }

        private string ListEvents(XmlElement request, string user, string password)
        {
            string filter;
            string key = Param(request, "Key");
            if (Param(request, "Method") == "getConferenceEvents")
            {
                if (data.SelectSingleNode("/CloudData/Conference[@User='" + Quote(user) + "' and @Password='" + Quote(password) + "']") == null || user == "")
                {
                    return Error("Invalid conference login.");
                }
                filter = "@Conference='" + Quote(user) + "'";
            }
            else if (FindLogin(user, password) != null)
            {
                filter = "@Owner='" + Quote(user) + "'";
            }
            else if (key != "" && data.SelectSingleNode("/CloudData/Login[@Key='" + Quote(key) + "']") != null)
            {
                filter = "@Key='" + Quote(key) + "'";
            }
            else
            {
                return Error("Invalid login. Please check your user name and password or key.");
            }
            if (Param(request, "Genius") == "1")
            {
                filter += " and @Genius='1'";
            }
            StringBuilder sb = new StringBuilder("<BCSResponse>");
            foreach (XmlElement ev in data.SelectNodes("/CloudData/Event[" + filter + "]"))
            {
                sb.Append("<Event>");
                foreach (string name in new[] { "EventID", "Title", "Date", "Type", "ReadOnly", "User", "Password" })
                {
                    sb.Append("<" + name + ">" + Escape(ev.GetAttribute(name)) + "</" + name + ">");
                }
                foreach (XmlElement ftp in ev.SelectNodes("Ftp"))
                {
                    sb.Append("<Ftp>");
                    foreach (string name in new[] { "Title", "Address", "Path", "File", "User" })
                    {
                        sb.Append("<" + name + ">" + Escape(ftp.GetAttribute(name)) + "</" + name + ">");
                    }
                    sb.Append("</Ftp>");
                }
                sb.Append("</Event>");
            }
            return sb.Append("</BCSResponse>").ToString();
        }

        /// <summary>
        /// Turns the posted JSON messages into stats XML: one message element per message, its
        /// fields as child elements.
        /// </summary>
        private string PostEvent(XmlElement request, string user, string password)
        {
            string id = Param(request, "EventID");
            XmlElement ev = FindEvent(id, user, password);
            if (ev == null) { return Error("Invalid login for this event."); }
            if (ev.GetAttribute("ReadOnly") == "1") { return Error("This event is read-only. No new data can be sent."); }
            string eventData = Param(request, "EventData");
            JArray messages;
            try { messages = JArray.Parse(eventData); }
            catch (JsonException e) { return Error("EventData is not valid JSON: " + e.Message); }

            XmlDocument stats = new XmlDocument();
            XmlElement root = stats.CreateElement("stats");
            root.SetAttribute("eventid", id);
            root.SetAttribute("sport", ev.GetAttribute("Type"));
            root.SetAttribute("messages", messages.Count.ToString());
            stats.AppendChild(root);
            foreach (JToken message in messages)
            {
                XmlDocument one = JsonConvert.DeserializeXmlNode(message.ToString(Newtonsoft.Json.Formatting.None), "message");
                root.AppendChild(stats.ImportNode(one.DocumentElement, true));
            }
            Posts.Add(id + ": " + eventData);
            Console.WriteLine("postGeniusEvent " + id + ": " + messages.Count + " messages");
            return Param(request, "ReturnXml") == "1" ? Ok(stats.OuterXml) : Ok("1");
        }

        private byte[] UpdateFile(string app)
        {
            XmlElement v = (XmlElement)data.SelectSingleNode("/CloudData/Version[@App='" + Quote(Uri.UnescapeDataString(app)) + "']");
            if (v == null) { return null; }
            return File.ReadAllBytes(Path.Combine(dataDir, v.GetAttribute("File")));
        }
    }
}
