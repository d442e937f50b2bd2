using System;
using System.Data;

using QuaneRen.MP2003.Globals.UserPermission;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads users (SAUSER), their sales areas (SAUSERSAREA) and the rights of their profiles
    /// (SAUSERPVG: one bit mask per permission object and profile).
    /// </summary>
    internal class UserGateway
    {
        private readonly DataProvider provider;

        public UserGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        /// <summary>
        /// Fills the table with the user (empty when there is none).
        /// </summary>
        public void LoadUser(int userID, CompanyDataSet.SAUSERDataTable table)
        {
            provider.Fill(table, "SELECT * FROM SAUSER WHERE SAUSERID = $1", userID);
        }

        /// <summary>
        /// IDs of the user's alive sales areas, in ascending order.
        /// </summary>
        public int[] LoadUserSAreaIDs(int userID)
        {
            return provider.SelectIDs(
                "SELECT S.SAREAID FROM SAUSERSAREA U JOIN SAREA S ON S.SAREAID = U.SAREAID " +
                "WHERE U.SAUSERID = $1 AND S.DELFLAG = 0 ORDER BY S.SAREAID",
                userID);
        }

        /// <summary>
        /// Fills the table with every right row of the user's profile.
        /// </summary>
        public void LoadAllUserPvg(int userID, CompanyDataSet.SAUSERPVGDataTable table)
        {
            provider.Fill(table,
                "SELECT P.* FROM SAUSERPVG P JOIN SAUSER U ON U.SAUSERPROFILEID = P.SAUSERPROFILEID " +
                "WHERE U.SAUSERID = $1 ORDER BY P.SAUSERPVGKEY",
                userID);
        }

        /// <summary>
        /// The permission mask of the user's profile for the object; 0 when there is none.
        /// </summary>
        public int LoadUserObjectPvg(int userID, PermissionObject permissionObject)
        {
            object value = provider.Scalar(
                "SELECT P.SAUSERPVGVALUE FROM SAUSERPVG P JOIN SAUSER U ON U.SAUSERPROFILEID = P.SAUSERPROFILEID " +
                "WHERE U.SAUSERID = $1 AND P.SAUSERPVGKEY = $2",
                userID, (int)permissionObject);
            if (value == null || value == DBNull.Value) return 0;
            return Convert.ToInt32(value);
        }
    }
}
