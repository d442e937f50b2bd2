/*
 * Wraps one stored document as a domain object. The constructor copies a single LOCALDOC row and
 * that document's LOCALDOCHEADER key/value rows out of the input data set. Header values are then
 * read and written by the pair of DocID and a DocumentHeaderKey. Property setters first demand
 * modify permission and check that the document is modifiable, then mark it changed. Status,
 * delete, restore and block operations go straight to the DocumentGateway and only then update the
 * local row. Static helpers look up documents and build new document numbers that are unique
 * within the year of the document date.
 */
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using QuaneRen.Globals;

namespace QuaneRen.MP2003.Documents.Domain
{
    using System;
    using System.Data;


    /// <summary>
    /// Holds the shared state that subclasses work on: the copied document row, its header table,
    /// the change flag and the loaded SArea and Firm. Subclasses supply UseVAT, Save and Delete.
    /// </summary>
    public abstract class Document : SessionContextObject
    {

        #region ========== Private Fields ====================================

		/// <summary>
		/// Created in the constructor from the session's data provider. It is used for status
		/// writes, delete marks, restores, child lookups and block handling.
		/// </summary>
		private DocumentGateway gateway;
        /// <summary>
        /// The row comes from a throwaway table and is never added to one, so it lives only as this
        /// object's copy of the document fields.
        /// </summary>
        protected DocumentDataSet.LOCALDOCRow localDoc = new DocumentDataSet.LOCALDOCDataTable().NewLOCALDOCRow();
        /// <summary>
        /// After construction this table holds only header rows whose DOCID matches this document.
        /// It can also gain rows added later through SetHeaderValue.
        /// </summary>
        protected DocumentDataSet.LOCALDOCHEADERDataTable localDocHeader = new DocumentDataSet.LOCALDOCHEADERDataTable();
        
        /// <summary>
        /// Set by SetChanged and cleared by ClearChanged, including at the end of the constructor.
        /// Nothing in this class persists it.
        /// </summary>
        private bool hasChanges = false;
        /// <summary>
        /// Null means the gateway has not been asked yet. The first read of HasChildDocuments
        /// stores the answer, and nothing in this class resets it.
        /// </summary>
        private bool? hasChildDocuments = null;
        
        // relations
        protected Firm docFirm;
        /// <summary>
        /// Loaded in the constructor. The SArea setter replaces docSArea and docFirm together, so
        /// Firm always follows the area last set.
        /// </summary>
        protected SArea docSArea;

        #endregion

        internal abstract bool UseVAT { get; }

        #region ========== Constructor =======================================

        /// <summary>
        /// The base constructor runs with the session before the null check below, so the null
        /// check only guards the rest of this constructor.
        /// </summary>
        protected Document(DocumentDataSet inputDataSet, Session session): base (session)
        {
            if (session == null)
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            // Both an empty LOCALDOC table and one with two or more rows are rejected, because the
            // object represents exactly one document.
            if (inputDataSet.LOCALDOC.Rows.Count != 1)
                throw new DocumentException(CultureStrings.DocDataSetManyData);

            gateway = new DocumentGateway(session.DataProvider);  
            
            // Values are copied by column index, which relies on the input table and the table
            // localDoc came from sharing the typed LOCALDOC schema. Writing into the separate row
            // means later edits here do not touch the input data set's row.
            for (int i = 0; i < inputDataSet.LOCALDOC.Columns.Count; i++)
                localDoc[i] = inputDataSet.LOCALDOC.Rows[0][i];
            
            // For a document with DOCID 42, this builds the filter "<DocID column>=42", so header
            // rows that belong to other documents in the same input set are skipped.
            string filter = string.Format("{0}={1}", SyncConst.LocalDocHeader.DocID, localDoc.DOCID);
            DocumentDataSet.LOCALDOCHEADERRow[] headerRows = (DocumentDataSet.LOCALDOCHEADERRow[])inputDataSet.LOCALDOCHEADER.Select(filter);
            foreach (DocumentDataSet.LOCALDOCHEADERRow row in headerRows)
            {
                // Each matching row is copied field by field into a new row of the local table
                // instead of being moved, so the input data set stays unchanged.
                DocumentDataSet.LOCALDOCHEADERRow headerRow = localDocHeader.NewLOCALDOCHEADERRow();
                for (int i = 0; i < localDocHeader.Columns.Count; i++)
                    headerRow[i] = row[i];
                // The table is keyed by DOCID and FIELDKEY, as FindByDOCIDFIELDKEY shows. Two
                // input rows with the same key would make this Add throw.
                localDocHeader.Rows.Add(headerRow); 
            }
            
            // This must run after the header rows are copied and before the FirmID check below.
            // IsHeaderValueEmpty throws when the key is missing, and this call makes sure the key
            // exists.
            AddDefaultRequiredFields();

            // The area is loaded only when SAREAID holds a value; otherwise SArea stays null until
            // the setter is used.
            if (!localDoc.IsSAREAIDNull())
                docSArea = SArea.Load(localDoc.SAREAID, session);

            // When the FirmID header was missing, it now holds null, so this test is true-empty
            // and docFirm stays null. A stored value such as "17" is converted to 17 and loaded.
            if (!IsHeaderValueEmpty(DocumentHeaderKey.FirmID))
            {
                int docFirmID = Convert.ToInt32(GetHeaderValue(DocumentHeaderKey.FirmID));
                docFirm = Firm.Load(docFirmID, session);
            }

            // AddDefaultRequiredFields may call SetHeaderValue, which marks the document changed.
            // Clearing the flag here makes a freshly loaded document report no changes.
            ClearChanged();
        }

