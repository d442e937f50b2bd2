using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A unit of measure (row of UNIT). Read-only reference data.
    /// </summary>
    public class Unit : SessionContextObject
    {
        #region Fields

        private static object guard = new object();
        private static Unit unknownUnit = null;

        private int unitID;
        private string unitName;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a unit from its UNIT row.
        /// </summary>
        private Unit(DataRow row, Session session) : base(session)
        {
            unitID = Convert.ToInt32(row["UNITID"]);
            unitName = ReferenceHelper.GetString(row, "UNITNAME");
        }

        /// <summary>
        /// Builds a unit in memory.
        /// </summary>
        private Unit(int unitID, string unitName, Session session) : base(session)
        {
            this.unitID = unitID;
            this.unitName = unitName;
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a unit by ID.
        /// </summary>
        /// <param name="unitID">ID of the unit.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such unit.</exception>
        public static Unit Load(int unitID, Session session)
        {
            return ReferenceHelper.Load(unitID, session, gateway => gateway.LoadUnit(unitID),
                id => String.Format(CultureStrings.UnitNotFound, id), row => new Unit(row, session));
        }

        /// <summary>
        /// The unit of the unknown pack: ID DocumentHelper.UnknownID, empty name, no database row.
        /// </summary>
        /// <param name="session">Session kept by the shared object.</param>
        /// <remarks>Built once and shared by every caller, like Pack.CreateUnknownPack: the
        /// session of the first call is the one kept.</remarks>
        public static Unit CreateUnknownUnit(Session session)
        {
            lock (guard)
            {
                if (unknownUnit == null)
                    unknownUnit = new Unit(DocumentHelper.UnknownID, "", session);
                return unknownUnit;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// ID of the unit.
        /// </summary>
        public int UnitID
        {
            get { return unitID; }
        }

        /// <summary>
        /// Name of the unit.
        /// </summary>
        public string UnitName
        {
            get { return unitName; }
        }

        #endregion
    }
}
