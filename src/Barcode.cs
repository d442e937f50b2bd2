using System;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// An extra barcode of a pack (row of EXBARC). Read-only reference data.
    /// </summary>
    public class Barcode : SessionContextObject
    {
        #region Fields

        private readonly int packID;
        private readonly string code;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the barcode from its EXBARC row.
        /// </summary>
        /// <param name="row">Row of the barcode.</param>
        /// <param name="session">User session.</param>
        internal Barcode(ArticleDataSet.EXBARCRow row, Session session) : base(session)
        {
            if (row == null) throw new ArgumentNullException("row");
            packID = row.PACKID;
            code = row.BARCODE;
        }

        #endregion
    }
}
