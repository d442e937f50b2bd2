using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Services;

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
            return ReferenceHelper.Load(warehouseID, session, gateway => gateway.LoadWarehouse(warehouseID),
                id => String.Format(CultureStrings.WarehouseNotFound, id), row => new Warehouse(row, session));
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
    }
}
