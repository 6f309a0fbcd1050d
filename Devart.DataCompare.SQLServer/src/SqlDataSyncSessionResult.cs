using System;
using System.Collections.Generic;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents session result.
    /// </summary>
    public sealed class SqlDataSyncSessionResult
    {
        /// <summary>
        /// Gets the total time of this session.
        /// </summary>
        /// <value>
        /// The total time of this session.
        /// </value>
        public TimeSpan TotalTime { get; internal set; }

        /// <summary>
        /// Gets the list of errors that occurred during the synchronization session.
        /// </summary>
        /// <value>
        /// The list of errors that occurred during the synchronization session.
        /// </value>
        public IList<SqlDataSyncError> Errors { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this session is succeeded.
        /// </summary>
        /// <value>
        /// <b>true</b> if this session is succeeded; otherwise, <b>false</b>.
        /// </value>
        public bool IsSucceeded { get { return !IsCanceled && Errors.Count == 0; } }

        /// <summary>
        /// Gets a value indicating whether this session is failed.
        /// </summary>
        /// <value>
        /// <b>true</b> if this session is failed; otherwise, <b>false</b>.
        /// </value>
        public bool IsFailed { get { return Errors.Count != 0; } }

        /// <summary>
        /// Gets a value indicating whether this session is canceled.
        /// </summary>
        /// <value>
        /// <b>true</b> if this session is canceled; otherwise, <b>false</b>.
        /// </value>
        public bool IsCanceled { get; internal set; }
    }

    /// <summary>
    /// Represents an error during synchronization session.
    /// </summary>
    public sealed class SqlDataSyncError
    {
        /// <summary>
        /// The exception instance.
        /// </summary>
        /// <value>
        /// The exception instance.
        /// </value>
        public Exception Error { get; internal set; }

        /// <summary>
        /// Gets the step that produced the exception.
        /// </summary>
        /// <value>
        /// The step that produced the error.
        /// </value>
        public SqlDataSyncStep Step { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this error is critical, ie the synchronization session was stopped.
        /// </summary>
        /// <value>
        /// <b>true</b> if this error critical; otherwise, <b>false</b>.
        /// </value>
        public bool IsCritical { get; internal set; }
    }
}
