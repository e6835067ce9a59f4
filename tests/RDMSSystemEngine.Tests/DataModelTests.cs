/*
 * Checks that the entity model matches the schema the fixture builds, and that database settings
 * saved through Global come back decrypted once the static fields are cleared.
 */
using System.Collections;
using System.Linq;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    [Collection("Database")]
    public class DataModelTests
    {
        [Fact]
        public void EveryDbSetReadsFromTheShippedSchema()
        {
            using (var context = new Model1Container(true))
            {
                // Every public property whose type name starts with DbSet is read through
                // reflection, and ToList forces a query on each, so a table or column the schema
                // lacks fails here.
                foreach (var set in typeof(Model1Container).GetProperties().Where(p => p.PropertyType.Name.StartsWith("DbSet")))
                {
                    var rows = ((IEnumerable)set.GetValue(context)).Cast<object>().ToList();
                    Assert.NotNull(rows);
                }
                // The schema as built holds exactly four usergroupoperations rows, ids 1 to 4;
                // LoginAndRightsTests links a group to id 1.
                Assert.Equal(new long[] { 1, 2, 3, 4 }, context.usergroupoperations.Select(p => p.id).OrderBy(p => p).ToArray());
            }
        }

        [Fact]
        public void SavedDatabaseConfigurationReadsBackDecrypted()
        {
            Assert.True(Global.SaveDbConfiguration("dbhost", "rdms", "dbuser", "secret", "5432", "", null, "licensehost", "27000"));
            // The stored setting differs from the plain password, so it was transformed before it
            // was saved.
            Assert.NotEqual("secret", Properties.Settings.Default.DBPassword);

            // Cleared values are read again from the saved, encrypted settings.
            Global.DBserver = Global.DBdatabase = Global.DBuid = Global.DBpassword = Global.DBport = null;
            Global.NeoDb = Global.NeoPort = Global.LicenseServerAddress = Global.LicenseServerPort = null;

            Assert.Equal(new[] { "dbhost", "rdms", "dbuser", "secret", "5432", "licensehost", "27000" },
                new[] { Global.DBserver, Global.DBdatabase, Global.DBuid, Global.DBpassword, Global.DBport, Global.LicenseServerAddress, Global.LicenseServerPort });
            // NeoUrl is built from the reread server name with port 7474 and path /db/data,
            // although the Neo fields were cleared.
            Assert.Equal("http://dbhost:7474/db/data", Global.NeoUrl);
        }
    }
}
