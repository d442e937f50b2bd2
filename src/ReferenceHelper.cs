using System;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// What the reference classes share: the user written to the log, reading a text column and
    /// loading one object by ID through <see cref="ReferenceGateway"/>.
    /// </summary>
    internal static class ReferenceHelper
    {
        /// <summary>
        /// User of the session for the log, 0 when there is no session or no current user.
        /// </summary>
        /// <param name="session">User session (may be null).</param>
        internal static int CurUserID(Session session)
        {
            if (session == null || session.CurUser == null) return 0;
            return session.CurUser.UserID;
        }

        /// <summary>
        /// Value of a text column, "" when it is DBNull.
        /// </summary>
        /// <param name="row">Row to read.</param>
        /// <param name="column">Name of the column.</param>
        internal static string GetString(DataRow row, string column)
        {
            return row.IsNull(column) ? "" : Convert.ToString(row[column]);
        }

        /// <summary>
        /// Loads one reference object by ID: reads its row and builds the object from it. Any
        /// failure is logged (a missing object as ItemStorageLoadError, anything else as
        /// ObjectGetError) and thrown again.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="id">ID of the object (given to notFoundMessage).</param>
        /// <param name="session">User session.</param>
        /// <param name="read">Reads the row from the gateway; returns null when there is none.</param>
        /// <param name="notFoundMessage">Makes the message of the NotFoundException from the ID;
        /// called only when the object is not found.</param>
        /// <param name="create">Builds the object from the row; returns null to treat the row as
        /// not found.</param>
        /// <exception cref="ArgumentNullException">The session is null.</exception>
        /// <exception cref="NotFoundException">There is no row, or create gave null.</exception>
        internal static T Load<T>(int id, Session session, Func<ReferenceGateway, DataRow> read,
            Func<int, string> notFoundMessage, Func<DataRow, T> create) where T : class
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                DataRow row = read(new ReferenceGateway(session.DataProvider));
                T result = row == null ? null : create(row);
                if (result == null)
                    throw new NotFoundException(notFoundMessage(id));
                return result;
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
    }
}
