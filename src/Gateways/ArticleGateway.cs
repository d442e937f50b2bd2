using System;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads articles (ART), their packs (PACK) and pack prices (PACKPRC). "Alive" means
    /// DELFLAG = 0.
    /// </summary>
    internal class ArticleGateway
    {
        private readonly DataProvider provider;

        public ArticleGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        #region Packs
        /// <summary>
        /// Fills the table with the pack when it is alive.
        /// </summary>
        public void LoadPackByID(int packID, ArticleDataSet.PACKDataTable table)
        {
            provider.Fill(table, "SELECT * FROM PACK WHERE PACKID = $1 AND DELFLAG = 0", packID);
        }

        /// <summary>
        /// Fills the table with the alive packs that have an alive extra barcode (EXBARC) equal to
        /// the given one, ordered by PACKID.
        /// </summary>
        public void LoadPackByBarcode(string barcode, ArticleDataSet.PACKDataTable table)
        {
            provider.Fill(table,
                "SELECT P.* FROM PACK P WHERE P.DELFLAG = 0 AND EXISTS " +
                "(SELECT 1 FROM EXBARC E WHERE E.PACKID = P.PACKID AND E.BARCODE = $1 AND E.DELFLAG = 0) " +
                "ORDER BY P.PACKID",
                barcode);
        }

        /// <summary>
        /// Fills the table with the article's alive packs, ordered by PACKID.
        /// </summary>
        public void LoadPacksByArtID(int artID, ArticleDataSet.PACKDataTable table)
        {
            provider.Fill(table, "SELECT * FROM PACK WHERE ARTID = $1 AND DELFLAG = 0 ORDER BY PACKID", artID);
        }

        /// <summary>
        /// Fills the table with the pack's price row of the price level (empty when none).
        /// </summary>
        public void LoadPackPrc(int packID, int prcLevelID, ArticleDataSet.PACKPRCDataTable table)
        {
            provider.Fill(table, "SELECT * FROM PACKPRC WHERE PACKID = $1 AND PRCLEVELID = $2",
                packID, prcLevelID);
        }
        #endregion

        #region Articles
        /// <summary>
        /// Fills the table with the group's alive articles, ordered by ARTID.
        /// </summary>
        public void LoadGrpArt(int grpID, ArticleDataSet.ARTDataTable table)
        {
            provider.Fill(table, "SELECT * FROM ART WHERE GRPID = $1 AND DELFLAG = 0 ORDER BY ARTID", grpID);
        }

        /// <summary>
        /// Fills the table with the article, marked deleted or not.
        /// </summary>
        public void LoadArtByID(int artID, ArticleDataSet.ARTDataTable table)
        {
            provider.Fill(table, "SELECT * FROM ART WHERE ARTID = $1", artID);
        }

        /// <summary>
        /// Fills the table with the alive articles of the code, ordered by ARTID.
        /// </summary>
        public void LoadArtByCode(int artCode, ArticleDataSet.ARTDataTable table)
        {
            provider.Fill(table, "SELECT * FROM ART WHERE ARTCODE = $1 AND DELFLAG = 0 ORDER BY ARTID", artCode);
        }
        #endregion
    }
}
