using System;
using Dapper;
using Npgsql;
using P7DataCenter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cadelio.Tests
{
    /// <summary>
    /// Gives each test a new, empty base on the PostgreSQL server that CADELIO_TEST_DB names.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        private static readonly string Server = Environment.GetEnvironmentVariable("CADELIO_TEST_DB")
            ?? "Host=localhost;Username=cadelio;Password=cadelio;Database=postgres";
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the name needs no quoting.
        /// </summary>
        private readonly string database = "cadelio_test_" + Guid.NewGuid().ToString("N");

        protected DatabaseTest()
        {
            using (var conn = new NpgsqlConnection(Server))
            {
                conn.Execute("create database " + database);
            }
            // ConnectionString is static and each test repoints it. That is why test
            // parallelization is disabled for the assembly.
            PodosatDataProvider.ConnectionString = new NpgsqlConnectionStringBuilder(Server) { Database = database }.ConnectionString;
        }

        /// <summary>
        /// Runs SQL on the test base, for the rows that other modules of the product write.
        /// </summary>
        protected void Sql(string sql, object param = null)
        {
            // A provider call comes first, so the base is set up before raw SQL runs against its
            // tables.
            PodosatDataProvider.GetAvailableLanguages();
            using (var conn = new NpgsqlConnection(PodosatDataProvider.ConnectionString))
            {
                conn.Execute(sql, param);
            }
        }

        public void Dispose()
        {
            // This drops pooled connections to the test base before it is removed.
            NpgsqlConnection.ClearAllPools();
            using (var conn = new NpgsqlConnection(Server))
            {
                // "with (force)" ends any session still connected, which would otherwise make the
                // drop fail.
                conn.Execute("drop database " + database + " with (force)");
            }
        }
    }
}
