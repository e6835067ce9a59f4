using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using RDMSSystemEngine;
using Xunit;

// The engine keeps its user, audit queue and database context in static fields: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RDMSSystemEngine.Tests
{
    /// <summary>
    /// Makes dmsdata.sqlite beside the tests from the shipped dmsdata.sql, as the README says.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var database = Path.Combine(dir, "dmsdata.sqlite");
            File.Delete(database);
            using (var connection = new SQLiteConnection("Data Source=" + database))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(Path.Combine(dir, "dmsdata.sql"));
                command.ExecuteNonQuery();
            }
        }

        public static T Add<T>(T entity) where T : class
        {
            Global.RdmsContext.Set<T>().Add(entity);
            Global.RdmsContext.SaveChanges();
            return entity;
        }

        /// <summary>
        /// The audit rows written so far about the given name.
        /// </summary>
        public static audit[] AuditRowsAbout(string operationOnProperty)
        {
            return Global.RdmsContext.audits.Where(p => p.operation_on_property == operationOnProperty).ToArray();
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
