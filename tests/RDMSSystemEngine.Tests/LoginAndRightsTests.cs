/*
 * Exercises Utilities.DoLogin and the static CurrentUser state it fills. Failed logins leave no
 * user, and a good one sets the name and companies. Every attempt is audited, and rights per
 * document type come from user_2_docGroups rows. Other tests share the database, so audit queries
 * filter by user name.
 */
using System.Linq;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    [Collection("Database")]
    public class LoginAndRightsTests
    {
        [Fact]
        public void LoginChecksThePasswordAndWritesItsAuditRow()
        {
            var company = DatabaseFixture.Add(new company { name = "Login company" });
            // A company ana is not linked to, so her AssignedCompanies can be seen to hold only
            // her company_id.
            DatabaseFixture.Add(new company { name = "Other company" });
            // The password is stored as GetMd5Hash output, and a login with the plain "pa55"
            // succeeds against it.
            DatabaseFixture.Add(new user { user_name = "ana", password = Utilities.GetMd5Hash("pa55"), first_name = "Ana", last_name = "Pop", company_id = company.id });

            Assert.Equal(false, Utilities.DoLogin("ana", "wrong"));
            Assert.Equal(false, Utilities.DoLogin("nobody", "pa55"));
            // After a wrong password and an unknown name, no user is set.
            Assert.Null(CurrentUser.FullUserName);

            Assert.Equal(true, Utilities.DoLogin("ana", "pa55"));
            Assert.Equal("Ana Pop", CurrentUser.FullUserName);
            Assert.Equal(new[] { "Login company" }, CurrentUser.AssignedCompanies.Select(p => p.name));

            // ana's rows come first, then the unknown name's, giving the order InvalidSignIn,
            // SignIn, InvalidSignIn; a name with no user row is still audited under the name
            // typed.
            var rows = DatabaseFixture.AuditRowsAbout("ana").Concat(DatabaseFixture.AuditRowsAbout("nobody")).ToList();
            Assert.All(rows, p => Assert.Equal((long)Enums.AuditOperationOn.AdminAppLogin, p.operation_on));
            Assert.Equal(new long[] { (long)Enums.AuditOperationTypes.InvalidSignIn, (long)Enums.AuditOperationTypes.SignIn, (long)Enums.AuditOperationTypes.InvalidSignIn },
                rows.Select(p => p.operation_type.Value));

            // The shipped super admin sees every company.
            Assert.Equal(true, Utilities.DoLogin("admin", "admin"));
            Assert.True(CurrentUser.IsSuperAdmin);
            // The super admin's list equals the whole companies table, including companies that
            // other tests added.
            Assert.Equal(Global.RdmsContext.companies.Count(), CurrentUser.AssignedCompanies.Count);
        }

        [Fact]
        public void RightsComeFromTheUsersRowsForTheDocumentType()
        {
            var group = DatabaseFixture.Add(new usergroup { name = "Editors" });
            // Linking the group to operation 1 makes it the only entry in UserMainOperationsList.
            DatabaseFixture.Add(new usergroup2usergrop { UserGroup_id = group.id, UserGroupOperations_id = 1 });
            var reader = DatabaseFixture.Add(new user { user_name = "ion", password = Utilities.GetMd5Hash("x"), first_name = "Ion", admin = true, user_group_id = group.id });
            var contracts = DatabaseFixture.Add(new documenttype { name = "Contracts" });
            var invoices = DatabaseFixture.Add(new documenttype { name = "Invoices" });
            // Roles 1 and 3 on Contracts give read and update but not create or delete; role 2
            // alone on Invoices gives create but not read.
            foreach (long operation in new long[] { 1, 3 })
                DatabaseFixture.Add(new user_2_docGroups { user_id = reader.id, documentType_is = contracts.id, role_id = operation });
            DatabaseFixture.Add(new user_2_docGroups { user_id = reader.id, documentType_is = invoices.id, role_id = 2 });

            Assert.Equal(true, Utilities.DoLogin("ion", "x"));

            Assert.True(CurrentUser.HasReadRightFor(contracts));
            Assert.False(CurrentUser.HasCreateRightFor(contracts));
            Assert.True(CurrentUser.HasUpdateRightFor(contracts));
            Assert.False(CurrentUser.HasDeleteRightFor(contracts));
            Assert.False(CurrentUser.HasReadRightFor(invoices));
            Assert.True(CurrentUser.HasCreateRightFor(invoices));
            Assert.Equal(new long[] { 1 }, CurrentUser.UserMainOperationsList.Select(p => p.id));
            // The admin flag on the user row sets IsAdmin.
            Assert.True(CurrentUser.IsAdmin);

            // LogOff clears the admin flag and the per-type rights, so checks against Contracts
            // turn false.
            CurrentUser.LogOff();
            Assert.False(CurrentUser.IsAdmin);
            Assert.False(CurrentUser.HasReadRightFor(contracts));
        }
    }
}