        #endregion

        #region ========== Services ==========================================

        /// <summary>
        /// Method adds default required field, which may not exists in database.
        /// </summary>
        private void AddDefaultRequiredFields()
        {
            // Only FirmID is added. If it is missing it is stored as a null value, which later
            // reads treat as empty instead of failing.
            DocumentHeaderKey firmID = DocumentHeaderKey.FirmID;
            if (!IsHeaderFieldExists(firmID))
                SetHeaderValue(firmID, DBNull.Value);
        }

        #endregion

        #region ========== Helpers ===========================================

        /// <summary>
        /// Looks for documents with the given number, type and firm anywhere in the calendar year
        /// of docDate, not just on that day. Returns their DOCIDs, or an empty array when there are
        /// none.
        /// </summary>
        protected static int[] FindDocuments(string docNumber, int firmID, DocumentType docType, DateTime docDate, bool checkDeleted, Session session)
        {
            DocumentGateway gateway = new DocumentGateway(session.DataProvider);
            DocumentDataSet dataSet = new DocumentDataSet();

            DocumentFilter filter = new DocumentFilter();
            filter.DocNumber = docNumber;
            filter.DocumentType = new DocumentType[] { docType };
            // Any docDate in year Y gives a range from January 1 to December 31 of Y. The time
            // part of both bounds is midnight.
            DateTime fromDate = new DateTime(docDate.Year, 1, 1);
            DateTime toDate = new DateTime(docDate.Year, 12, 31);
            filter.DateFrom = fromDate;
            filter.DateTo = toDate;
            filter.FirmID = firmID;
            // When checkDeleted is true, only active documents are matched. When it is false,
            // Delflag keeps whatever default DocumentFilter has.
            if (checkDeleted)
                filter.Delflag = DocumentFilter.DelflagStatus.OnlyActive;
            DocumentDataSet.LOCALDOCDataTable table = gateway.FindDocuments(filter);

            // The array is sized to the number of result rows, so no matches gives an empty array
            // rather than null.
            int[] result = new int[table.Rows.Count];
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DocumentDataSet.LOCALDOCRow docRow = (DocumentDataSet.LOCALDOCRow)table.Rows[i];
                result[i] = docRow.DOCID;
            }
            return result;
        }

        /// <summary>
        /// Method checks for document status changing posibility.
        /// </summary>
        /// <param name="newStatus">Value to check.</param>
        protected virtual void CheckStatusChange(DocumentStatus newStatus)
        {
            // Keeping the same status is always allowed. The only rule here is that a Confirmed
            // document cannot move to any other status; overrides can add more rules.
            if (newStatus == DocStatus) return;

            // Confirmed document cannot be changed in another status.
            if ((DocStatus == DocumentStatus.Confirmed)
                && (newStatus != DocumentStatus.Confirmed))
                throw new DocumentException(String.Format(CultureStrings.DocStatusChange, DocStatus, newStatus));
        }

