/*
 * Defines two exception types that add no members; each constructor forwards its arguments
 * unchanged to the matching System.Exception constructor.
 */
using System;

namespace BriteRex
{
    public class VALDEVIOException : Exception
    {
        /// <summary>
        /// With no message given, the base class supplies its own default message text.
        /// </summary>
        public VALDEVIOException() : base() 
        {    
        }

        public VALDEVIOException(string message) : base(message)
        {       
        }
        /// <summary>
        /// Wraps a lower-level failure, which stays reachable through InnerException with its own
        /// stack trace.
        /// </summary>
        public VALDEVIOException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Not derived from VALDEVIOException, so catching one type never catches the other.
    /// </summary>
    public class RALMEFENException : Exception
    {
        public RALMEFENException() : base()
        {        
        }

        public RALMEFENException(string message) : base(message)
        {            
        }

        public RALMEFENException(string message, Exception inner)
            : base(message, inner)
        {  
        }
    }
}
