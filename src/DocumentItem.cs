using System;
using QuaneRen.MP2003.Documents.Gateways;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// Base of a document line. It knows its document and its number (DOCITEMNUM, unique across
    /// all local documents); the line data belongs to the derived class.
    /// </summary>
    public abstract class DocumentItem
    {
        #region Fields

        private readonly Document document;
        private readonly int docItemNum;
        private readonly bool raiseDocumentEvents = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a line of a stored document from its LOCALDOCITEMS row.
        /// </summary>
        /// <param name="document">Document the line belongs to.</param>
        /// <param name="row">Stored line; only DOCITEMNUM is read here.</param>
        internal DocumentItem(Document document, DocumentDataSet.LOCALDOCITEMSRow row)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (row == null) throw new ArgumentNullException("row");
            this.document = document;
            this.docItemNum = row.DOCITEMNUM;
        }

        /// <summary>
        /// Builds a new line with a number already allocated by the caller.
        /// </summary>
        /// <param name="document">Document the line belongs to.</param>
        /// <param name="docItemNum">Number of the new line.</param>
        internal DocumentItem(Document document, int docItemNum)
        {
            if (document == null) throw new ArgumentNullException("document");
            this.document = document;
            this.docItemNum = docItemNum;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Document the line belongs to.
        /// </summary>
        public Document Document
        {
            get { return document; }
        }

        /// <summary>
        /// ID of the line's document (read from the document, so it follows the document).
        /// </summary>
        public int DocID
        {
            get { return document.DocID; }
        }

        /// <summary>
        /// Number of the line.
        /// </summary>
        public int DocItemNum
        {
            get { return docItemNum; }
        }

        /// <summary>
        /// True when changes of the line are reported to its document (modifiability check,
        /// change mark, total recalculation). Always true for lines built by the library.
        /// </summary>
        internal bool RaiseDocumentEvents
        {
            get { return raiseDocumentEvents; }
        }

        #endregion
    }
}