        /// <summary>
        /// Method defines a presence of a header with a specified key.
        /// </summary>
        /// <param name="headerKey">
        /// Value specifies a header key to define a presence of.
        /// </param>
        /// <returns>Value returns <strong>True</strong> if the header is found,
        /// <strong>False</strong> otherwise.</returns>
        protected bool IsHeaderFieldExists(DocumentHeaderKey headerKey)
        {
            // The lookup uses the composite key of this document's DocID and the integer value of
            // the enum. A header row with the right key but another DOCID would not be found.
            DocumentDataSet.LOCALDOCHEADERRow headerRow = localDocHeader.FindByDOCIDFIELDKEY(DocID, (int)headerKey);
            if (headerRow == null) return false;
            return true;
        }

        /// <summary>
        /// Unlike IsHeaderFieldExists, this throws when the key is absent, so callers check for
        /// existence first or, as the constructor does, add the key beforehand.
        /// </summary>
        protected bool IsHeaderValueEmpty(DocumentHeaderKey headerKey)
        {
            DocumentDataSet.LOCALDOCHEADERRow headerRow = localDocHeader.FindByDOCIDFIELDKEY(DocID, (int)headerKey);
            if (headerRow == null)
                throw new DocumentException(String.Format(CultureStrings.HeaderNotFound, headerKey));

            // Whitespace counts as empty: a stored value of "   " gives true, the same as a null
            // value.
            if (headerRow.IsFIELDVALUENull() || Convert.ToString(headerRow.FIELDVALUE).Trim().Length == 0) return true;
            return false;
        }

        /// <summary>
        /// Throws DocumentException for a missing key. Otherwise it returns the stored field
        /// unchanged, and the caller converts it.
        /// </summary>
        protected object GetHeaderValue(DocumentHeaderKey headerKey)
        {
            DocumentDataSet.LOCALDOCHEADERRow headerRow = localDocHeader.FindByDOCIDFIELDKEY(DocID, (int)headerKey);
            if (headerRow == null)
                throw new DocumentException(String.Format(CultureStrings.HeaderNotFound, headerKey));

            // Пока что кастить не будем - клиент сам приводит значения
            return headerRow.FIELDVALUE;
        }

        /// <summary>
        /// Returns "" for a null value and the trimmed text otherwise, so a stored " A1 " comes
        /// back as "A1".
        /// </summary>
        protected string GetHeaderStringValue(DocumentHeaderKey headerKey)
        {
            DocumentDataSet.LOCALDOCHEADERRow headerRow = localDocHeader.FindByDOCIDFIELDKEY(DocID, (int)headerKey);
            if (headerRow == null)
                throw new DocumentException(String.Format(CultureStrings.HeaderNotFound, headerKey));

            if (headerRow.IsFIELDVALUENull()) return "";
            return Convert.ToString(headerRow.FIELDVALUE).Trim();
        }

        /// <summary>
        /// The document is marked changed before the lookup, so even setting a value equal to the
        /// current one counts as a change.
        /// </summary>
        protected void SetHeaderValue(DocumentHeaderKey headerKey, object value)
        {
            SetChanged();
            DocumentDataSet.LOCALDOCHEADERRow headerRow = localDocHeader.FindByDOCIDFIELDKEY(DocID, (int)headerKey);
            bool needAdd = false;
            // A missing key gets a new row stamped with this DocID and key. This is how
            // AddDefaultRequiredFields creates FirmID.
            if (headerRow == null)
            {
                needAdd = true;
                headerRow = localDocHeader.NewLOCALDOCHEADERRow();
                headerRow.DOCID = DocID;
                headerRow.FIELDKEY = (int)headerKey;
            }

            // Both null and DBNull are stored as a null field. Every other value is stored as its
            // ToString text, so the integer 17 becomes "17".
            if (value == null || value is DBNull)
                headerRow.SetFIELDVALUENull();
            else
                headerRow.FIELDVALUE = value.ToString();

            // A new row is added only after its key and value are filled in, so it enters the
            // keyed table complete.
            if (needAdd) localDocHeader.Rows.Add(headerRow); 
        }

