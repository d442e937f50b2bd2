/*
 * Represents a cash-out order document on top of CashOrder, with factories that load one by ID,
 * create a blank one, or derive one from a completed CashInOrder or Invoice. Every factory runs
 * inside the same try/catch: NotFoundException and PermissionException are logged at error level
 * under the access-denied event code, anything else under the general documents code, and all are
 * rethrown with their stack intact. The constructor guarantees the ByDocument header exists and
 * that the data really is a cash-out order. Change tracking is reset after construction and again
 * after derived fields are copied, so a new document starts with no pending changes.
 */
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using System;

namespace QuaneRen.MP2003.Documents.Domain
{
	public class CashOutOrder : CashOrder
	{
		/// <summary>
		/// Adds the default header field before checking the type, and calls ClearChanged last so
		/// that field and the base setup are not reported as edits.
		/// </summary>
		internal CashOutOrder(DocumentDataSet inputDataSet, QuaneRen.MP2003.Documents.Services.Session session)
			: base(inputDataSet, session)
		{
			AddDefaultRequiredFields();
			// A data set of any other type is rejected, e.g. Load given the ID of an invoice
			// throws DocumentException here.
			if (DocType != DocumentType.CashOutOrder)
			{
				throw new DocumentException(string.Format(CultureStrings.CreateCashOutOrder, DocType));
			}
			ClearChanged();
		}

