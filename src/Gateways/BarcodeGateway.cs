using System;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads the extra barcodes of packs (EXBARC).
    /// </summary>
    internal class BarcodeGateway
    {
        private readonly DataProvider provider;

        public BarcodeGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        /// <summary>
        /// Fills the table with the pack's alive extra barcodes, ordered by BARCODE.
        /// </summary>
        public void LoadByPackID(int packID, ArticleDataSet.EXBARCDataTable table)
        {
            provider.Fill(table, "SELECT * FROM EXBARC WHERE PACKID = $1 AND DELFLAG = 0 ORDER BY BARCODE", packID);
        }
    }
}
