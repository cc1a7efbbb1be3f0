using System;

namespace BriteRex
{
    /// <summary>
    /// Shows an exception, or a message with a caption, in an unowned error box as soon as it is
    /// constructed.
    /// </summary>
    public class VALDEVIOExceptionMessage
    {
        public VALDEVIOExceptionMessage(Exception ex) : this(ex.Message, "Exception")
        {
        }

        public VALDEVIOExceptionMessage(Exception ex, string caption) : this(ex.Message, caption)
        {
        }

        public VALDEVIOExceptionMessage(string message, string caption)
        {
            new VALDEVIOErrorMessageBox(null, message, caption);
        }
    }
}
