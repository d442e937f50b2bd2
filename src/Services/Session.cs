using System;

using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Globals.UserPermission;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Gateways;

namespace QuaneRen.MP2003.Documents.Services
{
    /// <summary>
    /// A user's work with documents: one database connection, the current user, the environment
    /// settings and the user's permissions.
    /// </summary>
    public class Session
    {
        #region Fields
        private DataProvider dataProvider;
        private User curUser;
        private EnviromentSettings enviromentSettings;
        private Permissions permissions;
        #endregion

        #region Constructors
        /// <summary>
        /// Opens a session for a user of SAUSER on a new connection.
        /// </summary>
        /// <exception cref="NotFoundException">The user does not exist.</exception>
        public Session(int userID)
        {
            dataProvider = new DataProvider();
            try
            {
                curUser = User.Find(userID, this);
                if (curUser == null)
                    throw new NotFoundException(String.Format(CultureStrings.UserNotFound, userID));
            }
            catch (Exception e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, userID));
                dataProvider.Close();
                throw;
            }
        }

        /// <summary>
        /// Opens a session of the built-in system user. The library uses it to allocate IDs
        /// outside the caller's transaction, so it always has its own new connection.
        /// </summary>
        internal Session(bool systemUser, bool newConnection)
        {
            dataProvider = new DataProvider();
            curUser = User.CreateSystemUser(this);
        }
        #endregion

        #region Properties
        internal DataProvider DataProvider
        {
            get { return dataProvider; }
        }

        public User CurUser
        {
            get { return curUser; }
        }

        /// <summary>
        /// Read from the database on first use and kept for the life of the session.
        /// </summary>
        public EnviromentSettings EnviromentSettings
        {
            get
            {
                if (enviromentSettings == null)
                    enviromentSettings = new EnviromentSettings(this);
                return enviromentSettings;
            }
        }

        public bool InTransaction
        {
            get { return dataProvider.InTransaction; }
        }

        /// <summary>
        /// The user's rights, loaded once per session.
        /// </summary>
        private Permissions Permissions
        {
            get
            {
                if (permissions == null)
                    permissions = Permissions.LoadAllPermissions(curUser, this);
                return permissions;
            }
        }
        #endregion

        #region Transactions
        public void BeginTransaction()
        {
            dataProvider.BeginTransaction();
        }

        public void Commit()
        {
            dataProvider.Commit();
        }

        public void Rollback()
        {
            dataProvider.Rollback();
        }

        public void Close()
        {
            dataProvider.Close();
        }
        #endregion

        #region Permissions
        /// <summary>
        /// Throws PermissionException when the user lacks the right on the object.
        /// </summary>
        public void DemandPermission(PermissionObject permissionObject, Permission permission)
        {
            if (!Permissions.CheckPermission(permissionObject, permission))
                throw new PermissionException(String.Format(CultureStrings.UserPvgIsAbsent,
                    curUser.FullName, permission, permissionObject));
        }

        /// <summary>
        /// Throws PermissionException when the user lacks the right on the object for the firm.
        /// </summary>
        public void DemandPermission(Firm firm, PermissionObject permissionObject, Permission permission)
        {
            if (!Permissions.CheckPermission(firm, permissionObject, permission))
                throw new PermissionException(String.Format(CultureStrings.UserPvgIsAbsentForFirm,
                    curUser.FullName, permission, permissionObject, firm.FirmName));
        }

        /// <summary>
        /// Checks the right on the document's type, for the document's firm when it has one.
        /// </summary>
        public void DemandPermission(Document document, Permission permission)
        {
            PermissionObject permissionObject = DocumentHelper.ConvertToPermissionObject(document.DocType);
            bool allowed = document.Firm != null
                ? Permissions.CheckPermission(document.Firm, permissionObject, permission)
                : Permissions.CheckPermission(permissionObject, permission);
            if (!allowed)
                throw new PermissionException(String.Format(CultureStrings.UserPvgIsAbsentForDocument,
                    curUser.FullName, permission, document.DocName, document.DocNumber));
        }
        #endregion
    }
}
