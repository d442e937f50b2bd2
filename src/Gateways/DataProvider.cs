using System;
using System.Data;
using System.Globalization;

using Npgsql;

using QuaneRen.Globals;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// One connection to the MP2003 database and its transaction. Every command of the gateways
    /// runs through here and joins the open transaction, if any. The connection string is read
    /// from the environment variable MP2003_CONNECTION. Callers lock on this object to keep
    /// their begin/commit/rollback calls together.
    /// </summary>
    internal class DataProvider
    {
        #region Fields
        /// <summary>Name of the environment variable that holds the Npgsql connection string.</summary>
        internal const string ConnectionVariable = "MP2003_CONNECTION";

        private NpgsqlConnection connection;
        private NpgsqlTransaction transaction;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens a new connection.
        /// </summary>
        /// <exception cref="MPException">MP2003_CONNECTION is not set.</exception>
        public DataProvider()
        {
            string connectionString = Environment.GetEnvironmentVariable(ConnectionVariable);
            if (String.IsNullOrWhiteSpace(connectionString))
                throw new MPException(String.Format(
                    "The environment variable {0} is not set. It must hold the connection string of the MP2003 PostgreSQL database.",
                    ConnectionVariable));

            connection = new NpgsqlConnection(connectionString);
            connection.Open();
        }
        #endregion

        #region Transactions
        /// <summary>
        /// True while a transaction opened by BeginTransaction is neither committed nor rolled back.
        /// </summary>
        public bool InTransaction
        {
            get { return transaction != null; }
        }

        /// <summary>
        /// Opens a transaction; there is no nesting, so a second call before Commit or Rollback
        /// throws.
        /// </summary>
        public void BeginTransaction()
        {
            CheckOpen();
            if (transaction != null)
                throw new InvalidOperationException("A transaction is already open on this connection.");
            transaction = connection.BeginTransaction();
        }

        /// <summary>
        /// Commits the open transaction. The transaction is finished even when the commit fails,
        /// so a Rollback after a failed Commit does nothing.
        /// </summary>
        public void Commit()
        {
            if (transaction == null)
                throw new InvalidOperationException("No transaction is open on this connection.");
            try
            {
                transaction.Commit();
            }
            finally
            {
                transaction.Dispose();
                transaction = null;
            }
        }

        /// <summary>
        /// Rolls back the open transaction; does nothing when none is open.
        /// </summary>
        public void Rollback()
        {
            if (transaction == null) return;
            try
            {
                if (connection != null && connection.State == ConnectionState.Open)
                    transaction.Rollback();
            }
            finally
            {
                transaction.Dispose();
                transaction = null;
            }
        }

        /// <summary>
        /// Rolls back an open transaction and closes the connection. Calling it twice is harmless.
        /// </summary>
        public void Close()
        {
            if (connection == null) return;
            try
            {
                Rollback();
            }
            finally
            {
                connection.Dispose();
                connection = null;
            }
        }
        #endregion

        #region Identifiers
        /// <summary>
        /// Allocates the next free ID of a table field from IDCOUNTER. The first ID is 1.
        /// </summary>
        public int GetNextID(string table, string field)
        {
            return GetNextID(table, field, 1)[0];
        }

        /// <summary>
        /// Allocates count consecutive free IDs of a table field from IDCOUNTER in one atomic
        /// statement, so two connections never get the same ID.
        /// </summary>
        public int[] GetNextID(string table, string field, int count)
        {
            if (table == null) throw new ArgumentNullException("table");
            if (field == null) throw new ArgumentNullException("field");
            if (count < 1) throw new ArgumentOutOfRangeException("count");

            object last = Scalar(
                "INSERT INTO IDCOUNTER (TABLENAME, FIELDNAME, LASTID) VALUES ($1, $2, $3) " +
                "ON CONFLICT (TABLENAME, FIELDNAME) DO UPDATE SET LASTID = IDCOUNTER.LASTID + $3 " +
                "RETURNING LASTID",
                table, field, count);

            int lastID = Convert.ToInt32(last);
            int[] ids = new int[count];
            for (int i = 0; i < count; i++)
                ids[i] = lastID - count + 1 + i;
            return ids;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Runs a query and returns its rows in a new table. Column names are upper-cased, like
        /// the schema and the typed tables name them.
        /// </summary>
        public DataTable Select(string sql, params object[] args)
        {
            DataTable table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            using (NpgsqlCommand command = CreateCommand(sql, args))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i).ToUpperInvariant(), reader.GetFieldType(i));

                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[i] = reader.GetValue(i);
                    table.Rows.Add(row);
                }
            }
            table.AcceptChanges();
            return table;
        }

        /// <summary>
        /// Clears the table, then adds one row per result row: each reader column goes into the
        /// table column of the same name (case-insensitive); reader columns the table lacks are
        /// skipped. The rows end up unchanged (AcceptChanges).
        /// </summary>
        public void Fill(DataTable table, string sql, params object[] args)
        {
            if (table == null) throw new ArgumentNullException("table");

            table.Clear();
            using (NpgsqlCommand command = CreateCommand(sql, args))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                // Reader column index -> table column, or null when the table lacks it.
                DataColumn[] map = new DataColumn[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                    map[i] = table.Columns[reader.GetName(i)];

                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < map.Length; i++)
                    {
                        if (map[i] == null) continue;
                        object value = reader.GetValue(i);
                        if (value != DBNull.Value && value.GetType() != map[i].DataType)
                            value = Convert.ChangeType(value, map[i].DataType, CultureInfo.InvariantCulture);
                        row[map[i]] = value;
                    }
                    table.Rows.Add(row);
                }
            }
            table.AcceptChanges();
        }

        /// <summary>
        /// Runs a query and returns its first column, read as int, one element per row.
        /// </summary>
        public int[] SelectIDs(string sql, params object[] args)
        {
            DataTable table = Select(sql, args);
            int[] ids = new int[table.Rows.Count];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = Convert.ToInt32(table.Rows[i][0]);
            return ids;
        }

        /// <summary>
        /// Runs a statement and returns the number of rows it changed.
        /// </summary>
        public int Execute(string sql, params object[] args)
        {
            using (NpgsqlCommand command = CreateCommand(sql, args))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs a query and returns the first column of its first row: null when there is no row,
        /// DBNull.Value when that value is null.
        /// </summary>
        public object Scalar(string sql, params object[] args)
        {
            using (NpgsqlCommand command = CreateCommand(sql, args))
                return command.ExecuteScalar();
        }
        #endregion

        #region Helpers
        private void CheckOpen()
        {
            if (connection == null)
                throw new InvalidOperationException("The connection of this data provider is closed.");
        }

        /// <summary>
        /// Builds a command in the open transaction; args bind to $1, $2, ... in order. Null
        /// becomes DBNull.Value and an enum value its underlying number.
        /// </summary>
        private NpgsqlCommand CreateCommand(string sql, object[] args)
        {
            CheckOpen();
            NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction);
            if (args != null)
            {
                foreach (object arg in args)
                {
                    object value = arg;
                    if (value == null)
                        value = DBNull.Value;
                    else if (value is Enum)
                        value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    NpgsqlParameter parameter = new NpgsqlParameter();
                    parameter.Value = value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }
        #endregion
    }
}
