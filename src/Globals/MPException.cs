using System;

namespace QuaneRen.Globals
{
    /// <summary>Base exception of the library.</summary>
    public class MPException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public MPException(string message) : base(message) { }
    }

    /// <summary>A requested object does not exist.</summary>
    public class NotFoundException : MPException
    {
        /// <summary>Creates the exception with a message.</summary>
        public NotFoundException(string message) : base(message) { }
    }

    /// <summary>The user lacks the rights for an action.</summary>
    public class PermissionException : MPException
    {
        /// <summary>Creates the exception with a message.</summary>
        public PermissionException(string message) : base(message) { }
    }
}
