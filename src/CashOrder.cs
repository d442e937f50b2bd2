/*
 * A cash-order document model that keeps its fields as keyed header values in the document data
 * set inherited from Document. The constructor adds any missing header keys with defaults, loads
 * Company and TaxGrp objects from their stored IDs, and clears the change state. Most setters
 * demand modify permission and check that the document is modifiable before writing a header
 * value, and they log and rethrow failures. Save copies the local document and header rows into a
 * fresh data set, adds export rows when closing, writes them in a transaction, checks that the
 * number is unique, and then updates the in-memory status.
 */
using System;
using System.Data;

using QuaneRen.Globals;

using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Globals.UserPermission;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Domain.ReferedItem;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.Globals.Units;

namespace QuaneRen.MP2003.Documents.Domain
{
	/// <summary>
	/// Касова нарядка
	/// </summary>
	public class CashOrder : Document
	{
		/// <summary>
		/// Cached company object, kept in step with the CompanyID header by the Company setter; it
		/// stays null when that header is empty, which CheckRequiredFieldsValue rejects.
		/// </summary>
		private Company company;
        private TaxGrp taxGrp;
        /// <summary>
        /// Parent document cached by the ParentDocument getter after its first load.
        /// </summary>
        private Document parentDoc;

		protected CashOrder(DocumentDataSet inputDataSet, Session session) : base(inputDataSet, session)
		{
			// Runs before any header read, so a new document gets every listed key, with DBNull or
			// a default value, before the empty checks below.
			AddDefaultRequiredFields();

			if (!IsHeaderValueEmpty(DocumentHeaderKey.CompanyID))
			{
				company = Company.Load(Convert.ToInt32(GetHeaderValue(DocumentHeaderKey.CompanyID)), session);
			}

			if (!IsHeaderValueEmpty(DocumentHeaderKey.TaxGrpID))
			{
				taxGrp = TaxGrp.Load(Convert.ToInt32(GetHeaderValue(DocumentHeaderKey.TaxGrpID)), session);
			}

			// Clears the change state so the defaults written above are not treated as pending
			// edits.
			ClearChanged();
		}

