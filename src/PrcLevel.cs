using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A price level (row of PRCLEVEL): the kind of price a pack is sold at. Read-only reference data.
    /// </summary>
    public class PrcLevel : SessionContextObject
    {
        #region Fields

        private int prcLevelID;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the price level from its PRCLEVEL row.
        /// </summary>
        private PrcLevel(DataRow row, Session session) : base(session)
        {
            prcLevelID = Convert.ToInt32(row["PRCLEVELID"]);
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a price level by ID.
        /// </summary>
        /// <param name="prcLevelID">ID to load.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such price level.</exception>
        public static PrcLevel Load(int prcLevelID, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                ReferenceGateway gateway = new ReferenceGateway(session.DataProvider);
                DataRow row = gateway.LoadPrcLevel(prcLevelID);
                if (row == null)
                    throw new NotFoundException(String.Format(CultureStrings.PrcLevelNotFound, prcLevelID));
                return new PrcLevel(row, session);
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
        /// ID of the price level (key of PACKPRC rows).
        /// </summary>
        public int PrcLevelID
        {
            get { return prcLevelID; }
        }

        #endregion

        private static int CurUserID(Session session)
        {
            if (session == null || session.CurUser == null) return 0;
            return session.CurUser.UserID;
        }
    }
}
