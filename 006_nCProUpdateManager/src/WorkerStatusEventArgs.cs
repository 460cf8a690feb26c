using System;
using System.Diagnostics;

namespace nCProUpdateManager
{
    /// <summary>
    /// Provides worker message status.
    /// </summary>
    public class WorkerStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkerStatusEventArgs"/>.
        /// </summary>
        /// <param name="msg">message.</param>
        public WorkerStatusEventArgs(string msg)
        {
            // The message can be null or empty; for example, UnloadPayload passes Error through
            // unchanged.
            Message = msg;
        }

        /// <summary>
        /// Gets the status message.
        /// </summary>
        public string Message { get; }

    }

    /// <summary>
    /// Provides worker message status.
    /// </summary>
    public class WorkerErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkerErrorEventArgs"/>.
        /// </summary>
        /// <param name="msg">message.</param>
        /// <param name="errType">error type.</param>
        public WorkerErrorEventArgs(string msg, EventLogEntryType errType)
        {
            Message = msg;
            // The worker only ever passes Error as the type.
            ErrorType = errType;
        }

        /// <summary>
        /// Gets the status message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the error type.
        /// </summary>
        public EventLogEntryType ErrorType { get; }
    }
}