		public string ParentDocNumber
		{
			get
			{
				try
				{
					return GetHeaderStringValue(DocumentHeaderKey.ParentDocNumber);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}

        public string DocCurrencyName
        {
            get
            {
                 return GetHeaderStringValue(DocumentHeaderKey.DocCurrencyName);
            }
            // Unlike the other setters, this one skips the permission and modifiability checks.
            protected set
            {
                SetHeaderValue(DocumentHeaderKey.DocCurrencyName, value);
            }
        }

		public PaymentModeType PaymentModeType
		{
			get
			{
				try
				{
					// The header holds the mode as text; it is parsed to int and cast, and the
					// cast accepts any integer, including one that is not a defined member. New
					// documents start at 0.
					return (PaymentModeType)Convert.ToInt32(GetHeaderStringValue(DocumentHeaderKey.PaymentModeType));
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
			set
			{
				try
				{
					// Permission is checked before modifiability; failures from either are logged
					// as write errors and rethrown.
					DemandModifyPermission();
					CheckModifiable();
					SetHeaderValue(DocumentHeaderKey.PaymentModeType, (int)value);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		public string CashOrderNum
		{
			get
			{
				try
				{
					return GetHeaderStringValue(DocumentHeaderKey.CashOrderNum);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
			set
			{
				try
				{
					DemandModifyPermission();
					CheckModifiable();
					SetHeaderValue(DocumentHeaderKey.CashOrderNum, value);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}
 
		public string TransactionPerson
		{
			get
			{
				try
				{
					return GetHeaderStringValue(DocumentHeaderKey.TransactionPerson);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
			set
			{
				try
				{
					DemandModifyPermission();
					CheckModifiable();
					SetHeaderValue(DocumentHeaderKey.TransactionPerson, value);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		public string Attachment
		{
			get
			{
				try
				{
					return GetHeaderStringValue(DocumentHeaderKey.Attachment);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
			set
			{
				try
				{
					DemandModifyPermission();
					CheckModifiable();
					SetHeaderValue(DocumentHeaderKey.Attachment, value);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		public string LoroAccount
		{
			get
			{
				try
				{
					return GetHeaderStringValue(DocumentHeaderKey.LoroAccount);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
			set
			{
				try
				{
					DemandModifyPermission();
					CheckModifiable();
					SetHeaderValue(DocumentHeaderKey.LoroAccount, value);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		public virtual Company Company
		{
			get 
			{ 
				// Returns the cached object, not a fresh load of the CompanyID header.
				return company;
			}
			set
			{
				try
				{
					DemandModifyPermission();
					CheckModifiable();
					if (value != null)
					{
						// A non-null company must pass CheckCompany before its ID is written; if
						// the check throws, neither the header nor the cached field changes. A
						// null value stores DBNull, which saving then rejects.
						DomainDocumentHelper.CheckCompany(value);
						SetHeaderValue(DocumentHeaderKey.CompanyID, value.CompanyID);
					}
					else
					{
						SetHeaderValue(DocumentHeaderKey.CompanyID, DBNull.Value);
					}
					// The field is updated only after the header write succeeds, so the two stay
					// in step.
					company = value;
				}
				catch (PermissionException e)
				{
					// Permission denials are logged at Information level; all other failures are
					// logged as write errors.
					Log.Write(e, Log.MessageType.Information, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelPermissionDenied, Session.CurUser.UserID));
					throw;
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		public virtual TaxGrp TaxGrp
		{
			get 
			{ 
				return taxGrp;
			}
			set
			{
				try
				{
					DemandModifyPermission();
					CheckModifiable();
					if (value != null)
					{
						// Unlike Company, the tax group is stored without any validation call.
						SetHeaderValue(DocumentHeaderKey.TaxGrpID, value.TaxGrpID);
					}
					else
					{
						SetHeaderValue(DocumentHeaderKey.TaxGrpID, DBNull.Value);
					}
					taxGrp = value;
				}
				catch (PermissionException e)
				{
					Log.Write(e, Log.MessageType.Information, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelPermissionDenied, Session.CurUser.UserID));
					throw;
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		public Money SumTotalVAT
		{
			get
			{
				try
				{
					// New documents are seeded with 0 for this key, so a fresh order reads as zero
					// money until it is set.
					return new Money(Convert.ToDecimal(GetHeaderValue(DocumentHeaderKey.SumTotalVAT)));
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
					throw;
				}
			}
			set
			{
				// Stores the amount's string form and performs no permission or modifiability
				// check.
				SetHeaderValue(DocumentHeaderKey.SumTotalVAT, value.DecimalAmount.ToString());
			}
		}

		public override void Save()
		{
			try
			{
				// Saving requires Edit permission and then saves without closing the document.
				Session.DemandPermission(this, Permission.Edit);
				Save(false);
			}
			catch (PermissionException e)
			{
				Log.Write(e, Log.MessageType.Information, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelPermissionDenied, Session.CurUser.UserID));
				throw;
			}
			catch (Exception e)
			{
				Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager_DocumentModelWriteError, Session.CurUser.UserID));
				throw;
			}
		}

		public override void Delete()
		{
			throw new Exception("The method or operation is not implemented.");
		}

        public Document ParentDocument
		{
			get
			{
                try
                {
                    // After the first successful load the cached parent is returned. An empty
                    // ParentDocID returns null without caching, so later calls read the header
                    // again.
                    if (parentDoc != null) return parentDoc;

                    if (IsHeaderValueEmpty(DocumentHeaderKey.ParentDocID))
                        return null;

                    int parentDocID = Convert.ToInt32(GetHeaderValue(DocumentHeaderKey.ParentDocID));

                    parentDoc = DomainDocumentHelper.Load(parentDocID, false, Session);
                    return parentDoc;
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    throw;
                }
			}
            protected set
            {
                // The parent can be set only once, and only to a non-null document. Reading
                // ParentDocument here may load a parent from a stored ParentDocID, so a document
                // that already has one also throws.
                if (value == null) throw new DocumentException(CultureStrings.ParentDocIsNull);

                if (ParentDocument != null) throw new DocumentException(CultureStrings.ParentDocSetInvalidCall);

                parentDoc = value;
                // The parent ID goes into both the local document row and the header. Number and
                // type are copied so they can be read without loading the parent.
                localDoc.PARENTDOCID = parentDoc.DocID;
                SetHeaderValue(DocumentHeaderKey.ParentDocID, parentDoc.DocID);
                SetHeaderValue(DocumentHeaderKey.ParentDocNumber, parentDoc.DocNumber);
                SetHeaderValue(DocumentHeaderKey.ParentDocType, (int)parentDoc.DocType);
            }
		}
		
		public override void CheckRequiredFieldsValue()
		{
			// Checks run in order: base fields, tax group, company, sum, order number; the first
			// failure throws.
			base.CheckRequiredFieldsValue();

			if (this.taxGrp == null)
				throw new DocumentException(CultureStrings.TaxGrpIsEmpty);

			if (this.company == null)
				throw new DocumentException(CultureStrings.CompanyIsNull);

            // Because the sum is seeded with 0, a new order fails here until SumTotalVAT is set.
            if (SumTotalVAT.Amount == 0)
                throw new DocumentException(CultureStrings.DocSumIsZero);

			// A number made only of whitespace counts as empty.
			if (this.CashOrderNum.Trim().Length == 0)
				throw new DocumentException(CultureStrings.CashOrderNumIsEmpty);
		}

		internal override bool UseVAT
		{
			// Cash orders report that VAT is not used.
			get { return false; }
		}
 
		protected override bool NeedToSave(DocumentHeaderKey headerKey)
		{
			// Every header key is saved, so Save copies all header rows.
			return true;
		}

		protected static DocumentDataSet LoadDocumentData(int docID, Session session)
		{
			try
			{
				// Loads the document rows by ID into a new data set. A missing session, or a
				// result with no LOCALDOC row, throws. All exceptions are logged and rethrown.
				if (session == null)
					throw new ArgumentNullException(CultureStrings.SessionIsNull);

				DocumentDataSet loadedDataSet = new DocumentDataSet();
				DocumentGateway gateway = new DocumentGateway(session.DataProvider);

				gateway.LoadDocument(docID, loadedDataSet, false);

				if (loadedDataSet.LOCALDOC.Rows.Count == 0) // если документ не найден
				{
					throw new NotFoundException(String.Format(CultureStrings.DocNotFound, docID));
				}

				return loadedDataSet;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw;
			}
		}
		
		protected virtual void Save(bool close)
		{
			// iBlocked records that this call took the lock, so the finally block releases only a
			// lock it acquired. needCommit records that this call opened the transaction, so only
			// then does it commit or roll back.
			bool iBlocked = false;
			bool needCommit = false;
			try
			{
				// Closing an already closed document is refused. A read-only document is refused
				// only when it has changes; an unchanged read-only one continues.
				if (close && this.DocStatus == DocumentStatus.Closed)
				{
					throw new DocumentException(String.Format(CultureStrings.DocIsClosed, this.DocName, this.DocNumber));
				}

				if (this.IsReadonly && this.HasChanges)
				{
					throw new DocumentException(String.Format(CultureStrings.DocIsReadonly, this.DocName, this.DocNumber));
				}

				CheckRequiredFieldsValue();

				// для старого документа - проверяем - свободен ли документ
				// для нового - блокировка осуществляется при вставке записи в LOC_DOC (трригер) 
				if (GetGateway().HasDocument(this.DocID))
				{
					// For a stored document: a lock held by another user fails the save. A lock
					// held by the current user is reused without releasing it afterwards. An
					// unlocked document is locked here.
					User blockingUser = this.BlockingUser;
					if (blockingUser != null && blockingUser != Session.CurUser)
					{
						throw new DocumentException(CultureStrings.DocWasBlocked);
					}

					if (blockingUser == null) // документ не заблокирован кем-то а сейчас - заблокируем сами
					{
						if (!this.TryBlock())
						{
							throw new DocumentException(CultureStrings.DocWasBlocked);
						}
						iBlocked = true;
					}
				}			 

				// Changes are written from a separate data set, so status changes go to the copies
				// first and reach localDoc only after the save succeeds.
				DocumentDataSet copy = new DocumentDataSet();

				DocumentDataSet.LOCALDOCRow locDocCopy = (DocumentDataSet.LOCALDOCRow)copy.LOCALDOC.NewRow();
				// Copies the row column by column by position, so both tables must share the same
				// column layout.
				for (int i=0; i<copy.LOCALDOC.Columns.Count; i++)
				{
					locDocCopy[i] = this.localDoc[i];
				}
				// A Removed document saved without closing goes back to New; closing always writes
				// Closed.
				if (this.DocStatus == DocumentStatus.Removed && !close)
				{
					locDocCopy[SyncConst.LocalDoc.DocStatus] = (int)DocumentStatus.New;
				}
				else if (close)
				{
					locDocCopy[SyncConst.LocalDoc.DocStatus] = (int)DocumentStatus.Closed;
				}
				copy.LOCALDOC.Rows.Add(locDocCopy);

				// Each header row passes through NeedToSave, which returns true here, so all rows
				// are copied.
				foreach (DataRow modifiedRow in this.localDocHeader.Rows)
				{
					DocumentDataSet.LOCALDOCHEADERRow headerCopy = (DocumentDataSet.LOCALDOCHEADERRow)copy.LOCALDOCHEADER.NewRow();
					DocumentHeaderKey headerKey = (DocumentHeaderKey)Convert.ToInt32(modifiedRow[SyncConst.LocalDocHeader.FieldKey]);
					if (NeedToSave(headerKey))
					{
						for (int i = 0; i < this.localDocHeader.Columns.Count; i++)
						{
							headerCopy[i] = modifiedRow[i];
						}
						copy.LOCALDOCHEADER.Rows.Add(headerCopy);
					}
				}

				// Closing adds DOCHEADER rows for exportable keys and one DOC row. HEADERQTY
				// counts those exported rows: for example, 14 header rows of which 11 pass
				// NeedToExport gives 11. ITEMSQTY is 0 because a cash order has no items.
				if (close)
				{
					// подготовим данные для объединенной таблицы
					int systemID = Session.EnviromentSettings.SystemID;

					foreach (DocumentDataSet.LOCALDOCHEADERRow headerRow in this.localDocHeader.Rows)
					{
						DocumentDataSet.DOCHEADERRow docHeaderCopy = (DocumentDataSet.DOCHEADERRow)copy.DOCHEADER.NewRow();
						DocumentHeaderKey headerKey = (DocumentHeaderKey)Convert.ToInt32(headerRow[SyncConst.LocalDocHeader.FieldKey]);
						if (NeedToExport(headerKey))
						{
							docHeaderCopy.SAREAID = this.SArea.SAreaID;
							docHeaderCopy.SYSTEMID = systemID;
							docHeaderCopy.DOCID = this.DocID;
							docHeaderCopy.FIELDKEY = Convert.ToInt32(headerRow[SyncConst.LocalDocHeader.FieldKey]);
							docHeaderCopy.FIELDVALUE = headerRow[SyncConst.LocalDocHeader.FieldValue].ToString();
							docHeaderCopy.DELFLAG = 0;
							docHeaderCopy.UPDATENUM = 0;
							copy.DOCHEADER.Rows.Add(docHeaderCopy);
						}					
					}

					DocumentDataSet.DOCRow docCopy = (DocumentDataSet.DOCRow)copy.DOC.NewRow();
					docCopy.SAREAID = this.SArea.SAreaID;
					docCopy.SYSTEMID = systemID;
					docCopy.DOCID = this.DocID;
					docCopy.DOCDATE = DateTimeHelper.ToLogDate(this.DocDate);
					docCopy.DOCTYPE = (int)this.DocType;
					docCopy.DOCNUM = this.DocNumber;
					docCopy.HEADERQTY = copy.DOCHEADER.Rows.Count;
					docCopy.ITEMSQTY = 0;
					docCopy.DELFLAG = 0;
					docCopy.UPDATENUM = 0;
					copy.DOC.Rows.Add(docCopy);
				}

				// Joins a transaction the caller already opened. Otherwise it opens one here and
				// owns the commit.
				if (!Session.InTransaction)
				{
					Session.BeginTransaction();
					needCommit = true;
				}
				GetGateway().SaveDocument(copy, false, close);

				// проверка на уникальность - БЕЗ ограничений по типам док-в 
				int[] foundDocs = FindDocuments(this.DocNumber, this.Firm.FirmID, this.DocType, this.DocDate, false, Session);
				// The lookup runs after the write but inside the transaction. Any other document
				// ID with the same number, firm, type and date throws, and the catch rolls back
				// the write when this call owns the transaction.
				foreach (int foundDocID in foundDocs)
				{
					if (foundDocID != this.DocID)
					{
						throw new DocumentException(String.Format(CultureStrings.DocNumberAlreadyExists, this.DocNumber));
					}
				}

				if (needCommit)
				{
					Session.Commit();
				}
				
				// The in-memory status is updated only after the write and uniqueness check
				// succeed, matching what was written to the copy.
				if (this.DocStatus == DocumentStatus.Removed && !close)
				{
					this.localDoc.DOCSTATUS = (int)DocumentStatus.New;
				}
				if (close)
				{
					this.localDoc.DOCSTATUS = (int)DocumentStatus.Closed;
				}

				// Clears the change state after a successful save.
				this.ClearChanged();
			}
			catch (Exception e)
			{
				Log.Write(e, this);
				// Rolls back only a transaction this call began; a caller's transaction is left
				// for the caller.
				if (needCommit)
					Session.Rollback();
				throw;
			}
			finally
			{
				// Runs on both success and failure, so a lock taken by this call never outlives
				// it.
				if (iBlocked)
					this.ReleaseBlock();
			}
		}

        private void AddDefaultRequiredFields()
        {
            // Adds each listed key only when it is absent, so existing stored values are kept.
            // SumTotalVAT and PaymentModeType default to 0, the currency name comes from the
            // session environment settings, and every other key starts as DBNull.
            DocumentHeaderKey headerKey;

            headerKey = DocumentHeaderKey.CompanyID;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.VisitID;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.SumTotalVAT;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, 0);

            headerKey = DocumentHeaderKey.DocCurrencyName;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, Session.EnviromentSettings.CurrencyName);

            headerKey = DocumentHeaderKey.PaymentModeType;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, 0);

            headerKey = DocumentHeaderKey.CashOrderNum;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.TransactionPerson;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.Attachment;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.TaxGrpID;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.LoroAccount;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.ParentDocID;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.ParentDocNumber;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);

            headerKey = DocumentHeaderKey.ParentDocType;
            if (!IsHeaderFieldExists(headerKey))
                SetHeaderValue(headerKey, DBNull.Value);
        }
	}
}