		/// <summary>
		/// Reads the stored data for docID and wraps it; a type mismatch from the constructor
		/// surfaces through the general catch.
		/// </summary>
		public static CashOutOrder Load(int docID, QuaneRen.MP2003.Documents.Services.Session session)
		{
			try
			{
				var dataSet = LoadDocumentData(docID, session);
				return new CashOutOrder(dataSet, session);
			}
			catch (NotFoundException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (PermissionException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (Exception e)
			{
				Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Creates an empty cash-out order after demanding the Create permission on the
		/// CashOutOrder object, without scoping it to a firm.
		/// </summary>
		public static CashOutOrder Create(QuaneRen.MP2003.Documents.Services.Session session)
		{
			try
			{
				if (session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}
				session.DemandPermission(UserPermission.PermissionObject.CashOutOrder, UserPermission.Permission.Create);
				var dataSet = DomainDocumentHelper.CreateNewDocument(DocumentType.CashOutOrder, session);
				return new CashOutOrder(dataSet, session);
			}
			catch (NotFoundException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (PermissionException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (Exception e)
			{
				Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, ReferenceHelper.CurUserID(session)));
				throw;
			}
		}

		/// <summary>
		/// Derives a cash-out order from a cash-in order, copying its sales area, company, currency
		/// and VAT total and linking it as parent.
		/// </summary>
		public static CashOutOrder Create(QuaneRen.MP2003.Documents.Services.Session session, CashInOrder cashInOrder)
		{
			try
			{
				if (session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}
				// This permission is demanded before the null check, so Create(session, null)
				// needs SpecialGroupClient1 and then Create as well.
				session.DemandPermission(UserPermission.PermissionObject.CashOutOrder, UserPermission.Permission.SpecialGroupClient1);
				if (cashInOrder == null)
				{
					return Create(session);
				}
				// Preconditions are checked in order and the first failure throws: source
				// completed, no cash-out order already derived from it, then Firm, SArea and
				// Company not deleted.
				if (cashInOrder.DocStatus != DocumentStatus.Completed)
				{
					string message = string.Format(CultureStrings.OpenedCashInOrderCantBeDerived, cashInOrder.DocNumber);
					throw new DocumentException(message);
				}
				// Prevents a second cash-out order for the same source; the message names both
				// document numbers.
				CashOutOrder cashOutOrder = cashInOrder.FindCashOutOrder();
				if (cashOutOrder != null)
				{
					string message = string.Format(CultureStrings.CashInOrderForCashOutOrderCantBeDerived, cashInOrder.DocNumber, cashOutOrder.DocNumber);
					throw new DocumentException(message);
				}
				if (cashInOrder.Firm.IsDeleted)
				{
					string message = string.Format(CultureStrings.CreateDocFirmDeleted, DocumentHelper.GetDocName(DocumentType.CashOutOrder));
					throw new DocumentException(message);
				}
				if (cashInOrder.SArea.IsDeleted)
				{
					string message = string.Format(CultureStrings.CreateDocSAreaDeleted, DocumentHelper.GetDocName(DocumentType.CashOutOrder));
					throw new DocumentException(message);
				}
				if (cashInOrder.Company.IsDeleted)
				{
					string message = string.Format(CultureStrings.CreateDocCompanyDeleted, DocumentHelper.GetDocName(DocumentType.CashOutOrder));
					throw new DocumentException(message);
				}
				DocumentDataSet dataSet = DomainDocumentHelper.CreateNewDocument(DocumentType.CashOutOrder, session);
				var doc = new CashOutOrder(dataSet, session);
				// The number is generated for the source's firm, using the new document's own type
				// and date.
				doc.DocNumber = CreateDocumentNumber(session, cashInOrder.Firm, doc.DocType, doc.DocDate);
				doc.SArea = cashInOrder.SArea;
				doc.Company = cashInOrder.Company;
				doc.DocCurrencyName = cashInOrder.DocCurrencyName;
				doc.ParentDocument = cashInOrder;
				doc.SumTotalVAT = cashInOrder.SumTotalVAT;
				// Resets tracking so the copied values count as the document's starting state, not
				// unsaved edits.
				doc.ClearChanged();
				return doc;
			}
			catch (NotFoundException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (PermissionException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (Exception e)
			{
				Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, ReferenceHelper.CurUserID(session)));
				throw;
			}
		}

		/// <summary>
		/// Same derivation as the cash-in overload, but the invoice's Supplier becomes the new
		/// document's Company.
		/// </summary>
		public static CashOutOrder Create(QuaneRen.MP2003.Documents.Services.Session session, Invoice invoice)
		{
			try
			{
				if (session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}
				session.DemandPermission(UserPermission.PermissionObject.CashOutOrder, UserPermission.Permission.SpecialGroupClient1);
				if (invoice == null)
				{
					return Create(session);
				}
				// An invoice that is not Completed cannot be the source; its number is reported in
				// the message.
				if (invoice.DocStatus != DocumentStatus.Completed)
				{
					string message = string.Format(CultureStrings.OpenedInvoiceForCashOutOrderCantBeDerived, invoice.DocNumber);
					throw new DocumentException(message);
				}
				CashOutOrder cashOutOrder = invoice.FindCashOutOrder();
				if (cashOutOrder != null)
				{
					string message = string.Format(CultureStrings.InvoiceForCashOutOrderCantBeDerived, invoice.DocNumber, cashOutOrder.DocNumber);
					throw new DocumentException(message);
				}
				if (invoice.Firm.IsDeleted)
				{
					string message = string.Format(CultureStrings.CreateDocFirmDeleted, DocumentHelper.GetDocName(DocumentType.CashOutOrder));
					throw new DocumentException(message);
				}
				if (invoice.SArea.IsDeleted)
				{
					string message = string.Format(CultureStrings.CreateDocSAreaDeleted, DocumentHelper.GetDocName(DocumentType.CashOutOrder));
					throw new DocumentException(message);
				}
				// Checks the Supplier here because it is the field copied into Company below.
				if (invoice.Supplier.IsDeleted)
				{
					string message = string.Format(CultureStrings.CreateDocCompanyDeleted, DocumentHelper.GetDocName(DocumentType.CashOutOrder));
					throw new DocumentException(message);
				}
				DocumentDataSet dataSet = DomainDocumentHelper.CreateNewDocument(DocumentType.CashOutOrder, session);
				var doc = new CashOutOrder(dataSet, session);
				doc.DocNumber = CreateDocumentNumber(session, invoice.Firm, doc.DocType, doc.DocDate);
				doc.SArea = invoice.SArea;
				doc.Company = invoice.Supplier;
				doc.DocCurrencyName = invoice.DocCurrencyName;
				doc.ParentDocument = invoice;
				doc.SumTotalVAT = invoice.SumTotalVAT;
				doc.ClearChanged();
				return doc;
			}
			catch (NotFoundException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (PermissionException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, session.CurUser.UserID));
				throw;
			}
			catch (Exception e)
			{
				Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, ReferenceHelper.CurUserID(session)));
				throw;
			}
		}

		/// <summary>
		/// Looks up a child cash-in order of this document through the helper, passing false as its
		/// flag; the result is cast directly to CashInOrder.
		/// </summary>
		public CashInOrder FindCashInOrder()
		{
			return (CashInOrder)DomainDocumentHelper.FindChildDocument(this, DocumentType.CashInOrder, false, Session);
		}

		/// <summary>
		/// Header-backed text field; the constructor ensures the key exists, so reading it finds a
		/// value even on documents stored without it.
		/// </summary>
		public string ByDocument
		{
			get
			{
				try
				{
					return GetHeaderStringValue(DocumentHeaderKey.ByDocument);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, Session.CurUser.UserID));
					throw;
				}
			}
			set
			{
				try
				{
					// Permission is checked before modifiability, so a user lacking rights gets
					// the permission error even on a locked document.
					DemandModifyPermission();
					CheckModifiable();
					SetHeaderValue(DocumentHeaderKey.ByDocument, value);
				}
				catch (Exception e)
				{
					Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, Session.CurUser.UserID));
					throw;
				}
			}
		}

		/// <summary>
		/// Closes the document by demanding the Close permission for this document's Firm, then
		/// calling Save with true; failures are logged and rethrown.
		/// </summary>
		public void Close()
		{
			try
			{
				Session.DemandPermission(Firm, UserPermission.PermissionObject.CashOutOrder, UserPermission.Permission.Close);
				Save(true);
			}
			catch (PermissionException e)
			{
				Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, Session.CurUser.UserID));
				throw;
			}
			catch (Exception e)
			{
				Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, Session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Inserts ByDocument as DBNull only when missing, so an existing value from loaded data is
		/// never overwritten.
		/// </summary>
		private void AddDefaultRequiredFields()
		{
			DocumentHeaderKey key = DocumentHeaderKey.ByDocument;
			if (!IsHeaderFieldExists(key))
			{
				SetHeaderValue(key, DBNull.Value);
			}
		}
	}
}
