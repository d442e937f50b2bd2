using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A sales area (row of SAREA), belonging to a firm. The zero area (ID 0, no row, no firm)
    /// stands for "all areas". Two areas are equal when they have the same ID.
    /// </summary>
    public class SArea : SessionContextObject
    {
        #region Fields

        private static object guard = new object();
        private static SArea zeroSArea = null;

        private int sareaID;
        private Firm firm;
        private bool isDeleted;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an area from its SAREA row and its already loaded firm.
        /// </summary>
        internal SArea(DataRow row, Firm firm, Session session) : base(session)
        {
            sareaID = Convert.ToInt32(row["SAREAID"]);
            isDeleted = Convert.ToInt32(row["DELFLAG"]) != 0;
            this.firm = firm;
        }

        /// <summary>
        /// Builds the zero area: no session, no firm.
        /// </summary>
        private SArea() : base(null)
        {
            sareaID = 0;
            firm = null;
            isDeleted = false;
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads an area by ID, together with its firm. An area marked deleted loads too
        /// (see <see cref="IsDeleted"/>).
        /// </summary>
        /// <param name="sareaID">ID of the area.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such area.</exception>
        public static SArea Load(int sareaID, Session session)
        {
            return ReferenceHelper.Load(sareaID, session, gateway => gateway.LoadSArea(sareaID),
                id => String.Format(CultureStrings.SareaNotFound, id), row => Create(row, session));
        }

        /// <summary>
        /// Loads an area by ID only when it is not marked deleted.
        /// </summary>
        /// <param name="sareaID">ID of the area.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such area, or it is marked deleted.</exception>
        public static SArea LoadAlive(int sareaID, Session session)
        {
            // The firm is loaded before the flag is looked at, as Load does.
            return ReferenceHelper.Load(sareaID, session, gateway => gateway.LoadSArea(sareaID),
                id => String.Format(CultureStrings.SareaNotFound, id), row =>
                {
                    SArea sarea = Create(row, session);
                    return sarea.IsDeleted ? null : sarea;
                });
        }

        /// <summary>
        /// The zero area ("all areas"): ID 0, no firm, no session. One shared instance.
        /// </summary>
        public static SArea ZeroSArea
        {
            get
            {
                lock (guard)
                {
                    if (zeroSArea == null)
                        zeroSArea = new SArea();
                    return zeroSArea;
                }
            }
        }

        /// <summary>
        /// Builds the area from its SAREA row, loading its firm.
        /// </summary>
        private static SArea Create(DataRow row, Session session)
        {
            Firm firm = null;
            if (!row.IsNull("FIRMID"))
                firm = Firm.Load(Convert.ToInt32(row["FIRMID"]), session);
            return new SArea(row, firm, session);
        }

        #endregion

        #region Properties

        /// <summary>
        /// True for the zero area ("all areas").
        /// </summary>
        public bool IsZeroSArea
        {
            get { return sareaID == 0; }
        }

        /// <summary>
        /// ID of the area (0 for the zero area).
        /// </summary>
        public int SAreaID
        {
            get { return sareaID; }
        }

        /// <summary>
        /// Firm of the area (null for the zero area).
        /// </summary>
        public Firm Firm
        {
            get { return firm; }
        }

        /// <summary>
        /// True when the area is marked deleted.
        /// </summary>
        public bool IsDeleted
        {
            get { return isDeleted; }
        }

        #endregion

        #region Equality

        /// <summary>
        /// Two areas are equal when they are of the same type and have the same ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            return SAreaID == ((SArea)obj).SAreaID;
        }

        /// <summary>
        /// Hash of the ID, to match Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return SAreaID.GetHashCode();
        }

        /// <summary>
        /// Value equality; null equals only null.
        /// </summary>
        public static bool operator ==(SArea obj1, SArea obj2)
        {
            return Object.Equals(obj1, obj2);
        }

        /// <summary>
        /// Negation of ==.
        /// </summary>
        public static bool operator !=(SArea obj1, SArea obj2)
        {
            return !(obj1 == obj2);
        }

        #endregion
    }
}
