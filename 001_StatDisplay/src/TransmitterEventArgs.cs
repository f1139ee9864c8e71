using System;

namespace StatDisplay
{
    /// <summary>
    /// Returning class for LiveStats Parser Event
    /// </summary>
    public class TransmitterEventArgs : EventArgs
    {
        public enum Light
        {
            green,
            red,
            yellow,
            send,
            none
        }
        public bool error;
        public string message;
        /// <summary>
        /// 0 for listener lights and 1 for poster lights, so a receiver can tell the two status
        /// indicators apart.
        /// </summary>
        public int index;
        public Light light;
        public string errorMessage;
        /// <summary>
        /// Set together with error to signal the connection could not continue, as opposed to a
        /// warning.
        /// </summary>
        public bool errorstop;

        public TransmitterEventArgs() { }
        /* Returns string of error */
        public TransmitterEventArgs(string m)
        {
            message = m;
        }
        /* Returns index as value of type int */
        public TransmitterEventArgs(int i)
        {
            this.index = i;
        }
        public TransmitterEventArgs(int i, Light l)
        {
            this.index = i;
            this.light = l;
        }
        public TransmitterEventArgs(int i, Light l, string m)
        {
            this.index = i;
            this.light = l;
            this.message = m;
        }
        /* Returns string of error and value of error as bool */
        public TransmitterEventArgs(string m, bool e)
        {
            message = m;
            error = e;
        }
        /* Returns string of message, value of error as a bool, value of errorMessage as a string, and value of errorstop as bool */
        public TransmitterEventArgs(string m, bool e, string em, bool es)
        {
            message = m;
            error = e;
            errorMessage = em;
            errorstop = es;
        }
        public TransmitterEventArgs(int i, string m, bool e)
        {
            index = i;
            message = m;
            error = e;
        }


    }

}
