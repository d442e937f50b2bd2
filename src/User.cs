using System;
using System.Collections.Generic;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A user of the document manager (row of SAUSER), or the built-in system user that has no
    /// row. Two users are equal when they have the same ID.
    /// </summary>
    public class User : SessionContextObject
    {
        #region Fields

        private int userID;
        private int profileID;
        private string fullName;
        private bool isActive;
        private bool isGuest;
        private bool isSystemUser;
        private bool userSAreaControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a user from its SAUSER row.
        /// </summary>
        private User(CompanyDataSet.SAUSERRow row, Session session) : base(session)
        {
            userID = row.SAUSERID;
            profileID = row.IsNull("SAUSERPROFILEID") ? 0 : row.SAUSERPROFILEID;
            fullName = row.IsNull("SAUSERFULLNAME") ? "" : row.SAUSERFULLNAME;
            isActive = !row.IsNull("ISACTIVE") && row.ISACTIVE != 0;
            isGuest = !row.IsNull("ISGUEST") && row.ISGUEST != 0;
            userSAreaControl = !row.IsNull("SAREACONTROL") && row.SAREACONTROL != 0;
            isSystemUser = false;
        }

        /// <summary>
        /// Builds the system user: active, not a guest, no sales-area control, no profile.
        /// </summary>
        private User(Session session) : base(session)
        {
            userID = DomainDocumentHelper.SystemUserID;
            profileID = 0;
            fullName = CultureStrings.SystemUserName;
            isActive = true;
            isGuest = false;
            userSAreaControl = false;
            isSystemUser = true;
        }

        #endregion

        #region Find

        /// <summary>
        /// Finds a user of SAUSER by ID.
        /// </summary>
        /// <param name="userID">ID of the user.</param>
        /// <param name="session">Session to work in (its current user may still be unset while
        /// the session itself is being opened).</param>
        /// <returns>The user, or null when there is no such row.</returns>
        public static User Find(int userID, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                UserGateway gateway = new UserGateway(session.DataProvider);
                CompanyDataSet.SAUSERDataTable table = new CompanyDataSet.SAUSERDataTable();
                gateway.LoadUser(userID, table);
                if (table.Rows.Count == 0)
                    return null;
                return new User((CompanyDataSet.SAUSERRow)table.Rows[0], session);
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, ReferenceHelper.CurUserID(session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, ReferenceHelper.CurUserID(session)));
                throw;
            }
        }

        /// <summary>
        /// Creates the built-in system user of a system session (not a database row).
        /// </summary>
        /// <param name="session">The system session.</param>
        internal static User CreateSystemUser(Session session)
        {
            return new User(session);
        }

        /// <summary>
        /// Loads the user's sales areas (not marked deleted). The system user and guests get only
        /// the zero area.
        /// </summary>
        public SArea[] LoadSArea()
        {
            try
            {
                if (IsSystemUser || IsGuest)
                    return new SArea[] { SArea.ZeroSArea };

                UserGateway gateway = new UserGateway(Session.DataProvider);
                int[] sareaIDs = gateway.LoadUserSAreaIDs(UserID);
                List<SArea> result = new List<SArea>();
                foreach (int sareaID in sareaIDs)
                    result.Add(SArea.Load(sareaID, Session));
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
        /// ID of the user (DomainDocumentHelper.SystemUserID for the system user).
        /// </summary>
        public int UserID
        {
            get { return userID; }
        }

        /// <summary>
        /// Full name of the user.
        /// </summary>
        public string FullName
        {
            get { return fullName; }
        }

        /// <summary>
        /// False when the user is switched off: every permission check then fails.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
        }

        /// <summary>
        /// True for a guest: every permission check fails.
        /// </summary>
        public bool IsGuest
        {
            get { return isGuest; }
        }

        /// <summary>
        /// True for the built-in system user: every permission check passes.
        /// </summary>
        public bool IsSystemUser
        {
            get { return isSystemUser; }
        }

        /// <summary>
        /// True when the user's rights are limited to his own sales areas.
        /// </summary>
        public bool UserSAreaControl
        {
            get { return userSAreaControl; }
        }

        /// <summary>
        /// Rights profile of the user (rows of SAUSERPVG).
        /// </summary>
        public int ProfileID
        {
            get { return profileID; }
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// The full name (messages format a user through it).
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// Two users are equal when they are of the same type and have the same ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            return UserID == ((User)obj).UserID;
        }

        /// <summary>
        /// Hash of the ID, to match Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return UserID.GetHashCode();
        }

        /// <summary>
        /// Value equality; null equals only null.
        /// </summary>
        public static bool operator ==(User obj1, User obj2)
        {
            return Object.Equals(obj1, obj2);
        }

        /// <summary>
        /// Negation of ==.
        /// </summary>
        public static bool operator !=(User obj1, User obj2)
        {
            return !(obj1 == obj2);
        }

        #endregion
    }
}
