using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A counterparty company (row of COMPANY). Read-only reference data.
    /// </summary>
    public class Company : SessionContextObject
    {
        #region Fields

        private int companyID;
        private string companyName;
        private string taxIdentNum;
        private string registryNum;
        private bool isDeleted;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the company from its COMPANY row.
        /// </summary>
        private Company(DataRow row, Session session) : base(session)
        {
            companyID = Convert.ToInt32(row["COMPANYID"]);
            companyName = ReferenceHelper.GetString(row, "COMPANYNAME");
            taxIdentNum = ReferenceHelper.GetString(row, "TAXIDENTNUM");
            registryNum = ReferenceHelper.GetString(row, "REGISTRYNUM");
            isDeleted = Convert.ToInt32(row["DELFLAG"]) != 0;
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a company by ID. A company marked deleted loads too (see <see cref="IsDeleted"/>).
        /// </summary>
        /// <param name="companyID">ID of the company.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such company.</exception>
        public static Company Load(int companyID, Session session)
        {
            return ReferenceHelper.Load(companyID, session, gateway => gateway.LoadCompany(companyID),
                id => String.Format(CultureStrings.CompanyNotFound, id), row => new Company(row, session));
        }

        #endregion

        #region Properties

        /// <summary>
        /// ID of the company.
        /// </summary>
        public int CompanyID
        {
            get { return companyID; }
        }

        /// <summary>
        /// Name of the company.
        /// </summary>
        public string CompanyName
        {
            get { return companyName; }
        }

        /// <summary>
        /// Tax identification number ("" when none).
        /// </summary>
        public string TaxIdentNum
        {
            get { return taxIdentNum; }
        }

        /// <summary>
        /// Registry number ("" when none).
        /// </summary>
        public string RegistryNum
        {
            get { return registryNum; }
        }

        /// <summary>
        /// True when the company is marked deleted.
        /// </summary>
        public bool IsDeleted
        {
            get { return isDeleted; }
        }

        #endregion
    }
}
