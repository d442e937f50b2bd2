using System;

using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// What the goods documents share: their load with logging and the header reads. Unlike
    /// Document.GetHeaderStringValue, a missing header row reads as an empty value, so data
    /// stored without these fields still works.
    /// </summary>
    internal static class GoodDocumentHelper
    {
        /// <summary>
        /// Runs the document's load; a failure is logged with the session's user and rethrown.
        /// </summary>
        internal static T Load<T>(Session session, Func<T> load) where T : GoodDocument
        {
            // Checked before the try block, because the handlers below log the session's user.
            if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

            try
            {
                return load();
            }
            catch (NotFoundException e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_LOAD_DOCUMENT, session.CurUser.UserID));
                throw;
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_LOAD_DOCUMENT, session.CurUser.UserID));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_LOAD_DOCUMENT, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// The trimmed value of the header, or "" when its row is missing or its value is null.
        /// </summary>
        internal static string GetValue(DocumentDataSet.LOCALDOCHEADERDataTable header, int docID, DocumentHeaderKey key)
        {
            DocumentDataSet.LOCALDOCHEADERRow row = header.FindByDOCIDFIELDKEY(docID, (int)key);
            if (row == null || row.IsFIELDVALUENull()) return "";
            return row.FIELDVALUE.Trim();
        }

        /// <summary>
        /// True only when the IsUseVAT header holds "1".
        /// </summary>
        internal static bool UseVAT(DocumentDataSet.LOCALDOCHEADERDataTable header, int docID)
        {
            return GetValue(header, docID, DocumentHeaderKey.IsUseVAT) == "1";
        }

        /// <summary>
        /// The warehouse of the WAREHOUSE header, or null when that header is missing or empty.
        /// </summary>
        internal static Warehouse LoadPrimaryWarehouse(DocumentDataSet.LOCALDOCHEADERDataTable header, int docID, Session session)
        {
            try
            {
                string warehouseID = GetValue(header, docID, DocumentHeaderKey.WAREHOUSE);
                if (warehouseID.Length == 0) return null;
                return Warehouse.Load(Convert.ToInt32(warehouseID), session);
            }
            catch (Exception e)
            {
                Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, session.CurUser.UserID));
                throw;
            }
        }
    }
}
