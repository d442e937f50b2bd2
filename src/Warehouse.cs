using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A warehouse (row of WAREHOUSE): where the goods of a document are kept. Read-only reference data.
    /// </summary>
    public class Warehouse : SessionContextObject
    {
        #region Fields

        private int warehouseID;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the warehouse from its WAREHOUSE row.
        /// </summary>
        private Warehouse(DataRow row, Session session) : base(session)
        {
            warehouseID = Convert.ToInt32(row["WAREHOUSEID"]);
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a warehouse by ID.
        /// </summary>
        /// <param name="warehouseID">ID to load.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such warehouse.</exception>
        public static Warehouse Load(int warehouseID, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                ReferenceGateway gateway = new ReferenceGateway(session.DataProvider);
                DataRow row = gateway.LoadWarehouse(warehouseID);
                if (row == null)
                    throw new NotFoundException(String.Format(CultureStrings.WarehouseNotFound, warehouseID));
                return new Warehouse(row, session);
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
        /// ID of the warehouse (key of REST rows).
        /// </summary>
        public int WarehouseID
        {
            get { return warehouseID; }
        }

        #endregion

        private static int CurUserID(Session session)
        {
            if (session == null || session.CurUser == null) return 0;
            return session.CurUser.UserID;
        }
    }
}