        /// <summary>
        /// Five header keys answer false here; every other key answers true. Subclasses can
        /// override to change which keys count.
        /// </summary>
        protected virtual bool NeedToSave(DocumentHeaderKey headerKey)
        {
            if (headerKey == DocumentHeaderKey.CreateUserId) return false;
            if (headerKey == DocumentHeaderKey.DocMergeInField) return false;
            if (headerKey == DocumentHeaderKey.IsConsignment) return false;
            if (headerKey == DocumentHeaderKey.DiscountValueInCurrency) return false;
            if (headerKey == DocumentHeaderKey.DiscountValueInPercent) return false;
            return true;
        }

        /// <summary>
        /// The default export rule simply follows NeedToSave, so overriding NeedToSave also changes
        /// export unless this method is overridden too.
        /// </summary>
        protected virtual bool NeedToExport(DocumentHeaderKey headerKey)
        {
            return NeedToSave(headerKey);
        }
        #endregion

        #region ========== Internal Services =================================

        internal void ClearChanged()
        {
            hasChanges = false;
        }

        internal DocumentGateway GetGateway()
        {
            return gateway;
        }

        /// <summary>
        /// The base class does nothing here; subclasses that keep sums override it.
        /// </summary>
        internal virtual void RecalculateSum()
        {
        }

        /// <summary>
        /// The base insert, update and remove checks only make sure the item belongs to this
        /// document; overrides can add more checks.
        /// </summary>
        internal virtual void CheckInsert(DocumentItem item)
        {
            CheckItemDocument(item);
        }

        internal virtual void CheckUpdate(DocumentItem item)
        {
            CheckItemDocument(item);
        }

        internal virtual void CheckRemove(DocumentItem item)
        {
            CheckItemDocument(item);
        }

        /// <summary>
        /// Fails for the same states IsReadonly covers: Confirmed, Raw or marked deleted.
        /// </summary>
        internal virtual void CheckModifiable()
        {
            if (IsReadonly)
                throw new DocumentException(String.Format(CultureStrings.DocIsReadonly, DocName, DocNumber));
        }

        internal void CheckItemDocument(DocumentItem item)
        {
            // The item must refer to this exact Document instance; an item whose Document is
            // another object with the same DocID is rejected.
            if (this != item.Document)
                throw new DocumentException(CultureStrings.ItemDocumentMismatch);
        }

        internal void SetChanged()
        {
            hasChanges = true;
        }
        
        /// <summary>
        /// Writes the new status straight to the store. It does not mark the document changed, so
        /// Save is not needed to persist a status.
        /// </summary>
        internal void SaveStatus(DocumentStatus docStatus)
        {
            // Setting the current status again returns before any check or database call.
            if (DocStatus == docStatus) return;

            // The transition rule is checked first, then modifiability against the old status. A
            // Raw document is read-only, so its status cannot be changed through this method.
            CheckStatusChange(docStatus);
            CheckModifiable();
			
			// The gateway is called before the local row is updated, so if the write throws,
			// DOCSTATUS keeps its old value.
			gateway.SetDocumentStatus(DocID, (int)docStatus);
            localDoc.DOCSTATUS = (int)docStatus;
        }

        internal virtual void DemandModifyPermission()
        {
            Session.DemandPermission(this, UserPermission.Permission.DocModify);
        }

        /// <summary>
        /// Deleting a Confirmed document needs the DocDelete permission; any other status needs
        /// only DocMarkDelete.
        /// </summary>
        internal virtual void DemandDeletePermission()
        {
            if (DocStatus == DocumentStatus.Confirmed)
                Session.DemandPermission(this, UserPermission.Permission.DocDelete);
            else
                Session.DemandPermission(this, UserPermission.Permission.DocMarkDelete);
        }

        internal virtual void DemandRestorePermission()
        {
            Session.DemandPermission(this, UserPermission.Permission.DocRestore);
        }

        #endregion
        
        #region ========== Public Services ====================================

        /// <summary>
        /// Saves the document.
        /// </summary>
        public abstract void Save();

        /// <summary>
        /// Deletes the document.
        /// </summary>
        public abstract void Delete();

