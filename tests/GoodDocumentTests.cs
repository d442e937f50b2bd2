/*
 * Exercises goods documents through invoices and inventories against the fixture database: item
 * prices, sums and VAT follow each other, and document totals follow the items. Other tests cover
 * compressing lines, the expected-quantity difference check, replacing unknown items, resetting
 * prices from price levels, and the save, close and delete cycle. Every test works in one session
 * for user 1, opened in the constructor. Lines are built through Add, which gives each quantity
 * the type of its pack. The constructor adds article 1000 with two packs and no price, and the
 * inserts skip rows that already exist so they can run again for each test.
 */
using System;
using System.Linq;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>Goods-document items, totals, compress, unknown items and prices; saving, closing and deleting a goods document.</summary>
    public class GoodDocumentTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// Passed to Add as a pack ID to get a new unknown pack, and compared with PackID to spot
        /// unknown lines.
        /// </summary>
        private const int Unknown = DocumentHelper.UnknownID;
        private readonly DatabaseFixture db;
        private readonly Session session;

        /// <summary>
        /// Inserts article 1000 and its two packs with ON CONFLICT DO NOTHING, so running this
        /// again for every test adds no duplicates.
        /// </summary>
        public GoodDocumentTests(DatabaseFixture db)
        {
            this.db = db;
            // Article code 1000 has two packs without any price.
            db.Sql("INSERT INTO ART VALUES (1000, 2, 1000, 'Bread', 1, 0, 0) ON CONFLICT DO NOTHING;" +
                "INSERT INTO PACK VALUES (1000, 1000, NULL, NULL, NULL, 1, NULL, 'Bread', 1, 0, 1, 3, 1, 0, 0)," +
                " (1001, 1000, NULL, NULL, NULL, 1, NULL, 'Half bread', 1, 0, 1, 3, 0, 0, 0) ON CONFLICT DO NOTHING");
            session = Open(1);
        }

        /// <summary>
        /// Takes "1" for an invoice that uses VAT and "0" for one that does not, stored as the
        /// IsUseVAT header value.
        /// </summary>
        private Invoice NewInvoice(string useVAT)
        {
            return TestData.Filled<Invoice>(session, DocumentType.Invoice, DocumentHeaderKey.IsUseVAT, useVAT);
        }

        /// <summary>
        /// Puts the item into the document, then sets its quantity, and returns it so a caller can
        /// chain a price or sum setter.
        /// </summary>
        private GoodItem Add(GoodDocument doc, int packID, decimal quantity)
        {
            Pack pack = packID == Unknown ? Pack.CreateUnknownPack(session) : Pack.Load(packID, session);
            GoodItem item = doc.CreateDocumentItem(pack);
            doc.DocumentItems.Add(item);
            item.PackQuantity = Q(item, quantity);
            return item;
        }

        /// <summary>
        /// Builds the quantity from the item's own pack type and mask; a quantity of another type
        /// is refused, as SumsNeedAQuantityAndQuantitiesTheItemsType shows.
        /// </summary>
        private static Quantity Q(GoodItem item, decimal value)
        {
            return new Quantity(value, item.PackDType, item.QuantMask);
        }

        /// <summary>
        /// Compares only the amount of the Money value.
        /// </summary>
        private static void Equal(decimal expected, Money actual)
        {
            Assert.Equal(expected, actual.Amount);
        }

        [Fact]
        public void ItemFiguresFollowEachOtherAndTheDocumentTotals()
        {
            // Pack 1 carries a 20% uplift in this data, so a net price of 10 gives 12 gross, and 3
            // units give sums of 30 net and 36 gross.
            Invoice vat = NewInvoice("1");
            GoodItem milk = Add(vat, 1, 3);
            milk.Price = new Money(10m);
            Equal(12m, milk.PriceVAT);
            Equal(30m, milk.Sum);
            Equal(36m, milk.SumVAT);
            // Setting any one of the four figures recomputes the other three: gross price 24 gives
            // net 20 and a gross sum of 3 x 24 = 72.
            milk.PriceVAT = new Money(24m);
            Equal(20m, milk.Price);
            Equal(72m, milk.SumVAT);
            milk.Sum = new Money(90m);
            Equal(108m, milk.SumVAT);
            Equal(30m, milk.Price);
            Equal(36m, milk.PriceVAT);
            // A gross sum of 180 over 3 units gives a gross price of 60 and, less the 20%, a net
            // price of 50 and a net sum of 150.
            milk.SumVAT = new Money(180m);
            Equal(150m, milk.Sum);
            Equal(50m, milk.Price);
            Equal(60m, milk.PriceVAT);
            milk.Discount = new Money(12m);
            // The discount's VAT share (2) is added back to the net total.
            Equal(140m, milk.SumTotal);
            // The gross total is the gross sum less the whole discount: 180 - 12 = 168.
            Equal(168m, milk.SumTotalVAT);
            // Pack 2 at net 100 for 1.5 units adds a gross 1.5 x 120 = 180 to the document total.
            Add(vat, 2, 1.5m).Price = new Money(100m);
            Equal(168m + 180m, vat.SumTotalVAT);
            // Changing the quantity keeps the price of 50, so the sum becomes 6 x 50 = 300, and
            // the discount stays 12.
            milk.PackQuantity = Q(milk, 6);
            Equal(300m, milk.Sum);
            Equal(360m - 12m + 180m, vat.SumTotalVAT);

            // Without VAT the net and gross figures are the same.
            Invoice plain = NewInvoice("0");
            GoodItem item = Add(plain, 1, 3);
            item.Price = new Money(10m);
            Equal(10m, item.PriceVAT);
            Equal(30m, item.SumVAT);
            // A sum of 45 over 3 units gives a price of 15, with no VAT added on either side.
            item.SumVAT = new Money(45m);
            Equal(15m, item.Price);
            Equal(45m, plain.SumTotalVAT);
        }

        [Fact]
        public void SumsNeedAQuantityAndQuantitiesTheItemsType()
        {
            Invoice doc = NewInvoice("1");
            GoodItem item = doc.CreateDocumentItem(Pack.Load(1, session));
            doc.DocumentItems.Add(item);
            // A price is derived from a sum by dividing by the quantity, so a sum is refused while
            // the quantity is empty.
            Assert.Equal(CultureStrings.QuantityIsEmpty, Assert.Throws<DocumentException>(() => item.Sum = new Money(5m)).Message);
            Assert.Equal(CultureStrings.QuantityIsEmpty, Assert.Throws<DocumentException>(() => item.SumVAT = new Money(5m)).Message);
            item.Price = new Money(10m);
            // A zero sum is accepted even without a quantity, and it zeroes the price.
            item.Sum = new Money(0m);
            Equal(0m, item.Price);

            // This float quantity does not match the type of pack 1, so both quantity setters
            // refuse it, and the failed assignment leaves the quantity empty.
            Quantity weight = new Quantity(1.5m, Quantity.QuantityTypes.Float, Quantity.PartialTypes.Three);
            Assert.Equal(CultureStrings.InvalidQuantityType, Assert.Throws<ArgumentException>(() => item.PackQuantity = weight).Message);
            Assert.Equal(CultureStrings.InvalidQuantityType, Assert.Throws<ArgumentException>(() => item.PackExpectedQuantity = weight).Message);
            Assert.True(item.PackQuantity.IsEmpty);
        }

        [Fact]
        public void CompressMergesLinesOfOnePackButNeverUnknownOnes()
        {
            Invoice doc = NewInvoice("1");
            GoodItem first = Add(doc, 1, 2);
            first.Price = new Money(10m);
            first.Discount = new Money(1m);
            Add(doc, 2, 1.5m);
            GoodItem second = Add(doc, 1, 3);
            second.Price = new Money(10m);
            second.Discount = new Money(2m);
            Add(doc, Unknown, 1);
            Add(doc, Unknown, 4);

            // Expected result: the two pack-1 lines merge into the first one, pack 2 keeps its
            // place, and the two unknown lines stay separate.
            doc.CompressDocumentItems();

            Assert.Equal(new[] { 1, 2, Unknown, Unknown }, doc.DocumentItems.Select(i => i.PackID));
            // Pack 2's 1.5 is held as 1500, since its mask keeps three decimals; pack 1 merges to
            // 2 + 3 = 5.
            Assert.Equal(new[] { 5, 1500, 1, 4 }, doc.DocumentItems.Select(i => i.PackQuantity.Amount));
            Assert.Same(first, doc.DocumentItems[0]);
            // The surviving line's discount is the sum of both discounts, 1 + 2.
            Equal(3m, first.Discount);
            // 5 x 12 less the discount; the absorbed line no longer counts.
            Equal(57m, doc.SumTotalVAT);
        }

        [Fact]
        public void QuantityDifferenceCountsOnlyOnAnInventory()
        {
            Inventory inventory = TestData.Filled<Inventory>(session, DocumentType.ReceiptInventory);
            // Each pack is tried with its smallest step, 1 for pieces and 0.001 for the
            // three-decimal pack, so a difference of a single step must already count.
            foreach ((int packID, decimal quantity, decimal step) in new[] { (1, 5m, 1m), (2, 1.5m, 0.001m) })
            {
                GoodItem item = Add(inventory, packID, quantity);
                item.PackExpectedQuantity = Q(item, quantity);
                Assert.False(item.HasQuantityDifference);
                item.PackExpectedQuantity = Q(item, quantity + step);
                Assert.True(item.HasQuantityDifference);
                item.PackExpectedQuantity = Q(item, quantity - step);
                Assert.True(item.HasQuantityDifference);
            }

            // On an invoice, counted 5 against expected 9 is still no difference.
            GoodItem invoiceItem = Add(NewInvoice("1"), 1, 5);
            invoiceItem.PackExpectedQuantity = Q(invoiceItem, 9);
            Assert.False(invoiceItem.HasQuantityDifference);

            // A surplus bound of 2 lets 5 counted against 3 expected pass; a shortage of 1 counts.
            GoodItem counted = Add(new SurplusTolerantInventory(session), 1, 5);
            counted.PackExpectedQuantity = Q(counted, 3);
            Assert.False(counted.HasQuantityDifference);
            counted.PackExpectedQuantity = Q(counted, 6);
            Assert.True(counted.HasQuantityDifference);
        }

        /// <summary>An inventory that allows a surplus of two whole units and no shortage.</summary>
        private class SurplusTolerantInventory : Inventory, IQuantityDifferenceSupport
        {
            /// <summary>
            /// Built from a new ReceiptInventory document, with no test data filled in.
            /// </summary>
            public SurplusTolerantInventory(Session session)
                : base(DomainDocumentHelper.CreateNewDocument(DocumentType.ReceiptInventory, session), true, session)
            {
            }

            int IQuantityDifferenceSupport.LowDifferenceBound
            {
                get { return 2; }
            }
        }

        [Fact]
        public void ReplaceUnknownByBarcodeOrArticleCode()
        {
            Invoice doc = NewInvoice("1");
            GoodItem byBarcode = Add(doc, Unknown, 2);
            byBarcode.Price = new Money(7m);
            byBarcode.Barcode = "4820000000011";
            Assert.True(byBarcode.ReplaceUnknown());
            Assert.Equal(1, byBarcode.PackID);
            Assert.Equal(2, byBarcode.PackQuantity.Amount);
            Equal(7m, byBarcode.Price);
            // The net price of 7 survives the replacement, and the gross sum is recomputed with
            // pack 1's VAT: 2 x 7 x 1.2 = 16.8.
            Equal(16.8m, byBarcode.SumVAT);

            // Template 1: article code 00123 (cheese), 1.250 kg, times the two entered pieces.
            GoodItem byWeight = Add(doc, Unknown, 2);
            byWeight.Barcode = "2100123012505";
            Assert.True(byWeight.ReplaceUnknown());
            Assert.Equal(2, byWeight.PackID);
            // 1.250 kg times 2 pieces is 2.5 kg, held as 2500 in thousandths.
            Assert.Equal(2500, byWeight.PackQuantity.Amount);

            // Article code 111 resolves to pack 1, and the entered quantity of 3 is kept as it is.
            GoodItem byCode = Add(doc, Unknown, 3);
            byCode.ArtCode = 111;
            Assert.True(byCode.ReplaceUnknown());
            Assert.Equal(1, byCode.PackID);
            Assert.Equal(3, byCode.PackQuantity.Amount);
            // Two pieces carried over to the one weight pack of cheese become 2.000 kg.
            GoodItem weightByCode = Add(doc, Unknown, 2);
            weightByCode.ArtCode = 123;
            Assert.True(weightByCode.ReplaceUnknown());
            Assert.Equal(2, weightByCode.PackID);
            Assert.Equal(2000, weightByCode.PackQuantity.Amount);

            // Refusals: a known item, no key, an article with two packs, a stored line holding both keys.
            Assert.False(byCode.ReplaceUnknown());
            // Setting an article code on an item that is no longer unknown throws instead of
            // changing it.
            Assert.Equal(CultureStrings.GoodItemArtCodeSetInvalid, Assert.Throws<DocumentException>(() => byCode.ArtCode = 123).Message);
            GoodItem other = Add(doc, Unknown, 1);
            // An unknown item with neither a barcode nor an article code cannot be replaced.
            Assert.False(other.ReplaceUnknown());
            // Article 1000 has two packs (see the constructor), so the code alone picks no pack.
            other.ArtCode = 1000;
            Assert.False(other.ReplaceUnknown());
            // The row copies other's data, including article code 1000, and then gets a barcode,
            // so the item made from it holds both keys.
            DocumentDataSet.LOCALDOCITEMSRow row = new DocumentDataSet().LOCALDOCITEMS.NewLOCALDOCITEMSRow();
            other.SetRowData(row);
            row.BARCODE = "4820000000011";
            GoodItem both = doc.CreateDocumentItem(row);
            Assert.False(both.ReplaceUnknown());
            // A refused replacement leaves the item unknown.
            Assert.True(other.IsUnknown && both.IsUnknown);
        }

        [Fact]
        public void ResetPriceTakesTheLevelThenTheFallbackElseZero()
        {
            Invoice doc = NewInvoice("1");
            GoodItem milk = Add(doc, 1, 2);         // retail price 12
            GoodItem cheese = Add(doc, 2, 1.5m);    // wholesale price 150 only
            GoodItem bread = Add(doc, 1000, 1);     // no price
            GoodItem unknown = Add(doc, Unknown, 1);
            bread.PriceVAT = new Money(9m);
            unknown.PriceVAT = new Money(3m);

            // Level 1 is tried first and level 2 is the fallback.
            DomainDocumentHelper.ResetPrice(doc, PrcLevel.Load(1, session), PrcLevel.Load(2, session), session);

            // Milk has a level-1 price and keeps 12; cheese has only a level-2 price and gets 150;
            // bread has neither, so its 9 is replaced by 0. The unknown item is left at 3.
            Equal(12m, milk.PriceVAT);
            Equal(150m, cheese.PriceVAT);
            Equal(0m, bread.PriceVAT);
            Equal(3m, unknown.PriceVAT);
            // The total is 2 x 12 + 1.5 x 150 + 1 x 3.
            Equal(24m + 225m + 3m, doc.SumTotalVAT);
        }

        [Fact]
        public void SaveReloadCloseAndDelete()
        {
            Invoice doc = NewInvoice("1");
            GoodItem milk = Add(doc, 1, 3);
            milk.Price = new Money(10m);
            milk.Discount = new Money(2m);
            // A gross price of 120 for 1.5 units gives a gross sum of 180.
            Add(doc, 2, 1.5m).PriceVAT = new Money(120m);
            doc.Save();
            // Saving clears the change flag.
            Assert.False(doc.HasChanges);

            int id = doc.DocID;
            // Loaded with true, so its items come with it and can be compared line by line.
            Invoice loaded = Invoice.Load(id, true, session);
            Assert.Equal(doc.DocNumber, loaded.DocNumber);
            Assert.Equal(new[] { (1, 3, 12m, 2m), (2, 1500, 120m, 0m) },
                loaded.DocumentItems.Select(i => (i.PackID, i.PackQuantity.Amount, i.PriceVAT.Amount, i.Discount.Amount)));
            // Gross sums 36 + 180 less the milk discount of 2.
            Equal(36m - 2m + 180m, loaded.SumTotalVAT);

            // A user without the Close right is refused before anything is written.
            Assert.Throws<PermissionException>(() => Invoice.Load(id, false, Open(5)).Close());
            // Reads a single scalar for the document ID and converts it to int.
            Func<string, int> count = sql => Convert.ToInt32(db.Sql(sql, id));
            // The refused close left the local status as it was, and no DOC row was written.
            Assert.Equal((int)loaded.DocStatus, count("SELECT DOCSTATUS FROM LOCALDOC WHERE DOCID = $1"));
            Assert.Equal(0, count("SELECT count(*) FROM DOC WHERE DOCID = $1"));

            // Items not loaded are loaded by the close.
            Invoice.Load(id, false, session).Close();

            // The close sets the local status to Closed and writes a DOC row whose header and item
            // counts match the rows copied to DOCHEADER and DOCITEMS.
            Assert.Equal((int)DocumentStatus.Closed, count("SELECT DOCSTATUS FROM LOCALDOC WHERE DOCID = $1"));
            int headers = count("SELECT count(*) FROM LOCALDOCHEADER WHERE DOCID = $1");
            Assert.Equal(headers, count("SELECT HEADERQTY FROM DOC WHERE DOCID = $1"));
            Assert.Equal(headers, count("SELECT count(*) FROM DOCHEADER WHERE DOCID = $1"));
            Assert.Equal(2, count("SELECT ITEMSQTY FROM DOC WHERE DOCID = $1"));
            Assert.Equal(2, count("SELECT count(*) FROM DOCITEMS WHERE DOCID = $1"));
            // The stored gross item sums are 36 + 180 = 216, so the discount is not taken off
            // ITEMSUMVAT.
            Assert.Equal(216m, db.Sql("SELECT sum(ITEMSUMVAT) FROM DOCITEMS WHERE DOCID = $1", id));

            // Closing an already closed document is refused, and the message includes the document
            // number.
            Assert.Contains(doc.DocNumber + " is already closed",
                Assert.Throws<DocumentException>(() => Invoice.Load(id, false, session).Close()).Message);

            // Deleting removes the local header row and its items, so a later load throws
            // NotFoundException.
            loaded.Delete();
            Assert.Null(db.Sql("SELECT DOCID FROM LOCALDOC WHERE DOCID = $1", id));
            Assert.Equal(0, count("SELECT count(*) FROM LOCALDOCITEMS WHERE DOCID = $1"));
            Assert.Throws<NotFoundException>(() => Invoice.Load(id, true, session));
        }
    }
}
