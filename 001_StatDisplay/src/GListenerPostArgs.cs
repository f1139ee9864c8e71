/*
 * Carries a post request from GListener to its subscribers: a creation time in GetTimestamp's
 * 18-digit form, a delay flag that defaults to true, and an optional message dictionary. GListener
 * uses the parameterless constructor, so its dictionary is empty and GetData() returns "[]".
 */
using System;
using System.Collections.Generic;

namespace StatDisplay
{
    public class GListenerPostArgs : EventArgs
    {
        public string dataString;
        public long timestamp;

        // gameData is a dictionary object to hold all incoming messages
        // gets returned via the getData function
        private IDictionary<string, string> gameData = new Dictionary<string, string>();

        public bool delay = true;

        public GListenerPostArgs()
        {
            timestamp = Int64.Parse(GListener.GetTimestamp(DateTime.Now));
        }
        public GListenerPostArgs(bool de)
        {
            delay = de;
            timestamp = Int64.Parse(GListener.GetTimestamp(DateTime.Now));
        }

        public GListenerPostArgs(IDictionary<string, string> data)
        {
            gameData = data;
            timestamp = Int64.Parse(GListener.GetTimestamp(DateTime.Now));
        }
        public string GetData()
        {
            return GListener.ToString(gameData);
        }
        /// <summary>
        /// A missing key throws KeyNotFoundException. A null or empty value returns "".
        /// </summary>
        public string GetData(string key)
        {
            if (!string.IsNullOrEmpty(gameData[key]))
            {
                return gameData[key];
            }
            return "";
        }
    }
}
