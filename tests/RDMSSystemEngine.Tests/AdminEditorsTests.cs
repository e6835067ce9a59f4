/*
 * Runs the DbMethods writes that the admin editors use against the test database, and checks them
 * through the shared context, DbMap and a second Model1Container. The Database collection runs
 * these tests one at a time with the other database tests, since they share the logged-in user,
 * the context and the audit queue.
 */
using System.Collections.Generic;
using System.Linq;
using RDMSSystemEngine.Classes;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    /// <summary>
    /// The writes of the admin program's editors, called the way the editors call them.
    /// </summary>
    [Collection("Database")]
    public class AdminEditorsTests
    {
        public AdminEditorsTests()
        {
            // xUnit builds a new instance for every test, so each test starts logged in as admin.
            Assert.Equal(true, Utilities.DoLogin("admin", "admin"));
        }

        [Fact]
        public void CompanyKeepsItsStorageAndEncryptedCredentials()
        {
            var company = new company { name = "Storage company" };
            Assert.Equal(true, DbMethods.AddCompany(company, Enums.FileMode.Network, "/srv/documents"));
            // DbMap.Company already lists the new company after the save.
            Assert.Contains(DbMap.Company, p => p.id == company.id);

            string folder = null;
            Assert.Equal(Enums.FileMode.Network, DbMethods.GetStorageMode(ref folder, company));
            Assert.Equal("/srv/documents", folder);

            company.name = "Storage company renamed";
            Assert.Equal(true, DbMethods.UpdateCompany(company, Enums.FileMode.Local, "/srv/other"));
            Assert.Equal(Enums.FileMode.Local, DbMethods.GetStorageMode(ref folder, company));
            Assert.Equal("/srv/other", folder);
            // A second container reads the database itself, so this proves that MarkModified made
            // the rename reach it.
            using (var fresh = new Model1Container(true))
                Assert.Equal("Storage company renamed", fresh.companies.Single(p => p.id == company.id).name);

            DbMethods.SetNetworkCredentials(company.id, "john", SecuredString.Encrypt("first", "<encryption-key>"));
            DbMethods.SetNetworkCredentials(company.id, "jane", SecuredString.Encrypt("second", "<encryption-key>"));
            var credentials = Global.RdmsContext.companysettings.Where(p => p.company_id == company.id && p.label.StartsWith("Network")).ToList();
            // Two rows, not four: the second call updated the labels the first call added.
            Assert.Equal(2, credentials.Count);
            Assert.Equal("jane", credentials.Single(p => p.label == "NetworkUser").value);
            var password = credentials.Single(p => p.label == "NetworkPassword").value;
            Assert.NotEqual("second", password);
            Assert.Equal("second", SecuredString.Decrypt(password, "<encryption-key>"));

            // The rename added no Create row, so exactly one remains for this company.
            Assert.Single(DatabaseFixture.AuditRowsAbout("Storage company"), p => p.operation_type == (long)Enums.AuditOperationTypes.Create);

            // A company without settings gets Network, and folder, still holding the earlier path,
            // is reset to null.
            Assert.Equal(Enums.FileMode.Network, DbMethods.GetStorageMode(ref folder, DatabaseFixture.Add(new company { name = "Never set" })));
            Assert.Null(folder);
        }

        [Fact]
        public void LevelInsertedBetweenTwoRenumbersEveryLevel()
        {
            Assert.Equal(true, DbMethods.UpdateLevels(new List<classificationlevel>
            {
                new classificationlevel { name = "Public", lvl_nr = 1 },
                new classificationlevel { name = "Secret", lvl_nr = 2 },
            }));

            // As LevelInfo saves a new level placed after "Public".
            var levels = DbMap.Classificationlevels.OrderBy(p => p.lvl_nr).ToList();
            // Inserted at index 1 and renumbered from 1, the list becomes Public 1, Internal 2,
            // Secret 3, with Internal the only entry whose id is 0.
            levels.Insert(1, new classificationlevel { name = "Internal" });
            for (int i = 0; i < levels.Count(); i++)
                levels[i].lvl_nr = (byte)(i + 1);
            Assert.Equal(true, DbMethods.UpdateLevels(levels));

            using (var fresh = new Model1Container(true))
                Assert.Equal(new[] { "Public 1", "Internal 2", "Secret 3" },
                    fresh.classificationlevels.OrderBy(p => p.lvl_nr).ToList().Select(p => p.name + " " + p.lvl_nr));
            // The inserted level gets exactly one audit row, while the renumbered levels add none
            // for it.
            Assert.Single(DatabaseFixture.AuditRowsAbout("Internal"));
        }

        [Fact]
        public void DocumentTypeRenameWritesAnUpdateRowAfterTheSave()
        {
            var record = new documenttype { name = "Offers" };
            Assert.Equal(true, DbMethods.AddUpdateDeleteDocType(record, true));
            Assert.True(record.id > 0 && record.created > 0);

            // As DocTypeInfo writes it once the type is saved.
            record.name = "Quotes";
            Assert.Equal(true, DbMethods.AddUpdateDeleteDocType(record, false));
            Assert.NotNull(record.updated);
            // applyChanges: true stores the Update row at once instead of leaving it queued.
            AuditManager.AddAuditEntry(Enums.AuditOperationOn.DocumentTypes, Enums.AuditOperationTypes.Update, 0, 0, 0, "Offers", "Offers", "Quotes", applyChanges: true);

            var rows = DatabaseFixture.AuditRowsAbout("Offers");
            // Rows come back in the order they were written, Create then Update.
            Assert.Equal(new long?[] { (long)Enums.AuditOperationTypes.Create, (long)Enums.AuditOperationTypes.Update }, rows.Select(p => p.operation_type));
            Assert.Equal("Quotes", rows[1].new_value);
            // The audit queue is empty again after both saves and the direct write.
            Assert.False(AuditManager.Any());
        }
    }
}
