using System;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Globals;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>Права</summary>
    /// <remarks>
    /// Сделал этот класс типа SessionContextObject чтобы не плодить сессии в пределах одного сервера.
    /// Этот объект предназначен для оптимизации проверки прав. 
    /// Пользователь получает объект, содержащий все его права, и проверяет права на остальные объекты через этот объект.
    /// </remarks>
    internal class Permissions : Services.SessionContextObject
    {
        User user;
        UserGateway gateway;
        CompanyDataSet.SAUSERPVGDataTable dirUserPvg;
        SArea[] userSAreas;

        /// <summary>
        /// Guests and system users get no privilege rows and only the zero accounting area. Their
        /// checks are decided earlier by the user flags, so these values are not consulted for
        /// them.
        /// </summary>
        Permissions(User user, Session session)
            : base(session) 
        {
            this.user = user;
            gateway = new UserGateway(session.DataProvider);

            dirUserPvg = new CompanyDataSet.SAUSERPVGDataTable();

            // Every privilege row for the user is loaded once here, so the instance
            // CheckPermission methods never touch the database. Rights granted after construction
            // are not visible to this object.
            if(!user.IsGuest && !user.IsSystemUser) gateway.LoadAllUserPvg(user.UserID, dirUserPvg);

            if (!user.IsGuest && !user.IsSystemUser)
            {
                // Accounting areas are snapshotted at construction and reused by the instance
                // checks.
                userSAreas = user.LoadSArea();
            }
            else
            {
                userSAreas = new SArea[] { SArea.ZeroSArea };
            }
        }
        /// <summary>
        /// Загружает все права пользователя для объекта
        /// </summary>
        public static Permissions LoadAllPermissions(User user, Session session) {
            try {
                return new Permissions(user, session);
            } catch(Exception e) {
                QuaneRen.Globals.Log.Write(e,
                    QuaneRen.Globals.MPLogInfoHolder.GetLogInfo(QuaneRen.Globals.LogEventCodes.DocManager.ObjectGetError, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>Проверяет права на объект</summary>
        /// <remarks>Учитывает активность пользователя и факт является ли он гостевым</remarks>
        public static bool CheckPermission(User user, Globals.UserPermission.PermissionObject permissionObject, Globals.UserPermission.Permission permission, Session session) {
            if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);
            // The order matters. An inactive user is refused even if marked as system, a guest is
            // refused, and a system user is then allowed without a rights lookup.
            if (!user.IsActive)
                return false;
            if (user.IsGuest)
                return false;
            if (user.IsSystemUser)
                return true;

            UserGateway gateway = new UserGateway(session.DataProvider);
            int pvg = gateway.LoadUserObjectPvg(user.UserID, permissionObject);
            // The permission value is a bit flag tested against the stored mask. The check passes
            // if any requested bit is set, so a combined flag needs only one of its bits.
            return ((int)permission & pvg) != 0;
        }

        /// <summary>Проверяет права на объект для фирмы</summary>
        /// <remarks>Учитывает активность пользователя и факт является ли он гостевым. 
        /// Также учитывает управление по субучетам, если оно стоит в атрибуте <see cref="Domain.User.UserSAreaControl"/></remarks>
        public static bool CheckPermission(User user, Firm firm, Globals.UserPermission.PermissionObject permissionObject, Globals.UserPermission.Permission permission, Session session) {
            if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);
            if (!user.IsActive)
                return false;
            if (user.IsGuest)
                return false;
            if (user.IsSystemUser)
                return true;

            // With accounting area control on, the user must share at least one area with the
            // firm's live areas before any rights are read. A firm with no live areas is always
            // refused.
            if (user.UserSAreaControl) {
                SArea[] firmSAreas = firm.LoadAliveSArea();
                // The static variant reloads the user's areas on every call, unlike the instance
                // variant, which uses the snapshot from construction.
                SArea[] userSAreas = user.LoadSArea();
                bool found = false;
                foreach (SArea ua in userSAreas) {
                    foreach (SArea fa in firmSAreas) {
                        if (ua == fa) {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                        break;
                }
                if (!found)
                    return false;
            }

            UserGateway gateway = new UserGateway(session.DataProvider);
            int pvg = gateway.LoadUserObjectPvg(user.UserID, permissionObject);
            return ((int)permission & pvg) != 0;
        }


        /// <summary>Проверяет права на объект для субсчета</summary>
        /// <remarks>Учитывает активность пользователя и факт является ли он гостевым. 
        /// Также учитывает управление по субучетам, если оно стоит в атрибуте <see cref="Domain.User.UserSAreaControl"/></remarks>
        public static bool CheckPermission(User user, SArea sarea, Globals.UserPermission.PermissionObject permissionObject, Globals.UserPermission.Permission permission, Session session) {
            if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);
            if (!user.IsActive)
                return false;
            if (user.IsGuest)
                return false;
            if (user.IsSystemUser)
                return true;

            // Area control requires the given area to be one of the user's areas. With control
            // off, the area argument is ignored.
            if (user.UserSAreaControl) {
                SArea[] userSAreas = user.LoadSArea();
                bool found = false;
                foreach (SArea ua in userSAreas) {
                    if (ua == sarea) {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }

            UserGateway gateway = new UserGateway(session.DataProvider);
            int pvg = gateway.LoadUserObjectPvg(user.UserID, permissionObject);
            return ((int)permission & pvg) != 0;
        }

        /// <summary>Проверяет права на объект</summary>
        /// <remarks>Учитывает активность пользователя и факт является ли он гостевым</remarks>
        public bool CheckPermission(Globals.UserPermission.PermissionObject permissionObject, Globals.UserPermission.Permission permission) {
            if (!user.IsActive)
                return false;
            if (user.IsGuest)
                return false;
            if (user.IsSystemUser)
                return true;

            // Reads from the preloaded table instead of the gateway. This may disagree with the
            // static overloads if rights changed after this object was created.
            int pvg = GetUserObjectPvg(permissionObject);
            return ((int)permission & pvg) != 0;
        }


        /// <summary>Проверяет права на объект для фирмы</summary>
        /// <remarks>Учитывает активность пользователя и факт является ли он гостевым. 
        /// Также учитывает управление по субучетам, если оно стоит в атрибуте <see cref="Domain.User.UserSAreaControl"/></remarks>
        public bool CheckPermission(Firm firm, Globals.UserPermission.PermissionObject permissionObject, Globals.UserPermission.Permission permission) {
            if (!user.IsActive)
                return false;
            if (user.IsGuest)
                return false;
            if (user.IsSystemUser)
                return true;

            if (user.UserSAreaControl) {
                SArea[] firmSAreas = firm.LoadAliveSArea();

                bool found = false;
                foreach (SArea ua in userSAreas) {
                    foreach (SArea fa in firmSAreas) {
                        if (ua == fa) {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                        break;
                }
                if (!found)
                    return false;
            }

            int pvg = GetUserObjectPvg(permissionObject);
            return ((int)permission & pvg) != 0;
        }


        /// <summary>Проверяет права на объект для субсчета</summary>
        /// <remarks>Учитывает активность пользователя и факт является ли он гостевым. 
        /// Также учитывает управление по субучетам, если оно стоит в атрибуте <see cref="Domain.User.UserSAreaControl"/></remarks>
        public bool CheckPermission(SArea sarea, Globals.UserPermission.PermissionObject permissionObject, Globals.UserPermission.Permission permission) {
            if (!user.IsActive)
                return false;
            if (user.IsGuest)
                return false;
            if (user.IsSystemUser)
                return true;

            if (user.UserSAreaControl) {
                bool found = false;
                foreach (SArea ua in userSAreas) {
                    if (ua == sarea) {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }

            int pvg = GetUserObjectPvg(permissionObject);
            return ((int)permission & pvg) != 0;
        }


        private int GetUserObjectPvg(Globals.UserPermission.PermissionObject permissionObject) {
            // Rows are keyed by permission object and the user's profile id rather than the user
            // id, so all users with one profile share these rights.
            CompanyDataSet.SAUSERPVGRow row = dirUserPvg.FindBySAUSERPVGKEYSAUSERPROFILEID((int)permissionObject, user.ProfileID);
            // A missing row means no rights, so every permission test fails for that object.
            if (row == null)
                return 0;
            return row.SAUSERPVGVALUE;
        }
    }
}
