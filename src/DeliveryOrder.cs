using System;

using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// Delivery order: a request to a supplier, or the supplier's calculated response.
    /// </summary>
    public class DeliveryOrder : GoodDocument
    {
        #region constructor

        /// <summary>
        /// Builds the document from its data set. A data set of another document type is
        /// rejected. The items are set only when the data set holds them; otherwise they are
        /// loaded on first use.
        /// </summary>
        internal DeliveryOrder(DocumentDataSet inputDataSet, bool itemsLoaded, Session session)
            : base(inputDataSet, true, session)
        {
            if (DocType != DocumentType.DelReq && DocType != DocumentType.DelReqResp)
                throw new DocumentException(String.Format(CultureStrings.CreateDeliveryOrder, DocType));

            if (itemsLoaded) SetDocumentItems(inputDataSet);

            // A document built from its data is not changed by the user.
            ClearChanged();
        }

        #endregion constructor

        #region static

        /// <summary>
        /// Loads the document by its id. No permission is demanded here.
        /// </summary>
        public static DeliveryOrder Load(int docID, bool loadItems, Session session)
        {
            return GoodDocumentHelper.Load(session,
                delegate { return new DeliveryOrder(LoadDocumentData(docID, loadItems, session), loadItems, session); });
        }

        #endregion static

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

        #endregion properties
    }
}
