using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Services;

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
            return ReferenceHelper.Load(prcLevelID, session, gateway => gateway.LoadPrcLevel(prcLevelID),
                id => String.Format(CultureStrings.PrcLevelNotFound, id), row => new PrcLevel(row, session));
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
    }
}
