// Part of a small replacement of the game's InSim/OutGauge client library, written from the program's calls (stubs/).
using System;

namespace FullMotion.LiveForSpeed.InSim.Exceptions
{
    /// <summary>
    /// Base of the errors InSimHandler.Initialize throws.
    /// </summary>
    public class InSimHandlerException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public InSimHandlerException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The game did not answer with a VER line first.
        /// </summary>
        public class NoVersion : InSimHandlerException
        {
            /// <summary>
            /// Creates the exception.
            /// </summary>
            public NoVersion(string message, Exception innerException = null)
                : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// The game did not send its first STA line.
        /// </summary>
        public class NoInitialState : InSimHandlerException
        {
            /// <summary>
            /// Creates the exception.
            /// </summary>
            public NoInitialState(string message, Exception innerException = null)
                : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// The TCP connection to the game could not be made.
        /// </summary>
        public class ConnectionFailed : InSimHandlerException
        {
            /// <summary>
            /// Creates the exception.
            /// </summary>
            public ConnectionFailed(string message, Exception innerException = null)
                : base(message, innerException)
            {
            }
        }
    }
}
