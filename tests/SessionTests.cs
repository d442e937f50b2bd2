/*
 * Checks how opening a session reads the environment settings from MDSCFG and MDSDOCMANAGERCFG.
 * The constructor empties both tables, so each test sees only the rows it inserts. Other tests
 * check that GetNextID keeps handing out higher IDs even across a rollback, and that
 * DemandPermission passes for user 1 and throws for user 5.
 */
using System;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Globals.UserPermission;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>Sessions and environment settings, DemandPermission, ID allocation.</summary>
    public class SessionTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public SessionTests(DatabaseFixture db)
        {
            this.db = db;
            // Runs before each test, so settings inserted by one test never reach another.
            db.Sql("DELETE FROM MDSCFG; DELETE FROM MDSDOCMANAGERCFG");
        }

        [Fact]
        public void SystemSessionReadsDefaults()
        {
            // With no user number, Open gives the system user; a NULL SYSTEMID is read as 0.
            db.Sql("INSERT INTO MDSCFG VALUES ('SYSTEMID', NULL)");
            Session session = Open();
            Assert.True(session.CurUser.IsSystemUser);
            // No CURRENCYNAME row is stored, so this is the default currency name.
            Assert.Equal("грн", session.EnviromentSettings.CurrencyName);
            Assert.True(session.EnviromentSettings.SupportAllSArea);
            Assert.Equal(0, session.EnviromentSettings.SystemID);
        }

        [Fact]
        public void UserSessionReadsStoredSettings()
        {
            // The area list is separated by semicolons and may contain spaces.
            db.Sql("INSERT INTO MDSCFG VALUES ('SAREALIST', '10; 99;11'), ('SYSTEMID', '7')");
            db.Sql("INSERT INTO MDSDOCMANAGERCFG VALUES ('CURRENCYNAME', ' USD '), ('USEMDSDOCPREFIX', '1'), ('MDSDOCPREFIX', 'AB')");
            Session session = Open(1);
            EnviromentSettings settings = session.EnviromentSettings;
            Assert.Equal("Admin", session.CurUser.FullName);
            // The stored currency name is trimmed.
            Assert.Equal("USD", settings.CurrencyName);
            Assert.Equal(7, settings.SystemID);
            Assert.True(settings.OverrideDocNumPrefix);
            Assert.Equal("AB", settings.DocNumPrefix);
            // Area 99 does not exist and is skipped.
            Assert.Equal(new[] { 10, 11 }, Array.ConvertAll(settings.SAreaList, a => a.SAreaID));
            // An explicit area list turns off support for all areas.
            Assert.False(settings.SupportAllSArea);
        }

        [Theory]
        [InlineData(" ")]
        [InlineData("10;0;11")]
        public void BlankOrZeroAreaSettingMeansAllAreas(string value)
        {
            // A blank value, or a list containing 0, yields one zero area instead of the listed
            // ones.
            db.Sql("INSERT INTO MDSCFG VALUES ('SAREALIST', $1)", value);
            SArea[] areas = Open(1).EnviromentSettings.SAreaList;
            Assert.True(Assert.Single(areas).IsZeroSArea);
        }

        [Fact]
        public void NextIdSurvivesRollback()
        {
            Session session = Open(1);
            int first = DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", session);
            session.BeginTransaction();
            // The ID taken inside the transaction is higher than the first one, and the rollback
            // does not give it back: the next ID is higher again.
            int second = DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", session);
            session.Rollback();
            Assert.True(second > first);
            Assert.True(DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", session) > second);
            // A batch request returns consecutive IDs.
            int[] batch = DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", 3, session);
            Assert.Equal(new[] { batch[0], batch[0] + 1, batch[0] + 2 }, batch);
        }

        [Fact]
        public void DemandPermissionAllowsAndRefuses()
        {
            Session admin = Open(1), noRights = Open(5);
            admin.DemandPermission(PermissionObject.Invoice, Permission.Create);
            PermissionException e = Assert.Throws<PermissionException>(() => noRights.DemandPermission(PermissionObject.Invoice, Permission.Create));
            // The refusal message names the Create right.
            Assert.Contains("Create", e.Message);
            // The overload that takes a firm is checked the same way.
            admin.DemandPermission(Firm.Load(1, admin), PermissionObject.Invoice, Permission.Create);
            Assert.Throws<PermissionException>(() => noRights.DemandPermission(Firm.Load(1, noRights), PermissionObject.Invoice, Permission.Create));
        }
    }
}
