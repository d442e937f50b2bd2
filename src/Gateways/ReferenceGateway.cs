using System;
using System.Data;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads single rows of the reference tables. Each Load returns the row (columns named as
    /// in the schema, upper case) whatever its DELFLAG, or null when there is none.
    /// </summary>
    internal class ReferenceGateway
    {
        private readonly DataProvider provider;

        public ReferenceGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        #region Rows by ID
        public DataRow LoadFirm(int firmID)
        {
            return FirstRow("SELECT * FROM FIRM WHERE FIRMID = $1", firmID);
        }

        public DataRow LoadSArea(int sareaID)
        {
            return FirstRow("SELECT * FROM SAREA WHERE SAREAID = $1", sareaID);
        }

        public DataRow LoadCompany(int companyID)
        {
            return FirstRow("SELECT * FROM COMPANY WHERE COMPANYID = $1", companyID);
        }

        public DataRow LoadTaxGrp(int taxGrpID)
        {
            return FirstRow("SELECT * FROM TAXGRP WHERE TAXGRPID = $1", taxGrpID);
        }

        public DataRow LoadUnit(int unitID)
        {
            return FirstRow("SELECT * FROM UNIT WHERE UNITID = $1", unitID);
        }

        public DataRow LoadWarehouse(int warehouseID)
        {
            return FirstRow("SELECT * FROM WAREHOUSE WHERE WAREHOUSEID = $1", warehouseID);
        }

        public DataRow LoadPrcLevel(int prcLevelID)
        {
            return FirstRow("SELECT * FROM PRCLEVEL WHERE PRCLEVELID = $1", prcLevelID);
        }

        public DataRow LoadBarc(int barcID)
        {
            return FirstRow("SELECT * FROM BARC WHERE BARCID = $1", barcID);
        }
        #endregion

        #region Lists and values
        /// <summary>
        /// The firm's alive sales areas, ordered by SAREAID.
        /// </summary>
        public DataTable LoadAliveFirmSAreas(int firmID)
        {
            return provider.Select("SELECT * FROM SAREA WHERE FIRMID = $1 AND DELFLAG = 0 ORDER BY SAREAID", firmID);
        }

        /// <summary>
        /// Every barcode template, ordered by BARCID.
        /// </summary>
        public DataTable LoadBarcs()
        {
            return provider.Select("SELECT * FROM BARC ORDER BY BARCID");
        }

        /// <summary>
        /// The rest QUANTITY of the pack in the warehouse of the sales area, or null when there
        /// is no rest row.
        /// </summary>
        public object LoadRestQuantity(int sareaID, int warehouseID, int packID)
        {
            object value = provider.Scalar(
                "SELECT QUANTITY FROM REST WHERE SAREAID = $1 AND WAREHOUSEID = $2 AND PACKID = $3",
                sareaID, warehouseID, packID);
            return value == DBNull.Value ? null : value;
        }
        #endregion

        private DataRow FirstRow(string sql, params object[] args)
        {
            DataTable table = provider.Select(sql, args);
            return table.Rows.Count == 0 ? null : table.Rows[0];
        }
    }
}
