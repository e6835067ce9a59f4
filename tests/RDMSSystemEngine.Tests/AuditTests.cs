/*
 * Writes audit entries through AuditManager and queries them with GetAuditEvents by day, company,
 * branch, user and further filters. It also checks the Romanian sentence and date text that
 * AuditResult builds from a single row. Rows from other tests share the table, so each check picks
 * out its own rows by their text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RDMSSystemEngine.Classes;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    /// <summary>
    /// Shares the Database collection with AdminEditorsTests, so the two classes never run at the
    /// same time.
    /// </summary>
    [Collection("Database")]
    public class AuditTests
    {
        [Fact]
        public void WrittenEntriesAreFoundByDayCompanyBranchUserAndMode()
        {
            Assert.Equal(true, Utilities.DoLogin("admin", "admin"));
            // Two companies with one branch each let the company and branch filters be told apart.
            var north = DatabaseFixture.Add(new company { name = "North" });
            var south = DatabaseFixture.Add(new company { name = "South" });
            var northBranch = DatabaseFixture.Add(new companybranch { name = "North HQ", company_id = north.id });
            var southBranch = DatabaseFixture.Add(new companybranch { name = "South HQ", company_id = south.id });

            AuditManager.AddAuditEntry(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Update, north.id, northBranch.id, 0, "north row", "a", "b");
            AuditManager.AddAuditEntry(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Update, south.id, southBranch.id, 0, "south row", "a", "b");
            // Old and new value are both "a"; the check below shows that such an entry is not
            // stored.
            AuditManager.AddAuditEntry(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Update, north.id, northBranch.id, 0, "unchanged row", "a", "a");
            Assert.True(AuditManager.ApplyChanges());
            Assert.Empty(DatabaseFixture.AuditRowsAbout("unchanged row"));

            // Keeps only this test's " row" entries and the admin login row, deduplicated, sorted
            // and joined with commas, so rows of other tests do not change the result.
            Func<List<AuditResult>, string> names = found => string.Join(",", found.Select(p => p.OperationOnProperty).Where(p => p.EndsWith(" row") || p == "admin").Distinct().OrderBy(p => p));
            var today = DateTime.Today;
            var adminId = CurrentUser.UserInfo.id;

            // The first two arguments bound the day range: today to today returns both written
            // rows, and the two days before return none.
            Assert.Equal("north row,south row", names(AuditManager.GetAuditEvents(today, today, null, null, null)));
            Assert.Equal("", names(AuditManager.GetAuditEvents(today.AddDays(-2), today.AddDays(-1), null, null, null)));
            Assert.Equal("north row", names(AuditManager.GetAuditEvents(today, today, north.id, null, null)));
            // Filtering by the south branch alone finds only the south row.
            Assert.Equal("south row", names(AuditManager.GetAuditEvents(today, today, null, southBranch.id, null)));
            Assert.Equal("north row,south row", names(AuditManager.GetAuditEvents(today, today, null, null, adminId)));
            // A user id that wrote none of these rows matches none of them.
            Assert.Equal("", names(AuditManager.GetAuditEvents(today, today, null, null, adminId + 1000)));
            // With the sixth argument true, only the admin login row is left and none of the
            // written rows.
            Assert.Equal("admin", names(AuditManager.GetAuditEvents(today, today, north.id, null, adminId, true)));

            // The row carries the names looked up from its company, branch and user ids.
            var row = AuditManager.GetAuditEvents(today, today, north.id, northBranch.id, null).Single(p => p.OperationOnProperty == "north row");
            Assert.Equal("North", row.CompanyName);
            Assert.Equal("North HQ", row.BranchName);
            Assert.Equal("Administrator", row.UserName);

            // The 77 passed to AddAuditEntry is what the seventh GetAuditEvents argument matches;
            // the final true writes the entry at once.
            AuditManager.AddAuditEntry(Enums.AuditOperationOn.Documents, Enums.AuditOperationTypes.Update, north.id, northBranch.id, 77, "document row", "a", "b", null, true);
            Assert.Equal("document row", names(AuditManager.GetAuditEvents(today, today, null, null, null, false, 77)));
        }

        [Fact]
        public void RowRefusedByTheDatabaseDoesNotFailLaterSaves()
        {
            Assert.Equal(true, Utilities.DoLogin("admin", "admin"));
            // A SQLite trigger aborts any audit insert whose operation_detail is 'refused', so the
            // database rejects exactly that row.
            Global.RdmsContext.Database.ExecuteSqlCommand("CREATE TRIGGER refuse BEFORE INSERT ON audit WHEN NEW.operation_detail = 'refused' BEGIN SELECT RAISE(ABORT, 'refused'); END");
            AuditManager.AddAuditEntry(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Create, 0, 0, 0, "refused row", null, null, "refused");
            // ApplyChanges reports the refusal as false; RemoveCurrentEntries then drops the
            // queued entries, so the next write does not retry the refused row.
            Assert.False(AuditManager.ApplyChanges());
            AuditManager.RemoveCurrentEntries();

            // Written while the trigger still exists, this row passes because its detail is null.
            AuditManager.AddAuditEntry(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Create, 0, 0, 0, "later row", null, null, null, true);
            Global.RdmsContext.Database.ExecuteSqlCommand("DROP TRIGGER refuse");
            Assert.Single(DatabaseFixture.AuditRowsAbout("later row"));
            Assert.Empty(DatabaseFixture.AuditRowsAbout("refused row"));
        }

        /// <summary>
        /// Each case builds one audit row and compares its sentence and date text; the last case
        /// uses values outside both enums and expects their numbers in the sentence.
        /// </summary>
        [Theory]
        [InlineData(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Create, null, null, "A Creat Compania \"Acme\"")]
        [InlineData(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Update, "Acme Ltd", "Cluj", "A Modificat Compania \"Acme\" (Denumire nouă: \"Acme Ltd\")  din  \"Cluj\"")]
        [InlineData(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Create, null, "Cluj (RO)", "A Creat Compania \"Acme\" în  Cluj (RO)")]
        [InlineData(Enums.AuditOperationOn.AdminAppLogin, Enums.AuditOperationTypes.SignIn, null, null, "Autentificare Utilizator \"Acme\" în RRalleLia Administrator")]
        [InlineData(Enums.AuditOperationOn.Documents, Enums.AuditOperationTypes.WorkFlowStepDone, null, "Review", "A finalizat pasul \"Acme\" pentru Documentul \"Review\"")]
        [InlineData(Enums.AuditOperationOn.Documents, Enums.AuditOperationTypes.Archive, null, "ok", "A Arhivat Documentul \"Acme\" (ok)")]
        [InlineData((Enums.AuditOperationOn)99, (Enums.AuditOperationTypes)99, null, null, "A 99 Altele \"Acme\"")]
        public void AuditResultDescribesTheOperationInRomanian(Enums.AuditOperationOn on, Enums.AuditOperationTypes type, string newValue, string detail, string sentence)
        {
            // The timestamp comes from Time.ToUnixTimestamp, which reads the unspecified-kind time
            // as local, so the check expects that same wall-clock time back.
            var result = new AuditResult(new audit
            {
                operation_on = (long)on,
                operation_type = (long)type,
                operation_on_property = "Acme",
                new_value = newValue,
                operation_detail = detail,
                timestamp = Time.ToUnixTimestamp(new DateTime(2024, 3, 5, 14, 30, 0))
            });

            Assert.Equal(sentence, result.OperationFullDescription);
            Assert.Equal("05.03.2024 14:30", result.DateString);
        }
    }
}
