/*
 * Keeps a TCP connection to the scoring app, sends it one JSON request line chosen by sport, and
 * then reads newline-delimited JSON messages into a dictionary of raw strings. Callers must call
 * SetSport before StartListening, because SetSport fixes both the request text (connectionString)
 * and the storage mode (isEventStream). StartListening connects, writes the request and loops on
 * ReadLineAsync, passing each non-empty line to ReceiveData. ReceiveData stores the message and
 * raises the post event when the reader has nothing buffered and Posting is false. Status goes out
 * through the message, error, light and stop events, and CloseClient tears down the streams on
 * every exit path of the read loop.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using System.Media;

namespace StatDisplay
{
    public class GListener
    {
        #region Delegate method declarations to create events

        /* The ListenerPostEvent event alerts the client that all data
         * currently available has been received and should now be posted
         * via the DrariNex middleware */
        public event GListenerEventDelegate ListenerPostEvent;
        /// <summary>
        /// Raises the post event when it has subscribers. ReceiveData sets Posting straight after
        /// calling this, so later messages do not raise it again until the caller or CloseClient
        /// clears Posting.
        /// </summary>
        protected virtual void OnListenerPost(GListenerPostArgs g)
        {
            if (ListenerPostEvent!= null)
            {
                ListenerPostEvent(g);
            }
        }
        public event GListenerEventDelegate ListenerQueuePostEvent;
        /// <summary>
        /// Raises ListenerQueuePostEvent when it has subscribers, with the same
        /// GListenerEventDelegate signature as the post event.
        /// </summary>
        protected virtual void OnListenerQueuePost(GListenerPostArgs g)
        {
            if (ListenerQueuePostEvent != null)
            {
                ListenerQueuePostEvent(g);
            }
        }
        /// <summary>
        /// This is the handler type for the message, error, stop and light events. GPoster names it
        /// unqualified through its using static import of GListener.
        /// </summary>
        public delegate void TransmitterEventDelegate(TransmitterEventArgs e);
        /* The ListenerMessageEvent event is triggered when a message has been
         * received from Genius.
         */
        public event TransmitterEventDelegate ListenerMessageEvent;
        protected virtual void OnListenerMessage(TransmitterEventArgs e)
        {
            if (ListenerMessageEvent != null)
            {
                ListenerMessageEvent(e);
            }
        }

        /* The ListenerErrorEvent event is a notification object
         * indicating an error has occured while listening or trying to
         * listen to the NCAA service.
         */
        public event TransmitterEventDelegate ListenerErrorEvent;
        protected virtual void OnListenerError(TransmitterEventArgs e)
        {
            if (ListenerErrorEvent != null)
            {
                ListenerErrorEvent(e);
            }
        }

        /* The ListenerStopEvent event is a notification object
         *  indicating that a connection to the NCAA service has terminated.
         */
        public event TransmitterEventDelegate ListenerStopEvent;
        /// <summary>
        /// Sets _closed only when a stop handler is attached. CloseClient, the caller shown here,
        /// sets _closed itself afterwards in either case.
        /// </summary>
        protected virtual void OnListenerStop(TransmitterEventArgs e)
        {
            if (ListenerStopEvent != null)
            {
                if (!_closed)
                {
                    this._closed = true;
                }
                ListenerStopEvent(e);
            }
        }

        /* The ListenerLightEvent event is a notification object indicating
         * status of the client using a traffic light system. 
         */ 
        public event TransmitterEventDelegate ListenerLightEvent;
        protected virtual void OnListenerLightEvent(TransmitterEventArgs e)
        {
            if (ListenerLightEvent != null)
            {
                ListenerLightEvent(e);
            }
        }
        #endregion

        #region READER WRITER ELEMENTS
        /// <summary>
        /// Both wrap networkStream. They are created for each connection in StartListening and
        /// closed in CloseClient.
        /// </summary>
        private System.IO.StreamWriter writer;
        private System.IO.StreamReader reader;
        private NetworkStream networkStream;
        /// <summary>
        /// Sport codes in feedSports get the multi-type request and store messages by type. Codes
        /// in eventSports get the "ev" request and store messages by counter. setSportLists fills
        /// both lists once, in the constructor.
        /// </summary>
        private List<string> feedSports = new List<string>();
        private List<string> eventSports = new List<string>();
        #endregion
        #region PRIVATE MEMBER VARIABLES
        private string connectionString;
        private string connectionHost;
        private string sport;
        private int connectionPort;
        private bool _listening;
        /// <summary>
        /// Starts true so that the first StartListening does not wait. It is false only between a
        /// successful connect and CloseClient.
        /// </summary>
        private bool _closed = true;
        /// <summary>
        /// While this is true, PingMessage also sends the welcome text. It is reset on each connect
        /// and cleared by any non-ping message.
        /// </summary>
        private bool _firstMessage = true;
        private bool _posting;
        /// <summary>
        /// Counts consecutive empty reads and is compared against _failThreshhold.
        /// </summary>
        private int _dataFails;
        private TcpClient client = new TcpClient();
        /// <summary>
        /// Maps a key to the raw JSON line. Feed sports key by message type, so a newer message of
        /// the same type replaces the older one. Event sports use keys "0", "1" and so on.
        /// StartListening and StopListening replace the whole dictionary, so a reference taken
        /// earlier through GetData keeps the old contents.
        /// </summary>
        private IDictionary < string, string> gameData = new Dictionary<string, string>();
        private const int _failThreshhold = 5;
        /// <summary>
        /// One of these is sent as a single line right after connecting. Both ask for messages
        /// starting from id 0; the feed request names a list of types, and the event request names
        /// only "ev".
        /// </summary>
        private string feedConnectionString = "{    \"type\": \"parameters\", \"fromMessageId\": 0,   \"types\": \"st,se,mi,te,of,su,box,pbp,sd,sc,cs\"}";
        private string eventConnectionString = "{    \"type\": \"parameters\", \"fromMessageId\": 0,   \"types\": \"ev\"}";
        /// <summary>
        /// ReceiveData sets this on each non-ping message, using GetTimestamp's 18-digit form.
        /// </summary>
        public long timestamp;
        #endregion

        #region Statics Methods for sting conversions
        /// <summary>
        /// Converts data dictionary object into a string for debugging
        /// </summary>
        /// <param name="data">Dictionary object of game events</param>
        /// <returns>String of all the game message</returns>
        public static string ToString2(IDictionary<string, string> data)
        {
            List<string> messages = new List<string>();
            foreach(KeyValuePair<string, string> pair in data)
            {
                StringBuilder jObjectItem = new StringBuilder();
                jObjectItem.Append("{").Append('"').Append(pair.Key).Append('"').Append(":").Append(pair.Value).Append('}');
                messages.Add(jObjectItem.ToString());
            }
            return "[" + string.Join(",", messages) + "]";
        }
        /// <summary>
        /// Converts data dictionary object into a string for debugging
        /// </summary>
        /// <param name="data">Dictionary object of game events</param>
        /// <returns>String of all the game message</returns>
        public static string ToString(IDictionary<string, string> data)
        {
            List<string> messages = new List<string>();
            foreach (KeyValuePair<string, string> pair in data)
            {
                messages.Add(pair.Value);
            }
            return "[" + string.Join(",", messages) + "]";
        }
        /// <summary>
        /// Sets the port for the Genius/LiveStats connection
        /// </summary>
        /// <param name="port">The assigned port for the sport</param>
        public void SetPort(int port)
        {
            this.connectionPort = port;
        }

        /// <summary>
        /// Sets the connection string for the connection to Genius/LiveStats
        /// </summary>
        public void SetConnectionString()
        {
            if (string.IsNullOrEmpty(sport))
            {
                throw new Exception("sport not defined");
            }
            if (feedSports.Contains(sport))
            {
                connectionString = feedConnectionString;
                isEventStream = false;
            }
            else if (eventSports.Contains(sport))
            {
                connectionString = eventConnectionString;
                isEventStream = true;
            }
            else
            {
                throw new Exception("sport error");
            }
        }

        /// <summary>
        /// Sets the IP for the Genius/LiveStats connection
        /// </summary>
        /// <param name="ip">The assigned IP address for the sport</param>
        public void SetHost(string ip)
        {
            IPAddress ipAd;
			if (IPAddress.TryParse(ip, out ipAd)) {
				this.connectionHost = ip;
			}
		}
        #endregion
 
        private void setSportLists()
        {
            feedSports.Add("vbgame");
            feedSports.Add("bbgame");
            eventSports.Add("fbgame");
            eventSports.Add("sogame");
            eventSports.Add("hkgame");
        }
        /// <summary>
        /// Listener object to listen for
        /// </summary>
        /// <param name="ip">The IP address (string)</param>
        /// <param name="port">The port number (int)</param>
        public GListener(string ip, int port)
        {
            connectionHost = ip;
            connectionPort = port;
            setSportLists();
        }
        /// <summary>
        /// ReceiveData sets this to true when it raises the post event. Clearing it allows the next
        /// fully read batch to raise another post, and CloseClient also clears it.
        /// </summary>
        public bool Posting { get { return _posting; } set { _posting = value; } }

        /// <summary>
        /// sport is assigned before validation. An empty or unknown code still throws, from
        /// SetConnectionString.
        /// </summary>
        public void SetSport(string m_sport)
        {
            sport = m_sport;
            SetConnectionString();
        }
        public bool Stopped()
        {
            return _closed;
        }
        /// <summary>
        /// Returns the live dictionary, not a copy, and ReceiveData keeps writing into it while
        /// listening.
        /// </summary>
        public IDictionary<string, string> GetData()
        {
            return this.gameData;
        }

        /// <summary>
        /// Gives the same result as the static ToString applied to gameData.
        /// </summary>
        public string GetDataString()
        {
            List<string> messages = new List<string>();
            foreach (KeyValuePair<string, string> pair in this.gameData)
            {
                messages.Add(pair.Value);
            }
            return "[" + string.Join(",", messages) + "]";
        }
        /// <summary>
        /// Normal ping message
        /// </summary>
        private void PingMessage(JObject o)
        {
            string timestamp = null;
            if (o["timestamp"] != null)
            {
                timestamp = o["timestamp"].ToString();
            } else if (o["timestampdate"] != null)
            {
                timestamp = o["timestampdate"].ToString();
            }
            if (_firstMessage)
            {
                OnListenerMessage(new TransmitterEventArgs("Welcome message received from Scoring app. Waiting for Game to begin..."));
                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.green));
                _firstMessage = false;
            }
            else
            {
                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.green));
            }
            
        }

        /// <summary>
        /// Halts the listener and closes the TCP connection
        /// </summary>
        public void StopListening()
        {
            _listening = false;
            if (client != null)
            {
                client.Close();
            }
            gameData = new Dictionary<string, string>();
            eventKey = 0;
        }

        /// <summary>
        /// Attaches the service to the endpoint received from the constructor onstance.
        /// Logs all connection errors/unexpected messages and closes the connection.
        /// Concatenates all incoming messages 
        /// </summary>
        public async void StartListening()
        {
            _dataFails = 0;
            gameData = new Dictionary<string, string>();

            if (!_closed)
            {
                OnListenerMessage(new TransmitterEventArgs("Connection to Scoring App already open. Waiting for connection to close..."));
                // Awaiting frees the calling (UI) thread, which runs the close that sets _closed.
                while (!_closed) { await System.Threading.Tasks.Task.Delay(100); };
            }
            // A fresh TcpClient is needed for each attempt, because a closed client cannot
            // reconnect.
            client = new TcpClient();
            try
            {
                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.send));

                await client.ConnectAsync(IPAddress.Parse(connectionHost), connectionPort);

                // _closed turns false only once the connection has succeeded.
                this._closed = false;
                OnListenerMessage(new TransmitterEventArgs("Successfully connected to Scoring App"));

                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.green));

                networkStream = client.GetStream();

                writer = new System.IO.StreamWriter(networkStream);
                reader = new System.IO.StreamReader(networkStream);
                // AutoFlush makes WriteLineAsync push the request out immediately.
                writer.AutoFlush = true;

                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.send));

                await writer.WriteLineAsync(connectionString);

                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.green));

                // Enables both the read loop and the processing inside ReceiveData.
                this._listening = true;
                _firstMessage = true;
            }
            catch (Exception e)
            {
                // On a failed connect, CloseClient clears _listening, so the read loop below is
                // skipped.
                OnListenerError(new TransmitterEventArgs("Error encountered: " + e.Message, true, "Could not connect to Scoring app. Please confirm that the app running and that the In-Venue Feed been started.", true));
                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.red));
                CloseClient();
            }
            try
            {
                while (this._listening)
                {
                    // Returns null at the end of the stream and "" for a blank line; the check
                    // below treats both as a failed read.
                    String l = await reader.ReadLineAsync();
                    if (!string.IsNullOrEmpty(l))
                    {
                        OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.green));

                        // Exceptions from ReceiveData, such as a parse error, fall through to the
                        // general catch, which closes the connection and restarts.
                        ReceiveData(l);
                        _dataFails = 0;
                    } else {
                        // An empty read counts as a failure; five in a row (about 4 s of 1 s
                        // waits) end the session. Any good line resets the count.
                        _dataFails++;
                        if (_dataFails < _failThreshhold)
                        {
                            OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.yellow)); OnListenerMessage(new TransmitterEventArgs("No response received from NCAA LiveStats. Attemping try #" + _dataFails + " in a few seconds..."));
                            await System.Threading.Tasks.Task.Delay(1000);
                        }
                        else
                        {
                            OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.red));
                            OnListenerError(new TransmitterEventArgs("Connection was not received from NCAA LiveStats. There may be an issue with the software.", true));
                            SystemSounds.Hand.Play();
                            break;
                        }
                    }
                }

            // Reached after the threshold break, or once _listening has been cleared.
            CloseClient();
            } catch (IOException e)
            {
                // Separates a dropped socket, which gets the disconnect text and a sound, from
                // other IO errors.
                if (!client.Connected)
                {
                    OnListenerError(new TransmitterEventArgs("Error -- Disconnected: " + e.Message, true, "Connection to Scoring app has been terminated. Please check the In-Venue feed settings and try connecting again.", true));
                    OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.red));
                    SystemSounds.Hand.Play();
                    CloseClient();
                } else {
                    OnListenerError(new TransmitterEventArgs("Error encountered: " + e.Message, true));
                    OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.yellow));
                    CloseClient();
                }
            } catch (System.ObjectDisposedException)
            {
                // This path handles a read on a disposed stream, which happens after StopListening
                // or CloseClient.
                OnListenerMessage(new TransmitterEventArgs("User requested to close connection.", true));
                CloseClient();
            } catch (Exception e)
            {
                OnListenerMessage(new TransmitterEventArgs("Error encountered: " + e.Message, true));
                OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.yellow));
                CloseClient();
                // The restart is not awaited. The new call sees _closed already true after
                // CloseClient, so it connects at once.
                StartListening();
            }
        }

        /// <summary>
        /// Clears _listening first, so that ReceiveData ignores any late line. It then closes the
        /// stream, reader, writer and client, drops the client, resets the flags and raises the
        /// stop event. When client is already null, it still resets the flags and raises the stop
        /// event again.
        /// </summary>
        private void CloseClient()
        {
            _listening = false;
            if (client != null)
                {
                if (networkStream != null)
                {
                    networkStream.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (writer != null)
                {
                    writer.Close();
                }
                // Closed whether or not it connected, so a failed attempt's socket is released too.
                client.Close();
                client = null;
            }
            _closed = true;
            _posting = false;
            OnListenerStop(new TransmitterEventArgs("Connection to Scoring app closed.", false));
        }

        /// <summary>
        /// SetConnectionString sets this. When true, only "events" messages are stored, each under
        /// a counter key.
        /// </summary>
        private bool isEventStream;
        /// <summary>
        /// Holds the next key for event messages. StopListening resets it; StartListening does not.
        /// </summary>
        private int eventKey = 0;
        /// <summary>
        /// Method handles the parsing of all incoming JSON messages. 
        /// Initial ping posts data to the transmitter.
        /// </summary>
        /// <param name="message"></param>
        private void ReceiveData(String message)
        {
            if (_listening)
            {
                // JObject.Parse throws on text that is not a JSON object, and a missing "type"
                // makes the ToString call throw. Either exception reaches StartListening's general
                // catch.
                JObject o = JObject.Parse(message);
                if (string.IsNullOrEmpty(o["type"].ToString()))
                {
                    OnListenerMessage(new TransmitterEventArgs("Warning: Partial Message received -- " + message));
                    OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.yellow));
                    return; //very first message was cut off and didn't connect fully
                }
                else
                {
                    string type = o["type"].ToString();
                    switch (type)
                    {
                        case null:
                            OnListenerMessage(new TransmitterEventArgs("Null data received from Genius"));
                            break;
                        case "ping":
                            PingMessage(o);
                            return;
                        default:
                            _firstMessage = false;
                            if (!isEventStream)
                            {
                                // The indexer overwrites existing keys. For example, after two
                                // "sc" messages only the second is kept.
                                this.gameData[type] = message;
                            } else
                            {
                                // Other message types are not stored in event mode, but they are
                                // still logged and can still trigger a post. For example, with
                                // eventKey at 0 the message is stored under "0", and eventKey
                                // becomes 1.
                                if(type == "events")
                                {
                                    this.gameData.Add(eventKey.ToString(), message);
                                    eventKey++;
                                }
                            }

                            OnListenerMessage(new TransmitterEventArgs(type + " Message received"));
                            OnListenerLightEvent(new TransmitterEventArgs(0, TransmitterEventArgs.Light.green));
                            timestamp = Int64.Parse(GetTimestamp(DateTime.Now));
                            //is the reader register empty (finished reading) and we are not posting before trying to post to the server.
                            if (reader.Peek() == -1)
                            {
                                // Only one post event is raised until Posting is cleared. Later
                                // batches only update gameData for the running post to pick up.
                                if (!_posting)
                                {
                                    OnListenerMessage(new TransmitterEventArgs("Data received. Preparing to post to server...", true));
                                    OnListenerPost(new GListenerPostArgs());
                                    _posting = true;
                                }
                                else
                                {
                                    OnListenerMessage(new TransmitterEventArgs("Post in progress.Updating post data...", true));
                                }

                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Formats local time as 4+2+2+2+2+2+4 = 18 digits. That fits in a long (19 digits), so
        /// callers can Int64.Parse it and compare the results in time order.
        /// </summary>
        public static string GetTimestamp(DateTime value)
        {
            return value.ToString("yyyyMMddHHmmssffff");
        }
    }
}
