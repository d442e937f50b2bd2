using System;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads article groups (GRP). Only alive groups (DELFLAG = 0) are returned.
    /// </summary>
    internal class GrpGateway
    {
        private readonly DataProvider provider;

        public GrpGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        /// <summary>
        /// Fills the table with the group when it is alive; the table is cleared first, so it
        /// can be refilled for each group of a chain.
        /// </summary>
        public void LoadGrp(int grpID, ArticleDataSet.GRPDataTable table)
        {
            provider.Fill(table, "SELECT * FROM GRP WHERE GRPID = $1 AND DELFLAG = 0", grpID);
        }

        /// <summary>
        /// Fills the table with the alive groups that have no parent, ordered by GRPID.
        /// </summary>
        public void LoadRootGrp(ArticleDataSet.GRPDataTable table)
        {
            provider.Fill(table, "SELECT * FROM GRP WHERE PARENTGRPID IS NULL AND DELFLAG = 0 ORDER BY GRPID");
        }

        /// <summary>
        /// Fills the table with the alive children of the group, ordered by GRPID.
        /// </summary>
        public void LoadChildGrp(int grpID, ArticleDataSet.GRPDataTable table)
        {
            provider.Fill(table, "SELECT * FROM GRP WHERE PARENTGRPID = $1 AND DELFLAG = 0 ORDER BY GRPID", grpID);
        }
    }
}
