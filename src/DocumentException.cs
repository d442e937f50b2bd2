using System;
using QuaneRen.Globals;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A document rule was broken (wrong status, read-only document, duplicate item number, ...).
    /// </summary>
    public class DocumentException : MPException
    {
        /// <summary>
        /// Creates the exception with a user-facing message.
        /// </summary>
        /// <param name="message">Text of the error (a CultureStrings text).</param>
        public DocumentException(string message) : base(message)
        {
        }
    }
}
