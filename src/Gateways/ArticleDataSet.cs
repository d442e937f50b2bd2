using System;
using System.Data;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Typed data set of the article tables (groups, articles, packs, pack prices, extra barcodes).
    /// Hand-written in the shape Visual Studio generates. Columns keep the database order:
    /// rows are copied between tables by column index. Columns allow DBNull (only primary
    /// key columns refuse it); the nullable ones have Is...Null/Set...Null methods. The table
    /// properties look the tables up by name, so they also hold in a Copy or Clone.
    /// </summary>
    public partial class ArticleDataSet : DataSet
    {
        #region Tables

        /// <summary>
        /// Creates the data set with all its tables.
        /// </summary>
        public ArticleDataSet()
        {
            DataSetName = "ArticleDataSet";
            Tables.Add(new GRPDataTable());
            Tables.Add(new ARTDataTable());
            Tables.Add(new PACKDataTable());
            Tables.Add(new PACKPRCDataTable());
            Tables.Add(new EXBARCDataTable());
        }

        /// <summary>The GRP table.</summary>
        public GRPDataTable GRP { get { return (GRPDataTable)Tables["GRP"]; } }

        /// <summary>The ART table.</summary>
        public ARTDataTable ART { get { return (ARTDataTable)Tables["ART"]; } }

        /// <summary>The PACK table.</summary>
        public PACKDataTable PACK { get { return (PACKDataTable)Tables["PACK"]; } }

        /// <summary>The PACKPRC table.</summary>
        public PACKPRCDataTable PACKPRC { get { return (PACKPRCDataTable)Tables["PACKPRC"]; } }

        /// <summary>The EXBARC table.</summary>
        public EXBARCDataTable EXBARC { get { return (EXBARCDataTable)Tables["EXBARC"]; } }

        #endregion

        #region GRP

        /// <summary>
        /// The GRP table; each row is an article group.
        /// </summary>
        public partial class GRPDataTable : TypedTableBase<GRPRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public GRPDataTable()
            {
                TableName = "GRP";
                Columns.Add("GRPID", typeof(int));
                Columns.Add("PARENTGRPID", typeof(int));
                Columns.Add("OFFERID", typeof(int));
                Columns.Add("GRPNAME", typeof(string));
                Columns.Add("DELFLAG", typeof(int));
                Columns.Add("UPDATENUM", typeof(int));
            }

            /// <summary>Creates a new detached GRP row.</summary>
            public GRPRow NewGRPRow() { return (GRPRow)NewRow(); }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new GRPRow(builder);
            }

            /// <summary>The row type, so Select returns GRPRow arrays.</summary>
            protected override Type GetRowType() { return typeof(GRPRow); }
        }

        /// <summary>
        /// A row of the GRP table.
        /// </summary>
        public partial class GRPRow : DataRow
        {
            internal GRPRow(DataRowBuilder builder) : base(builder) { }

            public int GRPID { get { return (int)this["GRPID"]; } set { this["GRPID"] = value; } }
            public int PARENTGRPID { get { return (int)this["PARENTGRPID"]; } set { this["PARENTGRPID"] = value; } }
            public int OFFERID { get { return (int)this["OFFERID"]; } set { this["OFFERID"] = value; } }
            public string GRPNAME { get { return (string)this["GRPNAME"]; } set { this["GRPNAME"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }
            public int UPDATENUM { get { return (int)this["UPDATENUM"]; } set { this["UPDATENUM"] = value; } }

            public bool IsPARENTGRPIDNull() { return IsNull("PARENTGRPID"); }
            public void SetPARENTGRPIDNull() { this["PARENTGRPID"] = DBNull.Value; }

            public void SetOFFERIDNull() { this["OFFERID"] = DBNull.Value; }
        }

        #endregion

        #region ART

        /// <summary>
        /// The ART table; each row is an article.
        /// </summary>
        public partial class ARTDataTable : TypedTableBase<ARTRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public ARTDataTable()
            {
                TableName = "ART";
                Columns.Add("ARTID", typeof(int));
                Columns.Add("GRPID", typeof(int));
                Columns.Add("ARTCODE", typeof(int));
                Columns.Add("ARTNAME", typeof(string));
                Columns.Add("TAXGRPID", typeof(int));
                Columns.Add("DELFLAG", typeof(int));
                Columns.Add("UPDATENUM", typeof(int));
            }

            /// <summary>Creates a new detached ART row.</summary>
            public ARTRow NewARTRow() { return (ARTRow)NewRow(); }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ARTRow(builder);
            }

            /// <summary>The row type, so Select returns ARTRow arrays.</summary>
            protected override Type GetRowType() { return typeof(ARTRow); }
        }

        /// <summary>
        /// A row of the ART table.
        /// </summary>
        public partial class ARTRow : DataRow
        {
            internal ARTRow(DataRowBuilder builder) : base(builder) { }

            public int ARTID { get { return (int)this["ARTID"]; } set { this["ARTID"] = value; } }
            public int GRPID { get { return (int)this["GRPID"]; } set { this["GRPID"] = value; } }
            public int ARTCODE { get { return (int)this["ARTCODE"]; } set { this["ARTCODE"] = value; } }
            public string ARTNAME { get { return (string)this["ARTNAME"]; } set { this["ARTNAME"] = value; } }
            public int TAXGRPID { get { return (int)this["TAXGRPID"]; } set { this["TAXGRPID"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }
            public int UPDATENUM { get { return (int)this["UPDATENUM"]; } set { this["UPDATENUM"] = value; } }
        }

        #endregion

        #region PACK

        /// <summary>
        /// The PACK table; each row is a pack of an article.
        /// </summary>
        public partial class PACKDataTable : TypedTableBase<PACKRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public PACKDataTable()
            {
                TableName = "PACK";
                Columns.Add("PACKID", typeof(int));
                Columns.Add("ARTID", typeof(int));
                Columns.Add("BARCID", typeof(int));
                Columns.Add("TAREID", typeof(int));
                Columns.Add("OFFERID", typeof(int));
                Columns.Add("UNITID", typeof(int));
                Columns.Add("PROPERTYGRPID", typeof(int));
                Columns.Add("PACKNAME", typeof(string));
                Columns.Add("PACKQUANT", typeof(int));
                Columns.Add("QUANTMASK", typeof(int));
                Columns.Add("PACKDTYPE", typeof(int));
                Columns.Add("PACKSHELFLIFE", typeof(int));
                Columns.Add("ISDEFAULT", typeof(int));
                Columns.Add("DELFLAG", typeof(int));
                Columns.Add("UPDATENUM", typeof(int));
            }

            /// <summary>Creates a new detached PACK row.</summary>
            public PACKRow NewPACKRow() { return (PACKRow)NewRow(); }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PACKRow(builder);
            }

            /// <summary>The row type, so Select returns PACKRow arrays.</summary>
            protected override Type GetRowType() { return typeof(PACKRow); }
        }

        /// <summary>
        /// A row of the PACK table.
        /// </summary>
        public partial class PACKRow : DataRow
        {
            internal PACKRow(DataRowBuilder builder) : base(builder) { }

            public int PACKID { get { return (int)this["PACKID"]; } set { this["PACKID"] = value; } }
            public int ARTID { get { return (int)this["ARTID"]; } set { this["ARTID"] = value; } }
            public int BARCID { get { return (int)this["BARCID"]; } set { this["BARCID"] = value; } }
            public int TAREID { get { return (int)this["TAREID"]; } set { this["TAREID"] = value; } }
            public int OFFERID { get { return (int)this["OFFERID"]; } set { this["OFFERID"] = value; } }
            public int UNITID { get { return (int)this["UNITID"]; } set { this["UNITID"] = value; } }
            public int PROPERTYGRPID { get { return (int)this["PROPERTYGRPID"]; } set { this["PROPERTYGRPID"] = value; } }
            public string PACKNAME { get { return (string)this["PACKNAME"]; } set { this["PACKNAME"] = value; } }
            public int PACKQUANT { get { return (int)this["PACKQUANT"]; } set { this["PACKQUANT"] = value; } }
            public int QUANTMASK { get { return (int)this["QUANTMASK"]; } set { this["QUANTMASK"] = value; } }
            public int PACKDTYPE { get { return (int)this["PACKDTYPE"]; } set { this["PACKDTYPE"] = value; } }
            public int PACKSHELFLIFE { get { return (int)this["PACKSHELFLIFE"]; } set { this["PACKSHELFLIFE"] = value; } }
            public int ISDEFAULT { get { return (int)this["ISDEFAULT"]; } set { this["ISDEFAULT"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }
            public int UPDATENUM { get { return (int)this["UPDATENUM"]; } set { this["UPDATENUM"] = value; } }

            public bool IsBARCIDNull() { return IsNull("BARCID"); }
            public void SetBARCIDNull() { this["BARCID"] = DBNull.Value; }

            public void SetTAREIDNull() { this["TAREID"] = DBNull.Value; }

            public void SetOFFERIDNull() { this["OFFERID"] = DBNull.Value; }

            public void SetPROPERTYGRPIDNull() { this["PROPERTYGRPID"] = DBNull.Value; }

            public bool IsPACKNAMENull() { return IsNull("PACKNAME"); }
        }

        #endregion

        #region PACKPRC

        /// <summary>
        /// The PACKPRC table; each row is the prices of a pack at a price level.
        /// </summary>
        public partial class PACKPRCDataTable : TypedTableBase<PACKPRCRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public PACKPRCDataTable()
            {
                TableName = "PACKPRC";
                Columns.Add("PACKID", typeof(int));
                Columns.Add("PRCLEVELID", typeof(int));
                Columns.Add("PACKPRICE", typeof(decimal));
                Columns.Add("PACKMINPRICE", typeof(decimal));
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PACKPRCRow(builder);
            }

            /// <summary>The row type, so Select returns PACKPRCRow arrays.</summary>
            protected override Type GetRowType() { return typeof(PACKPRCRow); }
        }

        /// <summary>
        /// A row of the PACKPRC table.
        /// </summary>
        public partial class PACKPRCRow : DataRow
        {
            internal PACKPRCRow(DataRowBuilder builder) : base(builder) { }

            public int PACKID { get { return (int)this["PACKID"]; } set { this["PACKID"] = value; } }
            public int PRCLEVELID { get { return (int)this["PRCLEVELID"]; } set { this["PRCLEVELID"] = value; } }
            public decimal PACKPRICE { get { return (decimal)this["PACKPRICE"]; } set { this["PACKPRICE"] = value; } }
            public decimal PACKMINPRICE { get { return (decimal)this["PACKMINPRICE"]; } set { this["PACKMINPRICE"] = value; } }
        }

        #endregion

        #region EXBARC

        /// <summary>
        /// The EXBARC table; each row is an extra barcode of a pack.
        /// </summary>
        public partial class EXBARCDataTable : TypedTableBase<EXBARCRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public EXBARCDataTable()
            {
                TableName = "EXBARC";
                Columns.Add("PACKID", typeof(int));
                Columns.Add("BARCODE", typeof(string));
                Columns.Add("DELFLAG", typeof(int));
                Columns.Add("UPDATENUM", typeof(int));
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new EXBARCRow(builder);
            }

            /// <summary>The row type, so Select returns EXBARCRow arrays.</summary>
            protected override Type GetRowType() { return typeof(EXBARCRow); }
        }

        /// <summary>
        /// A row of the EXBARC table.
        /// </summary>
        public partial class EXBARCRow : DataRow
        {
            internal EXBARCRow(DataRowBuilder builder) : base(builder) { }

            public int PACKID { get { return (int)this["PACKID"]; } set { this["PACKID"] = value; } }
            public string BARCODE { get { return (string)this["BARCODE"]; } set { this["BARCODE"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }
            public int UPDATENUM { get { return (int)this["UPDATENUM"]; } set { this["UPDATENUM"] = value; } }
        }

        #endregion
    }
}
