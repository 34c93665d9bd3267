/*
 * Event arguments that carry one read-only text message.
 */
using System;

namespace ZalnoRex.Services.Extensions
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs()
        {
            Message = string.Empty;
        }

        public MessageEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The message is passed through string.Format, so a {0} in format is replaced by it.
        /// </summary>
        public MessageEventArgs(string format, string message) : this(string.Format(format, message))
        {
        }

        public string Message { get; }
    }
}
