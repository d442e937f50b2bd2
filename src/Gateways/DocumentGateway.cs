using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads and writes local documents: LOCALDOC with its header and item rows, the lock
    /// columns, and the export tables DOC, DOCHEADER and DOCITEMS written when a document is
    /// closed.
    /// </summary>
    internal class DocumentGateway
    {
        /// <summary>
        /// Who holds the lock of a document, as far as the machine is concerned.
        /// </summary>
        public struct DocBlockInfo
        {
            /// <summary>Machine name stored with the lock ("" when none was given).</summary>
            public string mashineName;
        }

        private readonly DataProvider provider;

        public DocumentGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        #region Load
        /// <summary>
        /// Fills LOCALDOC and LOCALDOCHEADER (and LOCALDOCITEMS when loadItems) with the
        /// document. The tables stay empty when the document does not exist.
        /// </summary>
        public void LoadDocument(int docID, DocumentDataSet dataSet, bool loadItems)
        {
            if (dataSet == null) throw new ArgumentNullException("dataSet");

            dataSet.LOCALDOCITEMS.Clear();
            dataSet.LOCALDOCHEADER.Clear();
            provider.Fill(dataSet.LOCALDOC, "SELECT * FROM LOCALDOC WHERE DOCID = $1", docID);
            if (dataSet.LOCALDOC.Rows.Count == 0) return;

            provider.Fill(dataSet.LOCALDOCHEADER,
                "SELECT * FROM LOCALDOCHEADER WHERE DOCID = $1 ORDER BY FIELDKEY", docID);
            if (loadItems)
                LoadDocumentItems(docID, dataSet.LOCALDOCITEMS);
        }

        /// <summary>
        /// Fills the table with the document's items, ordered by DOCITEMNUM.
        /// </summary>
        public void LoadDocumentItems(int docID, DocumentDataSet.LOCALDOCITEMSDataTable table)
        {
            provider.Fill(table,
                "SELECT * FROM LOCALDOCITEMS WHERE DOCID = $1 ORDER BY DOCITEMNUM", docID);
        }

        /// <summary>
        /// Returns the given columns of the document's items, ordered by DOCITEMNUM. Only
        /// columns of LOCALDOCITEMS are accepted.
        /// </summary>
        /// <exception cref="ArgumentException">A name is not a LOCALDOCITEMS column.</exception>
        public DataTable LoadDocumentItemsFields(int docID, string[] fields)
        {
            if (fields == null) throw new ArgumentNullException("fields");
            if (fields.Length == 0) throw new ArgumentException("No item field is given.", "fields");

            DataTable itemsTable = new DocumentDataSet.LOCALDOCITEMSDataTable();
            StringBuilder columns = new StringBuilder();
            foreach (string field in fields)
            {
                DataColumn column = field == null ? null : itemsTable.Columns[field];
                if (column == null)
                    throw new ArgumentException(String.Format(
                        "'{0}' is not a column of LOCALDOCITEMS.", field), "fields");
                if (columns.Length != 0) columns.Append(", ");
                columns.Append(column.ColumnName);
            }
            return provider.Select(String.Format(
                "SELECT {0} FROM LOCALDOCITEMS WHERE DOCID = $1 ORDER BY DOCITEMNUM", columns), docID);
        }

        /// <summary>
        /// Number of the document's items that hold the unknown pack.
        /// </summary>
        public int GetNumUnknownDocItems(int docID)
        {
            return Convert.ToInt32(provider.Scalar(
                "SELECT COUNT(*) FROM LOCALDOCITEMS WHERE DOCID = $1 AND PACKID = $2",
                docID, DocumentHelper.UnknownID));
        }

        /// <summary>
        /// True when the document row exists (marked deleted or not).
        /// </summary>
        public bool HasDocument(int docID)
        {
            return provider.Scalar("SELECT 1 FROM LOCALDOC WHERE DOCID = $1", docID) != null;
        }

        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public DocumentType GetDocumentType(int docID)
        {
            object docType = provider.Scalar("SELECT DOCTYPE FROM LOCALDOC WHERE DOCID = $1", docID);
            if (docType == null) throw DocNotFound(docID);
            return TypeConverter.ToDocumentType(Convert.ToInt32(docType));
        }

        /// <summary>
        /// IDs of the documents not marked deleted whose parent is the given document.
        /// </summary>
        public int[] LoadDocIDByParentID(int parentDocID)
        {
            return provider.SelectIDs(
                "SELECT DOCID FROM LOCALDOC WHERE PARENTDOCID = $1 AND DELFLAG = 0 ORDER BY DOCID",
                parentDocID);
        }

        /// <summary>
        /// IDs of the documents of the given type, not marked deleted, whose parent is the given
        /// document.
        /// </summary>
        public int[] LoadDocIDByParentID(int parentDocID, DocumentType docType)
        {
            return provider.SelectIDs(
                "SELECT DOCID FROM LOCALDOC WHERE PARENTDOCID = $1 AND DOCTYPE = $2 AND DELFLAG = 0 ORDER BY DOCID",
                parentDocID, (int)docType);
        }
        #endregion

        #region Find
        /// <summary>
        /// Documents matching every condition the filter sets, ordered by DOCID.
        /// </summary>
        public DocumentDataSet.LOCALDOCDataTable FindDocuments(DocumentFilter filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");

            List<string> conditions = new List<string>();
            List<object> args = new List<object>();

            if (filter.DocNumber != null)
                conditions.Add("DOCNUM = " + AddArg(args, filter.DocNumber.Trim()));
            if (filter.DocumentType != null)
            {
                int[] types = new int[filter.DocumentType.Length];
                for (int i = 0; i < types.Length; i++)
                    types[i] = (int)filter.DocumentType[i];
                conditions.Add("DOCTYPE = ANY(" + AddArg(args, types) + ")");
            }
            if (filter.DateFrom != null)
                conditions.Add("DOCDATE >= " + AddArg(args, DateTimeHelper.ToLogDate(filter.DateFrom.Value)));
            if (filter.DateTo != null)
                conditions.Add("DOCDATE <= " + AddArg(args, DateTimeHelper.ToLogDate(filter.DateTo.Value)));
            if (filter.FirmID != null)
            {
                string key = AddArg(args, (int)DocumentHeaderKey.FirmID);
                string value = AddArg(args, filter.FirmID.Value.ToString(CultureInfo.InvariantCulture));
                conditions.Add(String.Format(
                    "EXISTS (SELECT 1 FROM LOCALDOCHEADER H WHERE H.DOCID = LOCALDOC.DOCID AND H.FIELDKEY = {0} AND H.FIELDVALUE = {1})",
                    key, value));
            }
            string delflag = DelflagCondition(filter.Delflag);
            if (delflag != null) conditions.Add(delflag);

            return FindDocuments(conditions, args);
        }

        /// <summary>
        /// Documents of a type by number: the whole number when isDocFullNum, else every number
        /// that contains docNum. Ordered by DOCID.
        /// </summary>
        public DocumentDataSet.LOCALDOCDataTable FindDocuments(DocumentType docType, string docNum,
            bool isDocFullNum, DocumentFilter.DelflagStatus delflag)
        {
            List<string> conditions = new List<string>();
            List<object> args = new List<object>();

            conditions.Add("DOCTYPE = " + AddArg(args, (int)docType));
            string number = AddArg(args, (docNum ?? "").Trim());
            conditions.Add(isDocFullNum ? "DOCNUM = " + number : "strpos(DOCNUM, " + number + ") > 0");
            string delflagCondition = DelflagCondition(delflag);
            if (delflagCondition != null) conditions.Add(delflagCondition);

            return FindDocuments(conditions, args);
        }

        private DocumentDataSet.LOCALDOCDataTable FindDocuments(List<string> conditions, List<object> args)
        {
            string sql = "SELECT * FROM LOCALDOC";
            if (conditions.Count != 0)
                sql += " WHERE " + String.Join(" AND ", conditions);
            sql += " ORDER BY DOCID";

            DocumentDataSet.LOCALDOCDataTable table = new DocumentDataSet.LOCALDOCDataTable();
            provider.Fill(table, sql, args.ToArray());
            return table;
        }

        private static string DelflagCondition(DocumentFilter.DelflagStatus? delflag)
        {
            if (delflag == DocumentFilter.DelflagStatus.OnlyActive) return "DELFLAG = 0";
            if (delflag == DocumentFilter.DelflagStatus.OnlyDeleted) return "DELFLAG <> 0";
            return null;
        }

        /// <summary>
        /// Appends the value to args and returns its placeholder ($n).
        /// </summary>
        private static string AddArg(List<object> args, object value)
        {
            args.Add(value);
            return "$" + args.Count.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region Save and delete
        /// <summary>
        /// Writes the data set in one transaction (the open one, or its own): upserts the
        /// LOCALDOC rows and their header rows; when saveItems, replaces the documents' items
        /// with the LOCALDOCITEMS rows; when close, replaces their export rows with the DOC,
        /// DOCHEADER and DOCITEMS rows. The lock columns of an existing document are never
        /// overwritten; a new document row is inserted with the BLOCKSAUSERID it holds.
        /// </summary>
        public void SaveDocument(DocumentDataSet dataSet, bool saveItems, bool close)
        {
            if (dataSet == null) throw new ArgumentNullException("dataSet");

            List<int> docIDs = new List<int>();
            foreach (DocumentDataSet.LOCALDOCRow row in dataSet.LOCALDOC.Rows)
                if (row.RowState != DataRowState.Deleted && !docIDs.Contains(row.DOCID))
                    docIDs.Add(row.DOCID);

            bool ownTransaction = !provider.InTransaction;
            if (ownTransaction) provider.BeginTransaction();
            try
            {
                InsertRows(provider, "LOCALDOC", dataSet.LOCALDOC, new string[] { "DOCID" }, "BLOCKSAUSERID");
                InsertRows(provider, "LOCALDOCHEADER", dataSet.LOCALDOCHEADER, new string[] { "DOCID", "FIELDKEY" });

                if (saveItems)
                {
                    foreach (int docID in docIDs)
                        provider.Execute("DELETE FROM LOCALDOCITEMS WHERE DOCID = $1", docID);
                    InsertRows(provider, "LOCALDOCITEMS", dataSet.LOCALDOCITEMS, null);
                }

                if (close)
                {
                    foreach (DocumentDataSet.DOCRow row in dataSet.DOC.Rows)
                        if (row.RowState != DataRowState.Deleted && !docIDs.Contains(row.DOCID))
                            docIDs.Add(row.DOCID);
                    foreach (int docID in docIDs)
                    {
                        provider.Execute("DELETE FROM DOCITEMS WHERE DOCID = $1", docID);
                        provider.Execute("DELETE FROM DOCHEADER WHERE DOCID = $1", docID);
                        provider.Execute("DELETE FROM DOC WHERE DOCID = $1", docID);
                    }
                    InsertRows(provider, "DOC", dataSet.DOC, null);
                    InsertRows(provider, "DOCHEADER", dataSet.DOCHEADER, null);
                    InsertRows(provider, "DOCITEMS", dataSet.DOCITEMS, null);
                }

                if (ownTransaction) provider.Commit();
            }
            catch
            {
                if (ownTransaction) provider.Rollback();
                throw;
            }
        }

        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public void SetDocumentStatus(int docID, int docStatus)
        {
            UpdateDocument(docID, "UPDATE LOCALDOC SET DOCSTATUS = $2 WHERE DOCID = $1", docStatus);
        }

        /// <summary>Sets DELFLAG to 1.</summary>
        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public void MarkDocumentDeleted(int docID)
        {
            UpdateDocument(docID, "UPDATE LOCALDOC SET DELFLAG = 1 WHERE DOCID = $1");
        }

        /// <summary>Sets DELFLAG back to 0.</summary>
        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public void RestoreDocument(int docID)
        {
            UpdateDocument(docID, "UPDATE LOCALDOC SET DELFLAG = 0 WHERE DOCID = $1");
        }

        /// <summary>
        /// Deletes the document row; its header, item and task rows go with it (ON DELETE
        /// CASCADE). Export rows already written stay.
        /// </summary>
        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public void DeleteDocument(int docID)
        {
            UpdateDocument(docID, "DELETE FROM LOCALDOC WHERE DOCID = $1");
        }
        #endregion

        #region Lock
        /// <summary>
        /// Takes the lock for the user in one statement, only when nobody holds it.
        /// </summary>
        /// <returns>True when the lock was taken; false when someone (this user too) holds it.</returns>
        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public bool TryBlock(int docID, int userID, string machineName)
        {
            int changed = provider.Execute(
                "UPDATE LOCALDOC SET BLOCKSAUSERID = $2, BLOCKMACHINENAME = $3 WHERE DOCID = $1 AND BLOCKSAUSERID IS NULL",
                docID, userID, machineName);
            if (changed != 0) return true;
            if (!HasDocument(docID)) throw DocNotFound(docID);
            return false;
        }

        /// <summary>
        /// Clears the lock, whoever holds it.
        /// </summary>
        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public void ReleaseBlock(int docID)
        {
            UpdateDocument(docID,
                "UPDATE LOCALDOC SET BLOCKSAUSERID = NULL, BLOCKMACHINENAME = NULL WHERE DOCID = $1");
        }

        /// <summary>
        /// Fills the table with the SAUSER row of the lock holder; it stays empty when the
        /// document is not locked, does not exist, or the holder is not a SAUSER row.
        /// </summary>
        public void GetBlockingUser(int docID, CompanyDataSet.SAUSERDataTable table)
        {
            provider.Fill(table,
                "SELECT U.* FROM LOCALDOC D JOIN SAUSER U ON U.SAUSERID = D.BLOCKSAUSERID WHERE D.DOCID = $1",
                docID);
        }

        /// <summary>
        /// The lock's machine name, or null when the document is not locked.
        /// </summary>
        /// <exception cref="NotFoundException">The document does not exist.</exception>
        public DocBlockInfo? GetBlockingInfo(int docID)
        {
            DataTable table = provider.Select(
                "SELECT BLOCKSAUSERID, BLOCKMACHINENAME FROM LOCALDOC WHERE DOCID = $1", docID);
            if (table.Rows.Count == 0) throw DocNotFound(docID);

            DataRow row = table.Rows[0];
            if (row.IsNull("BLOCKSAUSERID")) return null;

            DocBlockInfo info = new DocBlockInfo();
            info.mashineName = row.IsNull("BLOCKMACHINENAME") ? "" : (string)row["BLOCKMACHINENAME"];
            return info;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Inserts every row of the typed table into the database table of the same columns.
        /// With conflictKeys, a row whose keys exist updates that row instead: every column but
        /// the keys and keepColumns. Column names come from the typed table only.
        /// </summary>
        internal static void InsertRows(DataProvider provider, string tableName, DataTable table,
            string[] conflictKeys, params string[] keepColumns)
        {
            if (table.Rows.Count == 0) return;

            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            StringBuilder updates = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                string name = table.Columns[i].ColumnName;
                if (i != 0)
                {
                    names.Append(", ");
                    values.Append(", ");
                }
                names.Append(name);
                values.Append("$").Append((i + 1).ToString(CultureInfo.InvariantCulture));

                if (conflictKeys != null && !Contains(conflictKeys, name) && !Contains(keepColumns, name))
                {
                    if (updates.Length != 0) updates.Append(", ");
                    updates.Append(name).Append(" = EXCLUDED.").Append(name);
                }
            }

            string sql = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, names, values);
            if (conflictKeys != null)
                sql += String.Format(" ON CONFLICT ({0}) {1}", String.Join(", ", conflictKeys),
                    updates.Length == 0 ? "DO NOTHING" : "DO UPDATE SET " + updates);

            foreach (DataRow row in table.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                provider.Execute(sql, row.ItemArray);
            }
        }

        private static bool Contains(string[] names, string name)
        {
            if (names == null) return false;
            foreach (string item in names)
                if (String.Equals(item, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// Runs a statement on the document row ($1 = docID, then args); no row changed means
        /// the document does not exist.
        /// </summary>
        private void UpdateDocument(int docID, string sql, params object[] args)
        {
            object[] allArgs = new object[args.Length + 1];
            allArgs[0] = docID;
            args.CopyTo(allArgs, 1);
            if (provider.Execute(sql, allArgs) == 0) throw DocNotFound(docID);
        }

        private static NotFoundException DocNotFound(int docID)
        {
            return new NotFoundException(String.Format(CultureStrings.DocNotFound, docID));
        }
        #endregion
    }
}
