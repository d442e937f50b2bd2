/*
 * Tests the article catalogue: finding packs with quantities by barcode (both direct barcodes and
 * weight templates), whether packs and groups are alive, pack prices by price level with a
 * fallback level, group tree checks for missing ancestors and rings, and the shared unknown pack,
 * group and article. The constructor adds pack 1000 and a barcode row for it before opening a
 * session for user 1. All other data comes from the class database's seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>Article catalogue: packs, prices, barcodes and templates, groups.</summary>
    public class CatalogueTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        private readonly Session session;

        public CatalogueTests(DatabaseFixture db)
        {
            // Pack 1000: a weighed cheese pack bound to no template, sharing the barcode of pack 1.
            db.Sql("INSERT INTO PACK VALUES (1000, 2, NULL, NULL, NULL, 2, NULL, 'Cheese 1kg', 1, 3, 2, 30, 0, 0, 0) ON CONFLICT DO NOTHING");
            // This row gives pack 1000 the same barcode as pack 1, so a direct lookup of that
            // barcode must return both packs.
            db.Sql("INSERT INTO EXBARC VALUES (1000, '4820000000011', 0, 0) ON CONFLICT DO NOTHING");
            session = Open(1);
        }

        [Fact]
        public void WeightBarcodeFindsPackOfTemplate()
        {
            // '21', article code 00123, 01250 grams, check digit: pack 2 with 1.250, pack 1000 is not bound to the template.
            KeyValuePair<Pack, Quantity> found = Assert.Single(Pack.FindQuantityByBarcode("2100123012505", session));
            Assert.Equal(2, found.Key.PackID);
            // The amount is 1250 and prints as "1.250", so a weighed quantity is shown with three
            // decimals.
            Assert.Equal(1250, found.Value.Amount);
            Assert.Equal("1.250", found.Value.ToString());
            // Changing the leading digits so that no template fits finds nothing.
            Assert.Empty(Pack.FindQuantityByBarcode("9900123012505", session));
            // A code too short for the template finds nothing either.
            Assert.Empty(Pack.FindQuantityByBarcode("21001230125", session));
        }

        [Fact]
        public void DirectBarcodeGivesOneOfEachLivePack()
        {
            // Surrounding spaces and the line break are ignored. The result lists pack 1, then
            // pack 1000.
            KeyValuePair<Pack, Quantity>[] found = Pack.FindQuantityByBarcode(" 4820000000011\r\n", session);
            Assert.Equal(new[] { 1, 1000 }, found.Select(f => f.Key.PackID));
            // One piece of pack 1 and one kilogram of pack 1000.
            Assert.Equal(new[] { "1", "1.000" }, found.Select(f => f.Value.ToString()));
            // Pack 3 belongs to a deleted article, and no template fits its barcode.
            Assert.Empty(Pack.FindQuantityByBarcode("4820000000035", session));
        }

        [Fact]
        public void PackExistsOnlyWhileItsArticleLives()
        {
            Pack milk = Pack.Load(1, session);
            // Pack 1 has two barcodes of its own; pack 2 is found only through the weight template
            // and has none.
            Assert.Equal(2, milk.LoadBarcodes().Length);
            Assert.Empty(Pack.Load(2, session).LoadBarcodes());
            Assert.True(Pack.IsAlive(1, session));
            // Pack 3's article is deleted and pack 99 does not exist; both count as not alive.
            Assert.False(Pack.IsAlive(3, session));
            Assert.False(Pack.IsAlive(99, session));
            // FindByID returns null for both kinds, while Load throws NotFoundException naming the
            // pack id.
            Assert.Null(Pack.FindByID(3, session));
            Assert.Null(Pack.FindByID(99, session));
            NotFoundException e = Assert.Throws<NotFoundException>(() => Pack.Load(3, session));
            Assert.Equal(string.Format(CultureStrings.PackNotFound, 3), e.Message);
        }

        [Fact]
        public void UnknownPackIsSharedAndAlive()
        {
            Pack unknown = Pack.CreateUnknownPack(session);
            Assert.True(unknown.IsUnknown);
            // A session opened separately receives the very same unknown pack instance.
            Assert.Same(unknown, Pack.CreateUnknownPack(Open()));
            Assert.Equal(DocumentHelper.UnknownID, unknown.Art.ArtID);
            Assert.True(Pack.IsAlive(DocumentHelper.UnknownID, session));
        }

        [Fact]
        public void PricesByLevelWithFallback()
        {
            Pack milk = Pack.Load(1, session);
            PrcLevel retail = PrcLevel.Load(1, session), wholesale = PrcLevel.Load(2, session);
            // Retail price 12.00 is read through a level object; minimum price 10.00 is read
            // through the level id.
            Assert.Equal(12.00m, milk.LoadPackPrice(retail).Value.Amount);
            Assert.Equal(10.00m, milk.LoadPackMinPrice(1).Value.Amount);
            // Pack 1 has no wholesale price or wholesale minimum price, so both come back null.
            Assert.Null(milk.LoadPackPrice(2));
            Assert.Null(milk.LoadPackMinPrice(wholesale));
            // With wholesale missing, the second level is used instead, giving the retail 12.00.
            Assert.Equal(12.00m, milk.LoadPackPrice(wholesale, retail).Value.Amount);
            Assert.Equal(150.00m, Pack.Load(2, session).LoadPackPrice(wholesale, retail).Value.Amount);
            // Falling back to the same missing level, or to no level, still gives null.
            Assert.Null(milk.LoadPackPrice(wholesale, wholesale));
            Assert.Null(milk.LoadPackPrice(wholesale, null));
            // With no first level, the result is a zero price rather than the fallback's 12.00.
            Assert.Equal(0m, milk.LoadPackPrice(null, retail).Value.Amount);
        }

        [Fact]
        public void GroupNeedsLiveAncestorsAndNoRing()
        {
            Assert.Equal(2, Grp.Find(2, session).GrpID);
            // Group 3 hangs under the missing group 99.
            Assert.Null(Grp.Find(3, session));
            // A group is alive only if its ancestors are too; Find returns null, while Load throws
            // NotFoundException naming the group.
            Assert.False(Grp.IsAlive(3, session));
            NotFoundException missing = Assert.Throws<NotFoundException>(() => Grp.Load(3, session));
            Assert.Equal(string.Format(CultureStrings.GrpNotFound, 3), missing.Message);
            Assert.Throws<NotFoundException>(() => Grp.Load(99, session));
            // Group 6 hangs under the ring 4 <-> 5.
            MPException ring = Assert.Throws<MPException>(() => Grp.Find(6, session));
            Assert.Equal(string.Format(CultureStrings.GrpRingRef, 4), ring.Message);
            // Loading a group inside the ring fails the same way.
            Assert.Throws<MPException>(() => Grp.Load(5, session));
        }

        [Fact]
        public void GroupTreeAndArticles()
        {
            // Food is the single root group and has no parent.
            Grp food = Assert.Single(Grp.LoadRootGrpList(session));
            Assert.Equal(1, food.GrpID);
            Assert.Null(food.ParentGrp);
            Grp dairy = Assert.Single(food.LoadChildGrpList());
            Assert.Equal("Dairy", dairy.GrpName);
            // The child's parent compares equal to the root object that listed it.
            Assert.True(dairy.ParentGrp == food);
            Assert.Empty(dairy.LoadChildGrpList());
            // Article 3 is deleted.
            Assert.Equal(new[] { 1, 2 }, dairy.LoadGrpArt().Select(a => a.ArtID));
            // Food holds no articles directly; Dairy's articles are not counted for it.
            Assert.Empty(food.LoadGrpArt());
        }

        [Fact]
        public void UnknownGroupHoldsTheUnknownArticle()
        {
            Grp unknown = Grp.CreateUnknownGrp(session);
            Assert.True(unknown.IsUnknown);
            Assert.True(Grp.IsAlive(DocumentHelper.UnknownID, session));
            Assert.Null(unknown.ParentGrp);
            Assert.Empty(unknown.LoadChildGrpList());
            // The unknown group's only article is the same instance that CreateUnknownArt returns.
            Assert.Same(Art.CreateUnknownArt(session), Assert.Single(unknown.LoadGrpArt()));
        }
    }
}
