using System;
using System.Text;

namespace MSNCatgTool
{
    /// <summary>
    /// Keeps the status messages; the status text is every message added so far, one a line.
    /// </summary>
    public static class StatusInfo
    {
        private static StringBuilder messages = new StringBuilder();

        private static Action<string> _statusChange;
        /// <summary>
        /// Handed the status text on each Add, and at once when set, so messages added before it
        /// was set are shown too.
        /// </summary>
        public static Action<string> StatusChange
        {
            get { return _statusChange; }
            set
            {
                _statusChange = value;
                if (_statusChange != null) _statusChange(messages.ToString());
            }
        }

        public static void Add(string msg)
        {
            if (messages.Length > 0) messages.Append("\n");
            messages.Append(msg);
            if (StatusChange != null) StatusChange(messages.ToString());
        }
    }
}
