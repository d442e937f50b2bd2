using System;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Globals.UserPermission;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>J1 sessions and settings, J2 permissions, ID allocation.</summary>
    public class SessionTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public SessionTests(DatabaseFixture db)
        {
            this.db = db;
            db.Sql("DELETE FROM MDSCFG; DELETE FROM MDSDOCMANAGERCFG");
        }

        [Fact]
        public void SystemSessionReadsDefaultCurrency()
        {
            Session session = new Session(true, true);
            Assert.True(session.CurUser.IsSystemUser);
            Assert.Equal("грн", session.EnviromentSettings.CurrencyName);
            Assert.True(session.EnviromentSettings.SupportAllSArea);
            session.Close();
        }

        [Fact]
        public void UserSessionReadsStoredSettings()
        {
            db.Sql("INSERT INTO MDSCFG VALUES ('SAREALIST', '10; 99;11'), ('SYSTEMID', '7')");
            db.Sql("INSERT INTO MDSDOCMANAGERCFG VALUES ('CURRENCYNAME', ' USD '), ('USEMDSDOCPREFIX', '1'), ('MDSDOCPREFIX', 'AB')");
            Session session = new Session(1);
            EnviromentSettings settings = session.EnviromentSettings;
            Assert.Equal("Admin", session.CurUser.FullName);
            Assert.Equal("USD", settings.CurrencyName);
            Assert.Equal(7, settings.SystemID);
            Assert.True(settings.OverrideDocNumPrefix);
            Assert.Equal("AB", settings.DocNumPrefix);
            // Area 99 does not exist and is skipped.
            Assert.Equal(new[] { 10, 11 }, Array.ConvertAll(settings.SAreaList, a => a.SAreaID));
            Assert.False(settings.SupportAllSArea);
        }

        [Theory]
        [InlineData(" ")]
        [InlineData("10;0;11")]
        public void BlankOrZeroAreaSettingMeansAllAreas(string value)
        {
            db.Sql("INSERT INTO MDSCFG VALUES ('SAREALIST', $1)", value);
            SArea[] areas = new Session(1).EnviromentSettings.SAreaList;
            Assert.True(Assert.Single(areas).IsZeroSArea);
        }

        [Fact]
        public void UnknownUserIsRefused()
        {
            Assert.Throws<NotFoundException>(() => new Session(42));
        }

        [Fact]
        public void NextIdSurvivesRollback()
        {
            Session session = new Session(1);
            int first = DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", session);
            session.BeginTransaction();
            int second = DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", session);
            session.Rollback();
            Assert.True(second > first);
            Assert.True(DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", session) > second);
            int[] batch = DomainDocumentHelper.GetNextID("LOCALDOC", "DOCID", 3, session);
            Assert.Equal(new[] { batch[0], batch[0] + 1, batch[0] + 2 }, batch);
        }

        [Fact]
        public void DemandPermissionAllowsAndRefuses()
        {
            new Session(true, true).DemandPermission(PermissionObject.Invoice, Permission.Create);
            Session admin = new Session(1);
            admin.DemandPermission(PermissionObject.Invoice, Permission.Create);
            admin.DemandPermission(Firm.Load(1, admin), PermissionObject.Invoice, Permission.Create);
            foreach (int userID in new[] { 2, 3, 5 })
            {
                PermissionException e = Assert.Throws<PermissionException>(() => new Session(userID).DemandPermission(PermissionObject.Invoice, Permission.Create));
                Assert.Contains("Create", e.Message);
            }
            // User 4 works in area 20 only, which firm 1 does not have.
            Session areaUser = new Session(4);
            areaUser.DemandPermission(Firm.Load(2, areaUser), PermissionObject.Invoice, Permission.Create);
            Assert.Throws<PermissionException>(() => areaUser.DemandPermission(Firm.Load(1, areaUser), PermissionObject.Invoice, Permission.Create));
        }
    }
}
