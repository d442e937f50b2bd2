using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain.ReferedItem
{
    /// <summary>
    /// A tax (VAT) group (row of TAXGRP): the VAT rate of an article. Read-only reference data.
    /// </summary>
    public class TaxGrp : SessionContextObject
    {
        #region Fields

        private int taxGrpID;
        private Percent taxGrpRate;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a tax group in memory (the unknown article's group, which has no row).
        /// </summary>
        /// <param name="taxGrpID">ID of the group.</param>
        /// <param name="rate">VAT rate.</param>
        /// <param name="session">User session.</param>
        internal TaxGrp(int taxGrpID, Percent rate, Session session) : base(session)
        {
            this.taxGrpID = taxGrpID;
            this.taxGrpRate = rate;
        }

        /// <summary>
        /// Builds the tax group from its TAXGRP row.
        /// </summary>
        private TaxGrp(DataRow row, Session session) : base(session)
        {
            taxGrpID = Convert.ToInt32(row["TAXGRPID"]);
            // A negative or missing rate is refused (Convert throws) instead of wrapping around.
            taxGrpRate = new Percent(Convert.ToUInt32(row["TAXGRPRATE"]));
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a tax group by ID.
        /// </summary>
        /// <param name="taxGrpID">ID of the group.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such group.</exception>
        public static TaxGrp Load(int taxGrpID, Session session)
        {
            return ReferenceHelper.Load(taxGrpID, session, gateway => gateway.LoadTaxGrp(taxGrpID),
                id => String.Format(CultureStrings.TaxGrpNotFound, id), row => new TaxGrp(row, session));
        }

        #endregion

        #region Properties

        /// <summary>
        /// ID of the group.
        /// </summary>
        public int TaxGrpID
        {
            get { return taxGrpID; }
        }

        /// <summary>
        /// VAT rate of the group (whole percent).
        /// </summary>
        public Percent TaxGrpRate
        {
            get { return taxGrpRate; }
        }

        #endregion
    }
}
