using System;

using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
	/// <summary>
	/// Incoming cash order. A completed one can be paid out by one derived cash-out order.
	/// </summary>
	public class CashInOrder : CashOrder
	{
		#region constructor

		/// <summary>
		/// The type is checked after the base constructor, so a data set of any other document
		/// type is rejected here.
		/// </summary>
		internal CashInOrder(DocumentDataSet inputDataSet, Session session)
			: base(inputDataSet, session)
		{
			if (DocType != DocumentType.CashInOrder)
			{
				throw new DocumentException(String.Format(CultureStrings.CreateCashInOrder, DocType));
			}
		}

		#endregion constructor

		#region static

		/// <summary>
		/// Loads the order by its id. No permission is demanded here.
		/// </summary>
		public static CashInOrder Load(int docID, Session session)
		{
			// Checked before the try block, because the handlers below log the session's user.
			if (session == null)
			{
				throw new ArgumentNullException(CultureStrings.SessionIsNull);
			}
			try
			{
				DocumentDataSet dataSet = LoadDocumentData(docID, session);
				return new CashInOrder(dataSet, session);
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

		#endregion static

		#region methods

		/// <summary>
		/// The cash-out order derived from this order, or null when there is none.
		/// </summary>
		public CashOutOrder FindCashOutOrder()
		{
			return (CashOutOrder)DomainDocumentHelper.FindChildDocument(this, DocumentType.CashOutOrder, false, Session);
		}

		#endregion methods
	}
}
