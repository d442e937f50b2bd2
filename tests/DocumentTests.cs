/*
 * Tests behavior shared by all documents: number generation and existence checks, mapping each
 * DocumentType to its class on create and load, finding by filter and by number, header edits and
 * trimming, status moves and read-only documents, mark-deleted and restore, user locks, and
 * rollback when a save hits a taken number. The constructor clears MDSDOCMANAGERCFG, so numbers
 * use the firm prefix unless a test inserts prefix settings, and those settings do not carry over
 * to later tests. Saved and FillCash give each test a stored goods document or the fields a cash
 * order needs.
 */
using System;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Domain.ReferedItem;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>Numbering, loading and finding, header edits and status, locks, number uniqueness on save.</summary>
    public class DocumentTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;
        private readonly Session session;

        public DocumentTests(DatabaseFixture db)
        {
            this.db = db;
            // Runs before every test, so the prefix settings inserted by
            // NumberTakesSettingsPrefixPaddedToTen are gone for the next test.
            db.Sql("DELETE FROM MDSDOCMANAGERCFG");
            session = Open(1);
        }

        /// <summary>A saved goods document of firm 1 (area 10) with a fresh number.</summary>
        private T Saved<T>(DocumentType type, string number = null) where T : GoodDocument
        {
            T doc = TestData.Filled<T>(session, type);
            // A null number keeps the fresh number from TestData.Filled; DUP and EX tests pass
            // their own.
            if (number != null) doc.DocNumber = number;
            doc.Save();
            return doc;
        }

        /// <summary>Fills what a cash order needs to be saved.</summary>
        private void FillCash(CashOrder order)
        {
            // Company 100 is complete, and the nonzero sum plus the cash order number pass the
            // remaining save checks.
            order.Company = Company.Load(100, session);
            order.TaxGrp = TaxGrp.Load(1, session);
            order.SumTotalVAT = new Money(10);
            order.CashOrderNum = "1";
        }

        [Fact]
        public void NumberTakesFirmPrefixAndSkipsTakenNumber()
        {
            // The new document already has its DocID before it is saved, so the test can use it to
            // build a number.
            Inventory doc = TestData.NewDocument<Inventory>(session, DocumentType.ReceiptInventory);
            doc.SArea = SArea.Load(10, session);
            // The next id is doc.DocID + 1: its number is taken, so the one after it is used.
            doc.DocNumber = "F1-" + (doc.DocID + 1);
            doc.Save();
            // For example, with DocID 500 the document is stored as F1-501; the next candidate,
            // F1-501, is taken, so F1-502 comes back.
            Assert.Equal("F1-" + (doc.DocID + 2), Document.CreateDocumentNumber(session, doc.Firm, DocumentType.ReceiptInventory, doc.DocDate));
        }

        [Fact]
        public void NumberTakesSettingsPrefixPaddedToTen()
        {
            // Turns on the settings prefix AB in place of the firm prefix.
            db.Sql("INSERT INTO MDSDOCMANAGERCFG VALUES ('USEMDSDOCPREFIX', '1'), ('MDSDOCPREFIX', 'AB')");
            // A session opened after the insert, so the new settings are already in place when the
            // number is built.
            Session s = Open(1);
            int last = Convert.ToInt32(db.Sql("SELECT COALESCE(MAX(LASTID), 0) FROM IDCOUNTER WHERE TABLENAME = 'LOCALDOC'"));
            string number = Document.CreateDocumentNumber(s, Firm.Load(1, s), DocumentType.Invoice, DateTime.Today);
            // The number is the prefix plus the next LOCALDOC id padded to eight digits. With a
            // last id of 41 the number is AB00000042, ten characters in all.
            Assert.Equal("AB" + (last + 1).ToString("D8"), number);
            Assert.Equal(10, number.Length);
        }

        [Fact]
        public void NumberExistsWithinYearFirmAndTypeOnly()
        {
            Inventory doc = Saved<Inventory>(DocumentType.ReceiptInventory, "EX-1");
            DateTime today = doc.DocDate;
            // A number counts as existing only for the same year, firm and document type; each of
            // the next three checks changes one of them.
            Assert.True(Document.IsDocumentNumberExists("EX-1", 1, DocumentType.ReceiptInventory, today, true, session));
            Assert.False(Document.IsDocumentNumberExists("EX-1", 1, DocumentType.ReceiptInventory, today.AddYears(-1), true, session));
            Assert.False(Document.IsDocumentNumberExists("EX-1", 2, DocumentType.ReceiptInventory, today, true, session));
            Assert.False(Document.IsDocumentNumberExists("EX-1", 1, DocumentType.LossInventory, today, true, session));
            doc.MarkDeleted();
            // Once the document is marked deleted, the fifth argument decides the result: true
            // skips deleted documents and false still finds them.
            Assert.False(Document.IsDocumentNumberExists("EX-1", 1, DocumentType.ReceiptInventory, today, true, session));
            Assert.True(Document.IsDocumentNumberExists("EX-1", 1, DocumentType.ReceiptInventory, today, false, session));
        }

        [Theory]
        [InlineData(DocumentType.Invoice, typeof(Invoice))]
        [InlineData(DocumentType.ReceiptInventory, typeof(Inventory))]
        [InlineData(DocumentType.LossInventory, typeof(Inventory))]
        [InlineData(DocumentType.DiscardingCertificate, typeof(DiscardingCertificate))]
        [InlineData(DocumentType.DelReq, typeof(DeliveryOrder))]
        [InlineData(DocumentType.DelReqResp, typeof(DeliveryOrder))]
        [InlineData(DocumentType.PaymentOrder, typeof(BillPaid))]
        [InlineData(DocumentType.BillToPay, typeof(BillToPay))]
        [InlineData(DocumentType.RequestPaymentOrder, typeof(Expenditure))]
        [InlineData(DocumentType.TaxBill, typeof(TaxBill))]
        [InlineData(DocumentType.RelocationFrom, typeof(Relocation))]
        [InlineData(DocumentType.RelocationTo, typeof(Relocation))]
        [InlineData(DocumentType.ExpenditureRefund, typeof(ExpenditureRefund))]
        [InlineData(DocumentType.ExpenditureReturn, typeof(ExpenditureRefund))]
        [InlineData(DocumentType.CashInOrder, typeof(CashInOrder))]
        [InlineData(DocumentType.CashOutOrder, typeof(CashOutOrder))]
        [InlineData(DocumentType.ExpenditureTask, typeof(TaskDocument))]
        public void EveryTypeLoadsIntoItsClass(DocumentType type, Type expected)
        {
            // From an unsaved data set, then by id once saved.
            Document doc = TestData.Filled<Document>(session, type);
            Assert.IsType(expected, doc);
            // A task document is made through Task.Create from a saved expenditure rather than
            // saved directly.
            if (type == DocumentType.ExpenditureTask)
            {
                Task task = Task.Create(Saved<Expenditure>(DocumentType.RequestPaymentOrder), false, session.CurUser, session);
                task.Save();
                doc = task.TaskDocument;
            }
            else
            {
                // Cash orders need their own fields before Save accepts them.
                if (doc is CashOrder) FillCash((CashOrder)doc);
                doc.Save();
            }
            Document loaded = Document.LoadDocument(doc.DocID, true, session);
            // Loading by id must produce the same class as creating from the data set.
            Assert.IsType(expected, loaded);
            Assert.Equal(doc.DocNumber, loaded.DocNumber);
        }

        [Fact]
        public void FindsByFilterAndByNumber()
        {
            DateTime date = new DateTime(2001, 3, 1);
            int[] ids = new int[4];
            // Each row is a type, an area and a number; area 20 belongs to firm 2.
            object[][] docs = { new object[] { DocumentType.ReceiptInventory, 10, "FX-101" }, new object[] { DocumentType.LossInventory, 10, "FX-102" },
                new object[] { DocumentType.ReceiptInventory, 20, "FX-103" }, new object[] { DocumentType.ReceiptInventory, 10, "FY-104" } };
            for (int i = 0; i < docs.Length; i++)
            {
                Inventory doc = TestData.NewDocument<Inventory>(session, (DocumentType)docs[i][0]);
                doc.SArea = SArea.Load((int)docs[i][1], session);
                doc.DocNumber = (string)docs[i][2];
                // Only the fourth document is dated a year later.
                doc.DocDate = i == 3 ? date.AddYears(1) : date;
                doc.Save();
                ids[i] = doc.DocID;
            }
            Func<Document[], int[]> idsOf = found => Array.ConvertAll(found, d => d.DocID);
            // Of the four documents, only FX-101 is a receipt inventory of firm 1 dated within
            // March 2001. FX-102 is a loss inventory, FX-103 belongs to firm 2, and FY-104 falls
            // outside the dates.
            DocumentFilter filter = new DocumentFilter { DocumentType = new[] { DocumentType.ReceiptInventory }, FirmID = 1, DateFrom = date, DateTo = date.AddMonths(1) };
            Document[] byFilter = Document.Find(filter, false, session);
            Assert.Equal(new[] { ids[0] }, idsOf(byFilter));
            Assert.IsType<Inventory>(byFilter[0]);
            filter = new DocumentFilter { DocNumber = "FX-102", Delflag = DocumentFilter.DelflagStatus.OnlyActive };
            Assert.Equal(new[] { ids[1] }, idsOf(Document.Find(filter, false, session)));

            Assert.Equal(new[] { ids[0] }, idsOf(Document.Find(DocumentType.ReceiptInventory, "FX-101", true, false, DocumentFilter.DelflagStatus.All, session)));
            // With exact matching, FX-10 matches nothing.
            Assert.Empty(Document.Find(DocumentType.ReceiptInventory, "FX-10", true, false, DocumentFilter.DelflagStatus.All, session));
            // With prefix matching, FX-10 finds the two FX receipt inventories of both firms, in
            // id order. The loss inventory and FY-104 are excluded.
            Assert.Equal(new[] { ids[0], ids[2] }, idsOf(Document.Find(DocumentType.ReceiptInventory, "FX-10", false, false, DocumentFilter.DelflagStatus.All, session)));
        }

        [Fact]
        public void HeaderEditsAreSavedAndAreaSetsFirm()
        {
            Inventory doc = TestData.NewDocument<Inventory>(session, DocumentType.ReceiptInventory);
            // Surrounding spaces are trimmed on save, as the reload shows.
            doc.DocNumber = "  H-1 ";
            // Only the date part is kept; 13:30 is gone after reloading.
            doc.DocDate = new DateTime(2020, 5, 6, 13, 30, 0);
            doc.Comment = "note";
            doc.SArea = SArea.Load(20, session);
            // Setting area 20 moved the document to firm 2.
            Assert.Equal(2, doc.Firm.FirmID);
            // The zero area is refused by the setter.
            Assert.Throws<DocumentException>(() => doc.SArea = SArea.ZeroSArea);
            doc.Save();
            Assert.False(doc.HasChanges);

            Document back = Document.LoadDocument(doc.DocID, false, session);
            Assert.Equal("H-1", back.DocNumber);
            Assert.Equal(new DateTime(2020, 5, 6), back.DocDate);
            Assert.Equal("note", back.Comment);
            Assert.Equal(20, back.SArea.SAreaID);
            Assert.Equal(2, back.Firm.FirmID);
        }

        [Fact]
        public void SpacesCountAsEmptyHeaderValue()
        {
            // Header values made only of spaces read as missing: firm and company are null and the
            // comment is empty.
            CashOutOrder order = TestData.NewDocument<CashOutOrder>(session, DocumentType.CashOutOrder,
                DocumentHeaderKey.FirmID, "  ", DocumentHeaderKey.CompanyID, " ", DocumentHeaderKey.Comment, "   ");
            Assert.Null(order.Firm);
            Assert.Null(order.Company);
            Assert.Equal("", order.Comment);
            order.SArea = SArea.Load(10, session);
            order.DocNumber = "SP-1";
            FillCash(order);
            // A cash order number of only spaces counts as empty, so Save refuses it.
            order.CashOrderNum = "   ";
            DocumentException e = Assert.Throws<DocumentException>(() => order.Save());
            Assert.Contains("cash order number is empty", e.Message);
        }

        [Fact]
        public void MissingHeaderIsReported()
        {
            // A task document stored without IsUseVAT: its items read the VAT flag.
            TaskDocument task = TestData.NewDocument<TaskDocument>(session, DocumentType.ExpenditureTask);
            // Reading TaxGrpRate on the new item needs the task's IsUseVAT header, which was never
            // stored; Record.Exception captures the failure instead of failing the test.
            Exception e = Record.Exception(() => task.CreateDocumentItem(Pack.Load(1, session)).TaxGrpRate);
            Assert.IsType<DocumentException>(e);
            Assert.Contains("no header field IsUseVAT", e.Message);
        }

        [Fact]
        public void StatusRulesAndReadonlyDocuments()
        {
            Inventory doc = Saved<Inventory>(DocumentType.ReceiptInventory);
            doc.SaveStatus(DocumentStatus.Confirmed);
            Assert.Equal(DocumentStatus.Confirmed, Document.LoadDocument(doc.DocID, false, session).DocStatus);
            // Confirmed cannot go back to Edit, and a confirmed document also refuses header edits
            // as read-only.
            DocumentException e = Assert.Throws<DocumentException>(() => doc.SaveStatus(DocumentStatus.Edit));
            Assert.Contains("cannot change from Confirmed to Edit", e.Message);
            e = Assert.Throws<DocumentException>(() => doc.Comment = "x");
            Assert.Contains(doc.DocNumber + " is read-only", e.Message);

            // Raw may be left by the rules, but a read-only document refuses the change.
            Inventory raw = Saved<Inventory>(DocumentType.ReceiptInventory);
            raw.SaveStatus(DocumentStatus.Raw);
            // The status rules would let Raw move to Edit, but the read-only check refuses it
            // first, and the stored status stays Raw.
            e = Assert.Throws<DocumentException>(() => raw.SaveStatus(DocumentStatus.Edit));
            Assert.Contains("is read-only", e.Message);
            Assert.Equal(DocumentStatus.Raw, Document.LoadDocument(raw.DocID, false, session).DocStatus);
        }

        [Fact]
        public void MarkDeletedWaitsForChildrenThenRestores()
        {
            Expenditure parent = Saved<Expenditure>(DocumentType.RequestPaymentOrder);
            Task task = Task.Create(parent, false, session.CurUser, session);
            task.Save();
            // A parent with a live child task cannot be marked deleted, and its stored flag stays
            // false.
            DocumentException e = Assert.Throws<DocumentException>(() => parent.MarkDeleted());
            Assert.Contains("cannot be marked deleted", e.Message);
            Assert.False(Document.LoadDocument(parent.DocID, false, session).MarkedDeleted);

            // Once the child is marked deleted, the parent can be marked deleted too.
            task.MarkDeleted();
            parent.MarkDeleted();
            Assert.True(Document.LoadDocument(parent.DocID, false, session).MarkedDeleted);
            // A marked-deleted document refuses edits until Restore clears the flag in memory and
            // in storage.
            Assert.Throws<DocumentException>(() => parent.Comment = "x");
            parent.Restore();
            Assert.False(parent.MarkedDeleted);
            Assert.False(Document.LoadDocument(parent.DocID, false, session).MarkedDeleted);
        }

        [Fact]
        public void LockBelongsToItsHolder()
        {
            // A second user, 1000, so that a lock held by one user can be tested from another
            // session.
            db.Sql("INSERT INTO SAUSER VALUES (1000, 1, 'Other', 1, 0, 0)");
            Session other = Open(1000);
            // A new document is stored locked by its creator.
            Inventory mine = Saved<Inventory>(DocumentType.ReceiptInventory);
            Document theirs = Document.LoadDocument(mine.DocID, false, other);
            // User 1 holds the lock, so user 1000 can neither take it, release it normally, nor
            // save changes.
            Assert.Equal(1, theirs.BlockingUser.UserID);
            Assert.False(theirs.TryBlock("M2"));
            DocumentException e = Assert.Throws<DocumentException>(() => theirs.ReleaseBlock());
            Assert.Contains("Only Admin, who locked", e.Message);
            theirs.Comment = "theirs";
            e = Assert.Throws<DocumentException>(() => theirs.Save());
            Assert.Contains("locked by another user", e.Message);

            // The forced release clears the stored lock, and the creator's object then reports no
            // holder.
            theirs.ReleaseBlockForce();
            Assert.Null(mine.BlockingUser);
            Assert.True(theirs.TryBlock("M2"));
            // The lock now belongs to user 1000 on machine M2, so user 1 is refused.
            Assert.Equal(1000, mine.BlockingUser.UserID);
            Assert.Equal("M2", mine.BlockingMashineName);
            Assert.False(mine.TryBlock("M1"));
            // The holder's normal release clears both the user and the machine name.
            theirs.ReleaseBlock();
            Assert.Null(mine.BlockingUser);
            Assert.Equal("", mine.BlockingMashineName);
        }

        [Fact]
        public void DuplicateNumberRollsBackTheSave()
        {
            Inventory first = Saved<Inventory>(DocumentType.ReceiptInventory, "DUP-1");
            Inventory copy = TestData.Filled<Inventory>(session, DocumentType.ReceiptInventory);
            copy.DocNumber = "DUP-1";
            DocumentException e = Assert.Throws<DocumentException>(() => copy.Save());
            Assert.Contains("numbered DUP-1 already exists", e.Message);
            // The failed save leaves no LOCALDOC or LOCALDOCHEADER row for the copy.
            Assert.Equal(0L, db.Sql("SELECT COUNT(*) FROM LOCALDOC WHERE DOCID = $1", copy.DocID));
            Assert.Equal(0L, db.Sql("SELECT COUNT(*) FROM LOCALDOCHEADER WHERE DOCID = $1", copy.DocID));

            // A stored cash-out order renumbered to a taken number keeps its stored values.
            CashOutOrder order = CashOutOrder.Create(session);
            order.SArea = SArea.Load(10, session);
            order.DocNumber = "DUP-2";
            FillCash(order);
            order.Save();
            CashOutOrder taken = CashOutOrder.Create(session);
            taken.SArea = SArea.Load(10, session);
            taken.DocNumber = "DUP-3";
            FillCash(taken);
            taken.Save();
            // The renumbering and the comment edit are both pending when Close runs into the taken
            // number DUP-3.
            order.DocNumber = "DUP-3";
            order.Comment = "lost";
            e = Assert.Throws<DocumentException>(() => order.Close());
            Assert.Contains("numbered DUP-3 already exists", e.Message);
            // Reloading shows nothing from the failed close was stored: the number, the empty
            // comment and the Edit status remain, and DOC has no row for the order.
            Document back = Document.LoadDocument(order.DocID, false, session);
            Assert.Equal("DUP-2", back.DocNumber);
            Assert.Equal("", back.Comment);
            Assert.Equal(DocumentStatus.Edit, back.DocStatus);
            Assert.Equal(0L, db.Sql("SELECT COUNT(*) FROM DOC WHERE DOCID = $1", order.DocID));
        }
    }
}
