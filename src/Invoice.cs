using System;

using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.Globals.Units;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// Supplier invoice: goods received from a supplier. A completed invoice can be paid
    /// by one derived cash-out order.
    /// </summary>
    public class Invoice : GoodDocument
    {
        #region constructor

        /// <summary>
        /// Builds the document from its data set. A data set of another document type is
        /// rejected. The items are set only when the data set holds them; otherwise they are
        /// loaded on first use.
        /// </summary>
        internal Invoice(DocumentDataSet inputDataSet, bool itemsLoaded, Session session)
            : base(inputDataSet, true, session)
        {
            if (DocType != DocumentType.Invoice)
                throw new DocumentException(String.Format(CultureStrings.CreateInvoice, DocType));

            if (itemsLoaded) SetDocumentItems(inputDataSet);

            // A document built from its data is not changed by the user.
            ClearChanged();
        }

        #endregion constructor

        #region static

        /// <summary>
        /// Loads the document by its id. No permission is demanded here.
        /// </summary>
        public static Invoice Load(int docID, bool loadItems, Session session)
        {
            return GoodDocumentHelper.Load(session,
                delegate { return new Invoice(LoadDocumentData(docID, loadItems, session), loadItems, session); });
        }

        #endregion static

        #region methods

        /// <summary>
        /// The cash-out order derived from this invoice, or null when there is none.
        /// </summary>
        public CashOutOrder FindCashOutOrder()
        {
            return (CashOutOrder)DomainDocumentHelper.FindChildDocument(this, DocumentType.CashOutOrder, false, Session);
        }

        #endregion methods

        #region properties

        /// <summary>
        /// True only when the IsUseVAT header holds "1"; a missing header means no VAT.
        /// </summary>
        internal override bool UseVAT
        {
            get { return GoodDocumentHelper.UseVAT(localDocHeader, DocID); }
        }

        /// <summary>
        /// The warehouse of the WAREHOUSE header, or null when that header is missing or empty.
        /// </summary>
        public override Warehouse PrimaryWarehouse
        {
            get { return GoodDocumentHelper.LoadPrimaryWarehouse(localDocHeader, DocID, Session); }
        }

        /// <summary>
        /// The supplier of the CompanyID header, or null when that header is missing or empty.
        /// It is loaded on each read.
        /// </summary>
        public Company Supplier
        {
            get
            {
                try
                {
                    string companyID = GoodDocumentHelper.GetValue(localDocHeader, DocID, DocumentHeaderKey.CompanyID);
                    if (companyID.Length == 0) return null;
                    return Company.Load(Convert.ToInt32(companyID), Session);
                }
                catch (Exception e)
                {
                    Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        /// <summary>
        /// The currency of the DocCurrencyName header; when that header is missing or empty, the
        /// currency of the environment settings.
        /// </summary>
        public string DocCurrencyName
        {
            get
            {
                try
                {
                    string currencyName = GoodDocumentHelper.GetValue(localDocHeader, DocID, DocumentHeaderKey.DocCurrencyName);
                    if (currencyName.Length == 0) return Session.EnviromentSettings.CurrencyName;
                    return currencyName;
                }
                catch (Exception e)
                {
                    Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        /// <summary>
        /// The total with VAT of the SumTotalVAT header (kept by RecalculateSum); 0 when that
        /// header is missing or empty.
        /// </summary>
        public Money SumTotalVAT
        {
            get
            {
                try
                {
                    string sum = GoodDocumentHelper.GetValue(localDocHeader, DocID, DocumentHeaderKey.SumTotalVAT);
                    if (sum.Length == 0) return new Money(0);
                    // Read back the way CashOrder reads it: the text SetHeaderValue wrote.
                    return new Money(Convert.ToDecimal(sum));
                }
                catch (Exception e)
                {
                    Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        #endregion properties
    }
}
