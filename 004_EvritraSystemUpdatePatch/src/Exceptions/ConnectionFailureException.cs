/*
 * HttpFileDownloader throws this when a request gets no HTTP response at all, and the WebException
 * is kept as the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Evritra.SystemUpdatePatch.Exceptions
{
    /// <summary>
    /// The server gave no answer at all.
    /// </summary>
    [Serializable]
    class ConnectionFailureException : Exception
    {
        public ConnectionFailureException(string message, Exception inner):base(message, inner)
        {
        }

        /// <summary>
        /// Lets a serialized instance be rebuilt.
        /// </summary>
        protected ConnectionFailureException(SerializationInfo info, StreamingContext context)
            :base(info,context)
        {
        }
    }
}
