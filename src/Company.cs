using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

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
            companyName = GetString(row, "COMPANYNAME");
            taxIdentNum = GetString(row, "TAXIDENTNUM");
            registryNum = GetString(row, "REGISTRYNUM");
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
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                ReferenceGateway gateway = new ReferenceGateway(session.DataProvider);
                DataRow row = gateway.LoadCompany(companyID);
                if (row == null)
                    throw new NotFoundException(String.Format(CultureStrings.CompanyNotFound, companyID));
                return new Company(row, session);
            }
            catch (NotFoundException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, CurUserID(session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, CurUserID(session)));
                throw;
            }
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

        #region Helpers

        private static string GetString(DataRow row, string column)
        {
            return row.IsNull(column) ? "" : Convert.ToString(row[column]);
        }

        private static int CurUserID(Session session)
        {
            if (session == null || session.CurUser == null) return 0;
            return session.CurUser.UserID;
        }

        #endregion
    }
}
