using System;
using System.Data;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Typed data set of the document tables (local documents, headers, items, export tables, tasks).
    /// Hand-written in the shape Visual Studio generates. Columns keep the database order:
    /// rows are copied between tables by column index. Columns allow DBNull (only primary
    /// key columns refuse it); the nullable ones have Is...Null/Set...Null methods. The table
    /// properties look the tables up by name, so they also hold in a Copy or Clone.
    /// </summary>
    public partial class DocumentDataSet : DataSet
    {
        #region Tables

        /// <summary>
        /// Creates the data set with all its tables.
        /// </summary>
        public DocumentDataSet()
        {
            DataSetName = "DocumentDataSet";
            Tables.Add(new LOCALDOCDataTable());
            Tables.Add(new LOCALDOCHEADERDataTable());
            Tables.Add(new LOCALDOCITEMSDataTable());
            Tables.Add(new DOCDataTable());
            Tables.Add(new DOCHEADERDataTable());
            Tables.Add(new DOCITEMSDataTable());
            Tables.Add(new TASKDataTable());
        }

        /// <summary>The LOCALDOC table.</summary>
        public LOCALDOCDataTable LOCALDOC { get { return (LOCALDOCDataTable)Tables["LOCALDOC"]; } }

        /// <summary>The LOCALDOCHEADER table.</summary>
        public LOCALDOCHEADERDataTable LOCALDOCHEADER { get { return (LOCALDOCHEADERDataTable)Tables["LOCALDOCHEADER"]; } }

        /// <summary>The LOCALDOCITEMS table.</summary>
        public LOCALDOCITEMSDataTable LOCALDOCITEMS { get { return (LOCALDOCITEMSDataTable)Tables["LOCALDOCITEMS"]; } }

        /// <summary>The DOC table.</summary>
        public DOCDataTable DOC { get { return (DOCDataTable)Tables["DOC"]; } }

        /// <summary>The DOCHEADER table.</summary>
        public DOCHEADERDataTable DOCHEADER { get { return (DOCHEADERDataTable)Tables["DOCHEADER"]; } }

        /// <summary>The DOCITEMS table.</summary>
        public DOCITEMSDataTable DOCITEMS { get { return (DOCITEMSDataTable)Tables["DOCITEMS"]; } }

        /// <summary>The TASK table.</summary>
        public TASKDataTable TASK { get { return (TASKDataTable)Tables["TASK"]; } }

        #endregion

        #region LOCALDOC

        /// <summary>
        /// The LOCALDOC table; each row is a local document: number, date, type, status, area, parent
        /// and lock.
        /// </summary>
        public partial class LOCALDOCDataTable : TypedTableBase<LOCALDOCRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public LOCALDOCDataTable()
            {
                TableName = "LOCALDOC";
                Columns.Add("DOCID", typeof(int));
                Columns.Add("PARENTDOCID", typeof(int));
                Columns.Add("SAREAID", typeof(int));
                Columns.Add("BLOCKSAUSERID", typeof(int));
                Columns.Add("DOCDATE", typeof(string));
                Columns.Add("DOCTYPE", typeof(int));
                Columns.Add("DOCSTATUS", typeof(int));
                Columns.Add("DOCNUM", typeof(string));
                Columns.Add("DELFLAG", typeof(int));
            }

            /// <summary>Creates a new detached LOCALDOC row.</summary>
            public LOCALDOCRow NewLOCALDOCRow() { return (LOCALDOCRow)NewRow(); }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new LOCALDOCRow(builder);
            }

            /// <summary>The row type, so Select returns LOCALDOCRow arrays.</summary>
            protected override Type GetRowType() { return typeof(LOCALDOCRow); }
        }

        /// <summary>
        /// A row of the LOCALDOC table.
        /// </summary>
        public partial class LOCALDOCRow : DataRow
        {
            internal LOCALDOCRow(DataRowBuilder builder) : base(builder) { }

            public int DOCID { get { return (int)this["DOCID"]; } set { this["DOCID"] = value; } }
            public int PARENTDOCID { get { return (int)this["PARENTDOCID"]; } set { this["PARENTDOCID"] = value; } }
            public int SAREAID { get { return (int)this["SAREAID"]; } set { this["SAREAID"] = value; } }
            public int BLOCKSAUSERID { get { return (int)this["BLOCKSAUSERID"]; } set { this["BLOCKSAUSERID"] = value; } }
            public string DOCDATE { get { return (string)this["DOCDATE"]; } set { this["DOCDATE"] = value; } }
            public int DOCTYPE { get { return (int)this["DOCTYPE"]; } set { this["DOCTYPE"] = value; } }
            public int DOCSTATUS { get { return (int)this["DOCSTATUS"]; } set { this["DOCSTATUS"] = value; } }
            public string DOCNUM { get { return (string)this["DOCNUM"]; } set { this["DOCNUM"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }

            public bool IsPARENTDOCIDNull() { return IsNull("PARENTDOCID"); }
            public void SetPARENTDOCIDNull() { this["PARENTDOCID"] = DBNull.Value; }

            public bool IsSAREAIDNull() { return IsNull("SAREAID"); }
            public void SetSAREAIDNull() { this["SAREAID"] = DBNull.Value; }

            public void SetBLOCKSAUSERIDNull() { this["BLOCKSAUSERID"] = DBNull.Value; }
        }

        #endregion

        #region LOCALDOCHEADER

        /// <summary>
        /// The LOCALDOCHEADER table; each row is a header field of a local document, keyed by (DOCID,
        /// FIELDKEY).
        /// </summary>
        public partial class LOCALDOCHEADERDataTable : TypedTableBase<LOCALDOCHEADERRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order and its primary key.
            /// </summary>
            public LOCALDOCHEADERDataTable()
            {
                TableName = "LOCALDOCHEADER";
                Columns.Add("DOCID", typeof(int));
                Columns.Add("FIELDKEY", typeof(int));
                Columns.Add("FIELDVALUE", typeof(string));
                PrimaryKey = new DataColumn[] { Columns["DOCID"], Columns["FIELDKEY"] };
            }

            /// <summary>Creates a new detached LOCALDOCHEADER row.</summary>
            public LOCALDOCHEADERRow NewLOCALDOCHEADERRow() { return (LOCALDOCHEADERRow)NewRow(); }

            /// <summary>Finds the row by its primary key; null when absent.</summary>
            public LOCALDOCHEADERRow FindByDOCIDFIELDKEY(int docID, int fieldKey)
            {
                return (LOCALDOCHEADERRow)Rows.Find(new object[] { docID, fieldKey });
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new LOCALDOCHEADERRow(builder);
            }

            /// <summary>The row type, so Select returns LOCALDOCHEADERRow arrays.</summary>
            protected override Type GetRowType() { return typeof(LOCALDOCHEADERRow); }
        }

        /// <summary>
        /// A row of the LOCALDOCHEADER table.
        /// </summary>
        public partial class LOCALDOCHEADERRow : DataRow
        {
            internal LOCALDOCHEADERRow(DataRowBuilder builder) : base(builder) { }

            public int DOCID { get { return (int)this["DOCID"]; } set { this["DOCID"] = value; } }
            public int FIELDKEY { get { return (int)this["FIELDKEY"]; } set { this["FIELDKEY"] = value; } }
            public string FIELDVALUE { get { return (string)this["FIELDVALUE"]; } set { this["FIELDVALUE"] = value; } }

            public bool IsFIELDVALUENull() { return IsNull("FIELDVALUE"); }
            public void SetFIELDVALUENull() { this["FIELDVALUE"] = DBNull.Value; }
        }

        #endregion

        #region LOCALDOCITEMS

        /// <summary>
        /// The LOCALDOCITEMS table; each row is an item line of a local document.
        /// </summary>
        public partial class LOCALDOCITEMSDataTable : TypedTableBase<LOCALDOCITEMSRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public LOCALDOCITEMSDataTable()
            {
                TableName = "LOCALDOCITEMS";
                Columns.Add("DOCID", typeof(int));
                Columns.Add("DOCITEMNUM", typeof(int));
                Columns.Add("ARTID", typeof(int));
                Columns.Add("ARTCODE", typeof(int));
                Columns.Add("PACKID", typeof(int));
                Columns.Add("ARTNAME", typeof(string));
                Columns.Add("PACKNAME", typeof(string));
                Columns.Add("QUANTMASK", typeof(int));
                Columns.Add("PACKDTYPE", typeof(int));
                Columns.Add("UNITID", typeof(int));
                Columns.Add("UNITNAME", typeof(string));
                Columns.Add("TAXGRPRATE", typeof(int));
                Columns.Add("QUANTITY", typeof(int));
                Columns.Add("EXPECTEDQUANTITY", typeof(int));
                Columns.Add("PRICE", typeof(decimal));
                Columns.Add("PRICEVAT", typeof(decimal));
                Columns.Add("ITEMSUM", typeof(decimal));
                Columns.Add("ITEMSUMVAT", typeof(decimal));
                Columns.Add("DISCSUM", typeof(decimal));
                Columns.Add("BARCODE", typeof(string));
            }

            /// <summary>Creates a new detached LOCALDOCITEMS row.</summary>
            public LOCALDOCITEMSRow NewLOCALDOCITEMSRow() { return (LOCALDOCITEMSRow)NewRow(); }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new LOCALDOCITEMSRow(builder);
            }

            /// <summary>The row type, so Select returns LOCALDOCITEMSRow arrays.</summary>
            protected override Type GetRowType() { return typeof(LOCALDOCITEMSRow); }
        }

        /// <summary>
        /// A row of the LOCALDOCITEMS table.
        /// </summary>
        public partial class LOCALDOCITEMSRow : DataRow
        {
            internal LOCALDOCITEMSRow(DataRowBuilder builder) : base(builder) { }

            public int DOCID { get { return (int)this["DOCID"]; } set { this["DOCID"] = value; } }
            public int DOCITEMNUM { get { return (int)this["DOCITEMNUM"]; } set { this["DOCITEMNUM"] = value; } }
            public int ARTID { get { return (int)this["ARTID"]; } set { this["ARTID"] = value; } }
            public int ARTCODE { get { return (int)this["ARTCODE"]; } set { this["ARTCODE"] = value; } }
            public int PACKID { get { return (int)this["PACKID"]; } set { this["PACKID"] = value; } }
            public string ARTNAME { get { return (string)this["ARTNAME"]; } set { this["ARTNAME"] = value; } }
            public string PACKNAME { get { return (string)this["PACKNAME"]; } set { this["PACKNAME"] = value; } }
            public int QUANTMASK { get { return (int)this["QUANTMASK"]; } set { this["QUANTMASK"] = value; } }
            public int PACKDTYPE { get { return (int)this["PACKDTYPE"]; } set { this["PACKDTYPE"] = value; } }
            public int UNITID { get { return (int)this["UNITID"]; } set { this["UNITID"] = value; } }
            public string UNITNAME { get { return (string)this["UNITNAME"]; } set { this["UNITNAME"] = value; } }
            public int TAXGRPRATE { get { return (int)this["TAXGRPRATE"]; } set { this["TAXGRPRATE"] = value; } }
            public int QUANTITY { get { return (int)this["QUANTITY"]; } set { this["QUANTITY"] = value; } }
            public int EXPECTEDQUANTITY { get { return (int)this["EXPECTEDQUANTITY"]; } set { this["EXPECTEDQUANTITY"] = value; } }
            public decimal PRICE { get { return (decimal)this["PRICE"]; } set { this["PRICE"] = value; } }
            public decimal PRICEVAT { get { return (decimal)this["PRICEVAT"]; } set { this["PRICEVAT"] = value; } }
            public decimal ITEMSUM { get { return (decimal)this["ITEMSUM"]; } set { this["ITEMSUM"] = value; } }
            public decimal ITEMSUMVAT { get { return (decimal)this["ITEMSUMVAT"]; } set { this["ITEMSUMVAT"] = value; } }
            public decimal DISCSUM { get { return (decimal)this["DISCSUM"]; } set { this["DISCSUM"] = value; } }
            public string BARCODE { get { return (string)this["BARCODE"]; } set { this["BARCODE"] = value; } }

            public bool IsARTIDNull() { return IsNull("ARTID"); }
            public bool IsARTCODENull() { return IsNull("ARTCODE"); }
            public bool IsPACKIDNull() { return IsNull("PACKID"); }
            public bool IsARTNAMENull() { return IsNull("ARTNAME"); }
            public bool IsPACKNAMENull() { return IsNull("PACKNAME"); }
            public bool IsQUANTMASKNull() { return IsNull("QUANTMASK"); }
            public bool IsPACKDTYPENull() { return IsNull("PACKDTYPE"); }
            public bool IsUNITIDNull() { return IsNull("UNITID"); }
            public bool IsUNITNAMENull() { return IsNull("UNITNAME"); }
            public bool IsTAXGRPRATENull() { return IsNull("TAXGRPRATE"); }
            public bool IsQUANTITYNull() { return IsNull("QUANTITY"); }
            public bool IsEXPECTEDQUANTITYNull() { return IsNull("EXPECTEDQUANTITY"); }
            public bool IsPRICENull() { return IsNull("PRICE"); }
            public bool IsPRICEVATNull() { return IsNull("PRICEVAT"); }
            public bool IsITEMSUMNull() { return IsNull("ITEMSUM"); }
            public bool IsITEMSUMVATNull() { return IsNull("ITEMSUMVAT"); }
            public bool IsDISCSUMNull() { return IsNull("DISCSUM"); }
            public bool IsBARCODENull() { return IsNull("BARCODE"); }
        }

        #endregion

        #region DOC

        /// <summary>
        /// The DOC table; each row is an exported (closed) document.
        /// </summary>
        public partial class DOCDataTable : TypedTableBase<DOCRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public DOCDataTable()
            {
                TableName = "DOC";
                Columns.Add("SAREAID", typeof(int));
                Columns.Add("SYSTEMID", typeof(int));
                Columns.Add("DOCID", typeof(int));
                Columns.Add("DOCDATE", typeof(string));
                Columns.Add("DOCTYPE", typeof(int));
                Columns.Add("DOCNUM", typeof(string));
                Columns.Add("HEADERQTY", typeof(int));
                Columns.Add("ITEMSQTY", typeof(int));
                Columns.Add("DELFLAG", typeof(int));
                Columns.Add("UPDATENUM", typeof(int));
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DOCRow(builder);
            }

            /// <summary>The row type, so Select returns DOCRow arrays.</summary>
            protected override Type GetRowType() { return typeof(DOCRow); }
        }

        /// <summary>
        /// A row of the DOC table.
        /// </summary>
        public partial class DOCRow : DataRow
        {
            internal DOCRow(DataRowBuilder builder) : base(builder) { }

            public int SAREAID { get { return (int)this["SAREAID"]; } set { this["SAREAID"] = value; } }
            public int SYSTEMID { get { return (int)this["SYSTEMID"]; } set { this["SYSTEMID"] = value; } }
            public int DOCID { get { return (int)this["DOCID"]; } set { this["DOCID"] = value; } }
            public string DOCDATE { get { return (string)this["DOCDATE"]; } set { this["DOCDATE"] = value; } }
            public int DOCTYPE { get { return (int)this["DOCTYPE"]; } set { this["DOCTYPE"] = value; } }
            public string DOCNUM { get { return (string)this["DOCNUM"]; } set { this["DOCNUM"] = value; } }
            public int HEADERQTY { get { return (int)this["HEADERQTY"]; } set { this["HEADERQTY"] = value; } }
            public int ITEMSQTY { get { return (int)this["ITEMSQTY"]; } set { this["ITEMSQTY"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }
            public int UPDATENUM { get { return (int)this["UPDATENUM"]; } set { this["UPDATENUM"] = value; } }
        }

        #endregion

        #region DOCHEADER

        /// <summary>
        /// The DOCHEADER table; each row is an exported header field of a closed document.
        /// </summary>
        public partial class DOCHEADERDataTable : TypedTableBase<DOCHEADERRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public DOCHEADERDataTable()
            {
                TableName = "DOCHEADER";
                Columns.Add("SAREAID", typeof(int));
                Columns.Add("SYSTEMID", typeof(int));
                Columns.Add("DOCID", typeof(int));
                Columns.Add("FIELDKEY", typeof(int));
                Columns.Add("FIELDVALUE", typeof(string));
                Columns.Add("DELFLAG", typeof(int));
                Columns.Add("UPDATENUM", typeof(int));
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DOCHEADERRow(builder);
            }

            /// <summary>The row type, so Select returns DOCHEADERRow arrays.</summary>
            protected override Type GetRowType() { return typeof(DOCHEADERRow); }
        }

        /// <summary>
        /// A row of the DOCHEADER table.
        /// </summary>
        public partial class DOCHEADERRow : DataRow
        {
            internal DOCHEADERRow(DataRowBuilder builder) : base(builder) { }

            public int SAREAID { get { return (int)this["SAREAID"]; } set { this["SAREAID"] = value; } }
            public int SYSTEMID { get { return (int)this["SYSTEMID"]; } set { this["SYSTEMID"] = value; } }
            public int DOCID { get { return (int)this["DOCID"]; } set { this["DOCID"] = value; } }
            public int FIELDKEY { get { return (int)this["FIELDKEY"]; } set { this["FIELDKEY"] = value; } }
            public string FIELDVALUE { get { return (string)this["FIELDVALUE"]; } set { this["FIELDVALUE"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }
            public int UPDATENUM { get { return (int)this["UPDATENUM"]; } set { this["UPDATENUM"] = value; } }
        }

        #endregion

        #region DOCITEMS

        /// <summary>
        /// The DOCITEMS table; each row is an exported item line of a closed document.
        /// </summary>
        public partial class DOCITEMSDataTable : TypedTableBase<DOCITEMSRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public DOCITEMSDataTable()
            {
                TableName = "DOCITEMS";
                Columns.Add("SAREAID", typeof(int));
                Columns.Add("SYSTEMID", typeof(int));
                Columns.Add("DOCID", typeof(int));
                Columns.Add("DOCITEMNUM", typeof(int));
                Columns.Add("ARTID", typeof(int));
                Columns.Add("ARTCODE", typeof(int));
                Columns.Add("PACKID", typeof(int));
                Columns.Add("ARTNAME", typeof(string));
                Columns.Add("PACKNAME", typeof(string));
                Columns.Add("PACKDTYPE", typeof(int));
                Columns.Add("QUANTMASK", typeof(int));
                Columns.Add("UNITID", typeof(int));
                Columns.Add("UNITNAME", typeof(string));
                Columns.Add("TAXGRPRATE", typeof(int));
                Columns.Add("QUANTITY", typeof(int));
                Columns.Add("PRICE", typeof(decimal));
                Columns.Add("PRICEVAT", typeof(decimal));
                Columns.Add("ITEMSUM", typeof(decimal));
                Columns.Add("ITEMSUMVAT", typeof(decimal));
                Columns.Add("DISCSUM", typeof(decimal));
                Columns.Add("DELFLAG", typeof(int));
                Columns.Add("UPDATENUM", typeof(int));
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DOCITEMSRow(builder);
            }

            /// <summary>The row type, so Select returns DOCITEMSRow arrays.</summary>
            protected override Type GetRowType() { return typeof(DOCITEMSRow); }
        }

        /// <summary>
        /// A row of the DOCITEMS table.
        /// </summary>
        public partial class DOCITEMSRow : DataRow
        {
            internal DOCITEMSRow(DataRowBuilder builder) : base(builder) { }

            public int SAREAID { get { return (int)this["SAREAID"]; } set { this["SAREAID"] = value; } }
            public int SYSTEMID { get { return (int)this["SYSTEMID"]; } set { this["SYSTEMID"] = value; } }
            public int DOCID { get { return (int)this["DOCID"]; } set { this["DOCID"] = value; } }
            public int DOCITEMNUM { get { return (int)this["DOCITEMNUM"]; } set { this["DOCITEMNUM"] = value; } }
            public int ARTID { get { return (int)this["ARTID"]; } set { this["ARTID"] = value; } }
            public int ARTCODE { get { return (int)this["ARTCODE"]; } set { this["ARTCODE"] = value; } }
            public int PACKID { get { return (int)this["PACKID"]; } set { this["PACKID"] = value; } }
            public string ARTNAME { get { return (string)this["ARTNAME"]; } set { this["ARTNAME"] = value; } }
            public string PACKNAME { get { return (string)this["PACKNAME"]; } set { this["PACKNAME"] = value; } }
            public int PACKDTYPE { get { return (int)this["PACKDTYPE"]; } set { this["PACKDTYPE"] = value; } }
            public int QUANTMASK { get { return (int)this["QUANTMASK"]; } set { this["QUANTMASK"] = value; } }
            public int UNITID { get { return (int)this["UNITID"]; } set { this["UNITID"] = value; } }
            public string UNITNAME { get { return (string)this["UNITNAME"]; } set { this["UNITNAME"] = value; } }
            public int TAXGRPRATE { get { return (int)this["TAXGRPRATE"]; } set { this["TAXGRPRATE"] = value; } }
            public int QUANTITY { get { return (int)this["QUANTITY"]; } set { this["QUANTITY"] = value; } }
            public decimal PRICE { get { return (decimal)this["PRICE"]; } set { this["PRICE"] = value; } }
            public decimal PRICEVAT { get { return (decimal)this["PRICEVAT"]; } set { this["PRICEVAT"] = value; } }
            public decimal ITEMSUM { get { return (decimal)this["ITEMSUM"]; } set { this["ITEMSUM"] = value; } }
            public decimal ITEMSUMVAT { get { return (decimal)this["ITEMSUMVAT"]; } set { this["ITEMSUMVAT"] = value; } }
            public decimal DISCSUM { get { return (decimal)this["DISCSUM"]; } set { this["DISCSUM"] = value; } }
            public int DELFLAG { get { return (int)this["DELFLAG"]; } set { this["DELFLAG"] = value; } }
            public int UPDATENUM { get { return (int)this["UPDATENUM"]; } set { this["UPDATENUM"] = value; } }
        }

        #endregion

        #region TASK

        /// <summary>
        /// The TASK table; each row is a task: the task document (DOCID), its performer, date and
        /// status.
        /// </summary>
        public partial class TASKDataTable : TypedTableBase<TASKRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public TASKDataTable()
            {
                TableName = "TASK";
                Columns.Add("DOCID", typeof(int));
                Columns.Add("TASKUSERID", typeof(int));
                Columns.Add("TASKUSERFULLNAME", typeof(string));
                Columns.Add("TASKDATE", typeof(string));
                Columns.Add("TASKSTATUS", typeof(int));
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TASKRow(builder);
            }

            /// <summary>The row type, so Select returns TASKRow arrays.</summary>
            protected override Type GetRowType() { return typeof(TASKRow); }
        }

        /// <summary>
        /// A row of the TASK table.
        /// </summary>
        public partial class TASKRow : DataRow
        {
            internal TASKRow(DataRowBuilder builder) : base(builder) { }

            public int DOCID { get { return (int)this["DOCID"]; } set { this["DOCID"] = value; } }
            public int TASKUSERID { get { return (int)this["TASKUSERID"]; } set { this["TASKUSERID"] = value; } }
            public string TASKUSERFULLNAME { get { return (string)this["TASKUSERFULLNAME"]; } set { this["TASKUSERFULLNAME"] = value; } }
            public string TASKDATE { get { return (string)this["TASKDATE"]; } set { this["TASKDATE"] = value; } }
            public int TASKSTATUS { get { return (int)this["TASKSTATUS"]; } set { this["TASKSTATUS"] = value; } }
        }

        #endregion
    }
}