        /// <summary>
        /// Retrieves the document, optionally with its items, based on the 
        /// DOCID argument.
        /// </summary>
        public static Document LoadDocument(int docID, bool loadItems, Session session)
        {
            // Which concrete Document subclass comes back is decided by DomainDocumentHelper.Load.
            return DomainDocumentHelper.Load(docID, loadItems, session);
        }

        #endregion

        #region ========== State Properties ==================================

        /// <summary>
        /// A document is read-only when it is Confirmed, is Raw, or has any nonzero delete flag.
        /// </summary>
        public virtual bool IsReadonly
        {
            get
            {
                if (DocStatus == DocumentStatus.Confirmed || 
                    DocStatus == DocumentStatus.Raw ||
                    MarkedDeleted)
                    return true;
                else
                    return false;
            }
        }

        public int DocID
        {
            get { return localDoc.DOCID; }
        }
        
        public DocumentType DocType
        {
            get 
            {
				// Conversion failures are logged with the current user's ID and rethrown with
				// "throw;", which keeps the original stack trace. Many members below follow the
				// same pattern.
				try 
				{
					return TypeConverter.ToDocumentType(localDoc.DOCTYPE);				
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID)); 
					throw;
				}
			}
        }

        public string DocName
        {
            get 
            {
				try 
				{
					// A failure inside DocType is logged there and then logged again by this catch
					// before it is rethrown.
					return GetDocName(DocType);				
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
					throw;
				}
			}
        }

        public string DocTypePrefix
        {
            get 
            {
				try 
				{
					return GetDocTypePrefix(DocType);				
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
					throw;
				}
			}
        }

        /// <summary>
        /// There is no session here, so the log entry is written with null log info.
        /// </summary>
        public static string GetDocName(DocumentType documentType)
        {
            try 
            {
                return DocumentHelper.GetDocName(documentType);
            }
            catch (Exception ex) 
            {
                Log.Write(ex, null);
                throw;
            }
        }

        public static string GetDocTypePrefix(DocumentType documentType)
        {
            try
            {
                return DocumentHelper.GetDocPrefix(documentType);
            }
            catch (Exception ex)
            {
                Log.Write(ex, null);
                throw;
            }
        }

        /// <summary>
        /// Runs one search through the gateway, then loads each hit separately by DOCID. With N
        /// matches this means N further loads, each also fetching items when loadItems is true.
        /// </summary>
        public static Document[] Find(DocumentFilter filter, bool loadItems, Session session)
        {
            if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

            try
            {
                DocumentGateway gateway = new DocumentGateway(session.DataProvider);
                DocumentDataSet.LOCALDOCDataTable docTable = gateway.FindDocuments(filter);
                Document[] result = new Document[docTable.Rows.Count];
                for (int i = 0; i < docTable.Rows.Count; i++)
                {
                    DocumentDataSet.LOCALDOCRow row = (DocumentDataSet.LOCALDOCRow)docTable.Rows[i];
                    result[i] = DomainDocumentHelper.Load(row.DOCID, loadItems, session);
                }
                return result;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Same flow as the filter overload, but the search is built by the gateway from type,
        /// number, the isDocFullNum flag and the delete-flag status.
        /// </summary>
        public static Document[] Find(DocumentType docType, string docNum, bool isDocFullNum, 
            bool loadItems, DocumentFilter.DelflagStatus delflagStatus, Session session)
        {
            if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

            try
            {
                DocumentGateway gateway = new DocumentGateway(session.DataProvider);
                DocumentDataSet.LOCALDOCDataTable docTable = gateway.FindDocuments(docType, docNum, isDocFullNum, delflagStatus);
                Document[] result = new Document[docTable.Rows.Count];
                for (int i = 0; i < docTable.Rows.Count; i++)
                {
                    DocumentDataSet.LOCALDOCRow row = (DocumentDataSet.LOCALDOCRow)docTable.Rows[i];
                    result[i] = DomainDocumentHelper.Load(row.DOCID, loadItems, session);
                }
                return result;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, session.CurUser.UserID));
                throw;
            }
        }

        #endregion

        #region ========== Main Properties ====================================

        /// <summary>
        /// The first read asks the gateway for child DOCIDs and caches whether any exist. Children
        /// added or removed afterwards are not seen by this object.
        /// </summary>
        public virtual bool HasChildDocuments
        {
            get
            {
                if (hasChildDocuments == null)
                {
					int[] childDocIDs = gateway.LoadDocIDByParentID(DocID);
					hasChildDocuments = childDocIDs.Length != 0;
                }
                return (bool)hasChildDocuments;
            }
        }

        public string Comment
        {
            get 
            {
                try 
				{
					// A missing Comment header gives "" instead of the exception
					// GetHeaderStringValue would throw.
					if (!IsHeaderFieldExists(DocumentHeaderKey.Comment)) return "";
					else return GetHeaderStringValue(DocumentHeaderKey.Comment);
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, null);
					throw;
				}
			}
            set 
            {
                try 
				{
					// Permission is demanded before modifiability is checked, so a user without
					// rights gets a permission failure even on a read-only document.
					DemandModifyPermission();
					CheckModifiable();
					SetChanged();
					SetHeaderValue(DocumentHeaderKey.Comment, value);
				}
				catch (PermissionException pe) 
				{
                    Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
					throw;
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
					throw;
				}
			}
        }
        
        public virtual DocumentStatus DocStatus
        {
            get 
            {
				try 
				{
					// The stored integer DOCSTATUS is mapped through TypeConverter; a value it
					// cannot map is logged and rethrown.
					return TypeConverter.ToDocumentStatus(localDoc.DOCSTATUS);				
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
					throw;
				}
			}
        }

        public bool MarkedDeleted
        {
            get
            {
                // Only 0 means not deleted; any other DELFLAG value counts as deleted.
                if (localDoc.DELFLAG == 0) return false;
                return true;
            }
        }

        public virtual string DocNumber
        {
            get 
            {
                // Surrounding spaces are trimmed on every read, and the setter trims before
                // storing, so "  A-5 " is read and stored as "A-5".
                return localDoc.DOCNUM.Trim();
            }
            set 
            {
                try
                {
                    DemandModifyPermission();
                    CheckModifiable();
                    SetChanged();
                    // A null value fails at Trim, and the general catch logs that failure before
                    // rethrowing it.
                    localDoc.DOCNUM = value.Trim();
                }
                catch (PermissionException pe)
                {
                    Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                    throw;
                }
            }
	    }

        public virtual DateTime DocDate
        {
            get 
            {
                string date = localDoc.DOCDATE; //"20040801";
                // The stored text is turned into a DateTime by DateTimeHelper.LogToDate; the
                // setter writes it back with ToLogDate.
                return DateTimeHelper.LogToDate(date);
            }
            set 
            {
                try 
				{
					DemandModifyPermission();
					CheckModifiable();
					SetChanged();
					// Only the date part is stored, so any time of day on the value is dropped.
					localDoc.DOCDATE = DateTimeHelper.ToLogDate(value.Date);
				}
				catch (PermissionException pe) 
				{
                    Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
					throw;
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
					throw;
				}
			}
        }

        public virtual SArea SArea
        {
            get
            {
                return docSArea;
            }
            set
            {
                // Permission and modifiability are checked before the argument, so a null area on
                // a read-only document fails as read-only first.
                try 
				{
					DemandModifyPermission();
					CheckModifiable();
                    if (value == null) throw new ArgumentNullException(CultureStrings.SAreaArgumentIsNull);
                    // An area flagged as the zero area is rejected, the same as null.
                    if (value.IsZeroSArea) throw new DocumentException(CultureStrings.SAreaArgumentIsZerro); 
					SetChanged();
					// SAREAID, docSArea, docFirm and the FirmID header are updated together. This
					// keeps Firm and the stored FirmID in step with the chosen area.
					localDoc.SAREAID = value.SAreaID;
                    docSArea = value;
                    docFirm = value.Firm;
                    SetHeaderValue(DocumentHeaderKey.FirmID, value.Firm.FirmID);
				}
				catch (PermissionException pe) 
				{
                    Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
					throw;
				}
				catch (Exception ex) 
				{
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
					throw;
				}

            }
        }

        /// <summary>
        /// There is no setter: the firm changes only through the SArea setter, or by being loaded
        /// in the constructor.
        /// </summary>
        public Firm Firm
        {
            get
            {
                return docFirm;
            }
        }

        public int? OwnerUserID
        {
            get
            {
                try
                {
                    // Returns null when the UserId header is missing. A present value is converted
                    // with Convert.ToInt32, so text that is not a number throws and is logged.
                    if (!IsHeaderFieldExists(DocumentHeaderKey.UserId)) return null;
                    else return Convert.ToInt32(GetHeaderValue(DocumentHeaderKey.UserId));
                }
                catch (Exception ex)
                {
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        public string OwnerUserFullName
        {
            get
            {
                try
                {
                    // A missing UserFullName header gives ""; a present value is returned without
                    // trimming.
                    if (!IsHeaderFieldExists(DocumentHeaderKey.UserFullName)) return "";
                    else return Convert.ToString(GetHeaderValue(DocumentHeaderKey.UserFullName));
                }
                catch (Exception ex)
                {
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        public bool HasChanges
        {
            get { return hasChanges; }
        }

        #endregion 

        #region ========== Block Services =======================================

        public bool TryBlock()
        {
            // The machine name comes from the session's environment settings.
            return TryBlock(Session.EnviromentSettings.MachineName);
        }

        /// <summary>
        /// The gateway decides whether the block is granted for this user and machine name, and its
        /// answer is returned as is.
        /// </summary>
        public bool TryBlock(string mashineName)
        {
            try
            {
                return gateway.TryBlock(DocID, Session.CurUser.UserID, mashineName);
            }
            catch (NotFoundException ne)
            {
                Log.Write(ne, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Releases the block through the gateway without checking who holds it; ReleaseBlock is
        /// the checked variant.
        /// </summary>
        public void ReleaseBlockForce()
        {
            try
            {
                gateway.ReleaseBlock(DocID);
            }
            catch (NotFoundException ne)
            {
                Log.Write(ne, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                throw;
            }
        }

        public void ReleaseBlock()
        {
            try
            {
				// A document missing from the store, or one that nobody blocks, is a silent no-op
				// rather than an error.
				if (!GetGateway().HasDocument(DocID)) return;

                User blockingUser = BlockingUser;
                if (blockingUser == null) return;

                // The block can be released only when the blocking user is the session's current
                // user; otherwise the exception names the blocking user.
                if (blockingUser != Session.CurUser)
                    throw new DocumentException(
                        String.Format(CultureStrings.ErrReleaseBlock, blockingUser));
                gateway.ReleaseBlock(DocID);
            }
            catch (NotFoundException ne)
            {
                Log.Write(ne, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Only the first returned user row is used. No rows, or a NotFoundException, both give
        /// null.
        /// </summary>
        public User BlockingUser
        {
            get
            {
                try
                {
                    CompanyDataSet.SAUSERDataTable table = new CompanyDataSet.SAUSERDataTable();
                    gateway.GetBlockingUser(DocID, table);
                    if (table.Rows.Count == 0) return null;
                    CompanyDataSet.SAUSERRow row = (CompanyDataSet.SAUSERRow)table.Rows[0];
                    return User.Find(row.SAUSERID, Session);
                }
                catch (NotFoundException) // Не обрабатывается
                {
                    return null;
                }
                catch (PermissionException pe)
                {
                    Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns "" when the gateway reports no block info, but null when it throws
        /// NotFoundException, so callers see two different values for "no machine".
        /// </summary>
        public string BlockingMashineName
        {
            get
            {
                try
                {
                    DocumentGateway.DocBlockInfo? blockInfo = gateway.GetBlockingInfo(DocID);
                    if (blockInfo == null) return "";
                    return blockInfo.Value.mashineName;
                }
                catch (NotFoundException) // Не обрабатывается
                {
                    return null;
                }
                catch (PermissionException pe)
                {
                    Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        #endregion 
        
        #region ========== Services ==========================================

        /// <summary>
        /// Создает новый номер документа. Если в настройках окружения установлен флаг
        /// переопределения префикса, то номер строится из префикса настроек, дополненного
        /// нулями до максимальной длины номера, иначе префиксом выступает префикс фирмы.
        /// 
        /// Новый номер проверяется на уникальность в пределах года даты документа.
        /// Сам документ при этом не создается.
        /// </summary>
        public static string CreateDocumentNumber(Session session, Firm firm, DocumentType docType, DateTime docDate)
        {
            // The session is checked before the try block because the catch handlers below read
            // session.CurUser.
            if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

            try
            {
				string id;
				// Each pass takes a fresh next ID for LOCALDOC and builds a candidate number.
				// Passes repeat until no active document of this firm and type in the date's year
				// has that number.
				do 
				{
					id = DomainDocumentHelper.GetNextID(SyncConst.LocalDoc.TableName, SyncConst.LocalDoc.DocID, session).ToString();
                
					if (session.EnviromentSettings.OverrideDocNumPrefix)
					{
						string dynamicPart = "";
						// For example, with a max length of 10, a prefix "AB" and an ID "57",
						// count is 10-2-2=6, which gives "AB00000057". When the prefix and ID
						// already reach the max length, count is zero or negative and no zeros are
						// added.
						int count = session.EnviromentSettings.DocNumMaxLength - 
							session.EnviromentSettings.DocNumPrefix.Length - id.Length;
						if (count > 0) dynamicPart = new string('0', count);
						id = session.EnviromentSettings.DocNumPrefix + dynamicPart + id;
					}
					else
					{
						// Without the override, the firm's own DocPrefix is put before the raw ID
						// with no padding.
						id = firm.DocPrefix + id;
					}
				}
				while (IsDocumentNumberExists(id, firm.FirmID, docType, docDate, true, session));
				return id;
			}
            catch (NotFoundException ne)
            {
                Log.Write(ne, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, session.CurUser.UserID));
                throw;
            }
        }

        public static bool IsDocumentNumberExists(string docNumber, int firmID, DocumentType docType,
            DateTime docDate, bool checkDeleted, Session session)
        {
            try
            {
                // True when FindDocuments returns at least one DOCID for the same number, firm,
                // type and year.
                int[] docIDs = FindDocuments(docNumber, firmID, docType, docDate, checkDeleted, session);
                if (docIDs.Length == 0) return false;
                else return true;
            }
			catch (PermissionException pe)
			{
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, session.CurUser.UserID));
				throw;
			}
			catch (Exception ex)
			{
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, session.CurUser.UserID));
				throw;
			}
        }

        /// <summary>
        /// Checks that the main required fields are filled.
        /// </summary>
        public virtual void CheckRequiredFieldsValue()
        {
            // Checks run in order — number, then area, then firm — and the first one that fails
            // throws.
            if (DocNumber.Length == 0)  
                throw new DocumentException(CultureStrings.DocNumberIsEmpty);
            if (this.SArea == null) 
                throw new DocumentException(CultureStrings.DocSAreaIsEmpty);
            if (this.Firm == null) 
                throw new DocumentException(CultureStrings.DocFirmIsEmpty);
        }

        #endregion

        #region ========== Public Services ====================================

        public virtual void MarkDeleted()
        {
            try
            {
                // Permission is demanded even when the document is already marked deleted.
                DemandDeletePermission();
                if (MarkedDeleted) return;
                
                // Проверяем, нет ли документов, привязанных к этому документу (с указанием id документа).
                if (GetGateway().LoadDocIDByParentID(DocID).Length != 0)
                {
                    string message = string.Format(CultureStrings.ErrDocMarkDeleted, DocumentHelper.GetDocName(DocType)); 
                    throw new DocumentException(message);
                }

                // The store is marked first and DELFLAG is set only after that succeeds. The
                // change flag is not touched, because the change is already persisted.
                gateway.MarkDocumentDeleted(DocID);
                localDoc.DELFLAG = 1;
            }
            catch (NotFoundException ne)
            {
                Log.Write(ne, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                throw;
            }
        }

        public virtual void Restore()
        {
            try
            {
                // Restore permission is demanded even when the document is not deleted. In that
                // case the method then returns without any database call.
                DemandRestorePermission();
                if (!MarkedDeleted) return;
                
                gateway.RestoreDocument(DocID);
                // The flag is cleared locally only after the gateway restore succeeds, which
                // brings MarkedDeleted and IsReadonly back in line with the store.
                localDoc.DELFLAG = 0;
            }
            catch (NotFoundException ne)
            {
                Log.Write(ne, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Permission, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Permission, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.General, Session.CurUser.UserID));
                throw;
            }
        }

        #endregion
    }
}
