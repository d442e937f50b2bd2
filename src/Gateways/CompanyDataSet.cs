using System;
using System.Data;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Typed data set of the user tables (users and the privileges of their profiles).
    /// Hand-written in the shape Visual Studio generates. Columns keep the database order:
    /// rows are copied between tables by column index. Columns allow DBNull (only primary
    /// key columns refuse it); the nullable ones have Is...Null/Set...Null methods. The table
    /// properties look the tables up by name, so they also hold in a Copy or Clone.
    /// </summary>
    public partial class CompanyDataSet : DataSet
    {
        #region Tables

        /// <summary>
        /// Creates the data set with all its tables.
        /// </summary>
        public CompanyDataSet()
        {
            DataSetName = "CompanyDataSet";
            Tables.Add(new SAUSERDataTable());
            Tables.Add(new SAUSERPVGDataTable());
        }

        /// <summary>The SAUSER table.</summary>
        public SAUSERDataTable SAUSER { get { return (SAUSERDataTable)Tables["SAUSER"]; } }

        /// <summary>The SAUSERPVG table.</summary>
        public SAUSERPVGDataTable SAUSERPVG { get { return (SAUSERPVGDataTable)Tables["SAUSERPVG"]; } }

        #endregion

        #region SAUSER

        /// <summary>
        /// The SAUSER table; each row is a user.
        /// </summary>
        public partial class SAUSERDataTable : TypedTableBase<SAUSERRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order.
            /// </summary>
            public SAUSERDataTable()
            {
                TableName = "SAUSER";
                Columns.Add("SAUSERID", typeof(int));
                Columns.Add("SAUSERPROFILEID", typeof(int));
                Columns.Add("SAUSERFULLNAME", typeof(string));
                Columns.Add("ISACTIVE", typeof(int));
                Columns.Add("ISGUEST", typeof(int));
                Columns.Add("SAREACONTROL", typeof(int));
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SAUSERRow(builder);
            }

            /// <summary>The row type, so Select returns SAUSERRow arrays.</summary>
            protected override Type GetRowType() { return typeof(SAUSERRow); }
        }

        /// <summary>
        /// A row of the SAUSER table.
        /// </summary>
        public partial class SAUSERRow : DataRow
        {
            internal SAUSERRow(DataRowBuilder builder) : base(builder) { }

            public int SAUSERID { get { return (int)this["SAUSERID"]; } set { this["SAUSERID"] = value; } }
            public int SAUSERPROFILEID { get { return (int)this["SAUSERPROFILEID"]; } set { this["SAUSERPROFILEID"] = value; } }
            public string SAUSERFULLNAME { get { return (string)this["SAUSERFULLNAME"]; } set { this["SAUSERFULLNAME"] = value; } }
            public int ISACTIVE { get { return (int)this["ISACTIVE"]; } set { this["ISACTIVE"] = value; } }
            public int ISGUEST { get { return (int)this["ISGUEST"]; } set { this["ISGUEST"] = value; } }
            public int SAREACONTROL { get { return (int)this["SAREACONTROL"]; } set { this["SAREACONTROL"] = value; } }
        }

        #endregion

        #region SAUSERPVG

        /// <summary>
        /// The SAUSERPVG table; each row is the privilege mask of a profile for one permission object,
        /// keyed by (SAUSERPVGKEY, SAUSERPROFILEID).
        /// </summary>
        public partial class SAUSERPVGDataTable : TypedTableBase<SAUSERPVGRow>
        {
            /// <summary>
            /// Creates the table with its columns in the database order and its primary key.
            /// </summary>
            public SAUSERPVGDataTable()
            {
                TableName = "SAUSERPVG";
                Columns.Add("SAUSERPVGKEY", typeof(int));
                Columns.Add("SAUSERPROFILEID", typeof(int));
                Columns.Add("SAUSERPVGVALUE", typeof(int));
                PrimaryKey = new DataColumn[] { Columns["SAUSERPVGKEY"], Columns["SAUSERPROFILEID"] };
            }

            /// <summary>Finds the row by its primary key; null when absent.</summary>
            public SAUSERPVGRow FindBySAUSERPVGKEYSAUSERPROFILEID(int pvgKey, int profileID)
            {
                return (SAUSERPVGRow)Rows.Find(new object[] { pvgKey, profileID });
            }

            /// <summary>Builds the typed row behind NewRow.</summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SAUSERPVGRow(builder);
            }

            /// <summary>The row type, so Select returns SAUSERPVGRow arrays.</summary>
            protected override Type GetRowType() { return typeof(SAUSERPVGRow); }
        }

        /// <summary>
        /// A row of the SAUSERPVG table.
        /// </summary>
        public partial class SAUSERPVGRow : DataRow
        {
            internal SAUSERPVGRow(DataRowBuilder builder) : base(builder) { }

            public int SAUSERPVGKEY { get { return (int)this["SAUSERPVGKEY"]; } set { this["SAUSERPVGKEY"] = value; } }
            public int SAUSERPROFILEID { get { return (int)this["SAUSERPROFILEID"]; } set { this["SAUSERPROFILEID"] = value; } }
            public int SAUSERPVGVALUE { get { return (int)this["SAUSERPVGVALUE"]; } set { this["SAUSERPVGVALUE"] = value; } }
        }

        #endregion
    }
}
