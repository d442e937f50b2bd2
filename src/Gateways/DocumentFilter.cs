using System;

using QuaneRen.MP2003.Globals;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Conditions for a document search. A member left null does not filter; the conditions set
    /// are all applied together.
    /// </summary>
    public class DocumentFilter
    {
        /// <summary>
        /// Which documents a search returns by their delete mark.
        /// </summary>
        public enum DelflagStatus
        {
            /// <summary>Marked deleted or not.</summary>
            All = 0,
            /// <summary>Only documents not marked deleted.</summary>
            OnlyActive = 1,
            /// <summary>Only documents marked deleted.</summary>
            OnlyDeleted = 2
        }

        #region Properties
        /// <summary>Exact document number (compared trimmed).</summary>
        public string DocNumber { get; set; }

        /// <summary>Document types; a document of any of them matches.</summary>
        public DocumentType[] DocumentType { get; set; }

        /// <summary>First document date, inclusive (the time part is ignored).</summary>
        public DateTime? DateFrom { get; set; }

        /// <summary>Last document date, inclusive (the time part is ignored).</summary>
        public DateTime? DateTo { get; set; }

        /// <summary>Firm of the document, as its FirmID header holds it.</summary>
        public int? FirmID { get; set; }

        /// <summary>Delete mark condition; null means All.</summary>
        public DelflagStatus? Delflag { get; set; }
        #endregion
    }
}
