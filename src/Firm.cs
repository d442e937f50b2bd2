using System;
using System.Collections.Generic;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A firm (row of FIRM): owner of sales areas and of the document number prefix.
    /// Read-only reference data.
    /// </summary>
    public class Firm : SessionContextObject
    {
        #region Fields

        private int firmID;
        private string firmName;
        private string docPrefix;
        private bool isDeleted;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the firm from its FIRM row.
        /// </summary>
        private Firm(DataRow row, Session session) : base(session)
        {
            firmID = Convert.ToInt32(row["FIRMID"]);
            firmName = ReferenceHelper.GetString(row, "FIRMNAME");
            docPrefix = ReferenceHelper.GetString(row, "DOCPREFIX");
            isDeleted = Convert.ToInt32(row["DELFLAG"]) != 0;
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a firm by ID. A firm marked deleted loads too (see <see cref="IsDeleted"/>).
        /// </summary>
        /// <param name="firmID">ID of the firm.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such firm.</exception>
        public static Firm Load(int firmID, Session session)
        {
            return ReferenceHelper.Load(firmID, session, gateway => gateway.LoadFirm(firmID),
                id => String.Format(CultureStrings.FirmNotFound, id), row => new Firm(row, session));
        }

        /// <summary>
        /// Loads the firm's sales areas that are not marked deleted, ordered by ID.
        /// </summary>
        public SArea[] LoadAliveSArea()
        {
            try
            {
                ReferenceGateway gateway = new ReferenceGateway(Session.DataProvider);
                List<SArea> result = new List<SArea>();
                // The areas belong to this firm, so it is not loaded again for each of them.
                foreach (DataRow row in gateway.LoadAliveFirmSAreas(FirmID).Rows)
                    result.Add(new SArea(row, this, Session));
                return result.ToArray();
            }
            catch (NotFoundException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, ReferenceHelper.CurUserID(Session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, ReferenceHelper.CurUserID(Session)));
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// ID of the firm.
        /// </summary>
        public int FirmID
        {
            get { return firmID; }
        }

        /// <summary>
        /// Name of the firm.
        /// </summary>
        public string FirmName
        {
            get { return firmName; }
        }

        /// <summary>
        /// Prefix put before the number of the firm's documents ("" when none).
        /// </summary>
        public string DocPrefix
        {
            get { return docPrefix; }
        }

        /// <summary>
        /// True when the firm is marked deleted.
        /// </summary>
        public bool IsDeleted
        {
            get { return isDeleted; }
        }

        #endregion
    }
}
