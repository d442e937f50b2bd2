using System;
using System.IO;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>
    /// A fresh database per test class: created on the server that MP2003_CONNECTION names, loaded
    /// with the schema the library ships and with seed.sql, and handed to the library through
    /// MP2003_CONNECTION while the class runs. Classes run one after another.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        private static readonly string Server = Environment.GetEnvironmentVariable("MP2003_CONNECTION");
        private readonly string name = "t_" + Guid.NewGuid().ToString("N");

        public DatabaseFixture()
        {
            Assert.False(string.IsNullOrEmpty(Server), "MP2003_CONNECTION is not set: start the database with db/start.sh");
            using (NpgsqlConnection conn = new NpgsqlConnection(Server))
            {
                conn.Open();
                new NpgsqlCommand("CREATE DATABASE " + name, conn).ExecuteNonQuery();
            }
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(Server) { Database = name, Pooling = false };
            Environment.SetEnvironmentVariable("MP2003_CONNECTION", builder.ConnectionString);
            using (Stream schema = typeof(Services.Session).Assembly.GetManifestResourceStream("QuaneRen.MP2003.Documents.Schema.mp2003.sql"))
                Sql(new StreamReader(schema).ReadToEnd());
            Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));
        }

        /// <summary>Runs SQL on this class's database; args bind to $1, $2, ...</summary>
        public object Sql(string sql, params object[] args)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(Environment.GetEnvironmentVariable("MP2003_CONNECTION")))
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
                foreach (object arg in args)
                    cmd.Parameters.Add(new NpgsqlParameter { Value = arg ?? DBNull.Value });
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MP2003_CONNECTION", Server);
            using (NpgsqlConnection conn = new NpgsqlConnection(Server))
            {
                conn.Open();
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + name + " WITH (FORCE)", conn).ExecuteNonQuery();
            }
        }
    }
}
