/*
 * Tests cash-out orders against the class's own database: blank orders, orders derived from a
 * closed cash-in order or a completed invoice, the refusals when a parent is open, already has a
 * child or references a deleted firm, area or company, the order of required-field checks on save,
 * and company completeness. Each test gets a session for user 1 from the constructor. CashIn saves
 * a parent to derive from, and Fill adds the tax group and cash order number that a save needs but
 * derivation does not supply. db.Sql reads or edits stored rows directly so stored values can be
 * compared with the domain objects.
 */
using System;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Domain.ReferedItem;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>Cash-out orders: blank and derived orders, their refusals and the cash-order rules.</summary>
    public class CashOrderTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// Used for raw SQL that checks stored rows or edits links that the domain API does not
        /// set.
        /// </summary>
        private readonly DatabaseFixture db;
        private readonly Session session;

        public CashOrderTests(DatabaseFixture db)
        {
            this.db = db;
            // xUnit builds a new instance for each test, so every test starts with its own session
            // for user 1.
            session = Open(1);
        }

        /// <summary>A saved cash-in order of the area and company, closed the library's way when asked.</summary>
        private CashInOrder CashIn(int area, int company, bool close)
        {
            // The header pairs give the cash-in order company, tax group 1 and currency USD; a
            // derived cash-out order must copy the company and currency.
            CashInOrder order = TestData.NewDocument<CashInOrder>(session, DocumentType.CashInOrder,
                DocumentHeaderKey.CompanyID, company, DocumentHeaderKey.TaxGrpID, 1, DocumentHeaderKey.DocCurrencyName, "USD");
            // The area is set before numbering because setting an area also sets the firm (see
            // HeaderEditsAreSavedAndAreaSetsFirm), and the number is built from that firm.
            order.SArea = SArea.Load(area, session);
            order.DocNumber = Document.CreateDocumentNumber(session, order.Firm, order.DocType, order.DocDate);
            order.CashOrderNum = "IN-1";
            // 75 is the amount that a derived cash-out order is expected to copy as its own sum.
            order.SumTotalVAT = new Money(75);
            order.Save();
            // Only closed cash-in orders can be derived from, so callers pass false to get an
            // order that must be refused or that serves as a plain child.
            if (close) order.SaveStatus(DocumentStatus.Closed);
            return order;
        }

        /// <summary>
        /// Supplies the two fields a derived order lacks; without them Save refuses with
        /// TaxGrpIsEmpty or CashOrderNumIsEmpty.
        /// </summary>
        private void Fill(CashOutOrder order)
        {
            order.TaxGrp = TaxGrp.Load(1, session);
            order.CashOrderNum = "OUT-1";
        }

        [Fact]
        public void BlankOrderIsSavedClosedAndLoaded()
        {
            CashOutOrder order = CashOutOrder.Create(session);
            order.SArea = SArea.Load(10, session);
            order.DocNumber = Document.CreateDocumentNumber(session, order.Firm, DocumentType.CashOutOrder, order.DocDate);
            order.Company = Company.Load(100, session);
            Fill(order);
            order.SumTotalVAT = new Money(150.5m);
            // The order must be saved before Close; the DOC and DOCHEADER rows checked below are
            // read only after closing.
            order.Save();
            order.Close();
            Assert.Equal(DocumentStatus.Closed, order.DocStatus);
            Assert.Equal(order.DocNumber, db.Sql("SELECT DOCNUM FROM DOC WHERE DOCID = $1", order.DocID));
            // The stored header count in DOC must equal the number of DOCHEADER rows written for
            // the order.
            Assert.Equal(Convert.ToInt64(db.Sql("SELECT HEADERQTY FROM DOC WHERE DOCID = $1", order.DocID)),
                db.Sql("SELECT COUNT(*) FROM DOCHEADER WHERE DOCID = $1", order.DocID));
            // Header values are stored as rows keyed by the integer value of DocumentHeaderKey.
            Assert.Equal("OUT-1", db.Sql("SELECT FIELDVALUE FROM DOCHEADER WHERE DOCID = $1 AND FIELDKEY = $2",
                order.DocID, (int)DocumentHeaderKey.CashOrderNum));

            // Loaded through a second session for the same user; every value set above must come
            // back, including the 150.5 sum with its fraction.
            CashOutOrder loaded = CashOutOrder.Load(order.DocID, Open(1));
            Assert.Equal(order.DocNumber, loaded.DocNumber);
            Assert.Equal(DocumentStatus.Closed, loaded.DocStatus);
            Assert.Equal(10, loaded.SArea.SAreaID);
            Assert.Equal(100, loaded.Company.CompanyID);
            Assert.Equal(1, loaded.TaxGrp.TaxGrpID);
            Assert.Equal("OUT-1", loaded.CashOrderNum);
            Assert.Equal(150.5m, loaded.SumTotalVAT.Amount);
            // A freshly loaded order reports no unsaved changes.
            Assert.False(loaded.HasChanges);
        }

        [Fact]
        public void OrderDerivedFromClosedCashInOrderIsItsOnlyChild()
        {
            CashInOrder cashIn = CashIn(11, 100, true);
            // Deriving copies area 11, company 100, USD and the 75 sum from the closed cash-in
            // order and records its number as the parent number.
            CashOutOrder order = CashOutOrder.Create(session, cashIn);
            Assert.Equal(11, order.SArea.SAreaID);
            Assert.Equal(100, order.Company.CompanyID);
            Assert.Equal("USD", order.DocCurrencyName);
            Assert.Equal(75m, order.SumTotalVAT.Amount);
            Assert.Equal(cashIn.DocNumber, order.ParentDocNumber);
            // The derived order is not yet saved, but the copied values do not count as changes.
            Assert.False(order.HasChanges);
            Fill(order);
            order.Save();

            // Once saved, the parent finds this order as its cash-out child.
            Assert.Equal(order.DocID, cashIn.FindCashOutOrder().DocID);
            // A cash-in order may have only one cash-out child; the refusal names both the
            // parent's number and the existing child's number.
            Exception e = Assert.Throws<DocumentException>(() => CashOutOrder.Create(session, cashIn));
            Assert.Equal(string.Format(CultureStrings.CashInOrderForCashOutOrderCantBeDerived, cashIn.DocNumber, order.DocNumber), e.Message);

            // A loaded order takes its parent from the stored header.
            CashOutOrder loaded = CashOutOrder.Load(order.DocID, session);
            Assert.Equal(cashIn.DocID, loaded.ParentDocument.DocID);

            // The cash-in orders the order finds are its children, not its parent.
            Assert.Null(loaded.FindCashInOrder());
            // An open cash-in order in area 10 is made the cash-out order's child by setting
            // PARENTDOCID directly.
            CashInOrder child = CashIn(10, 100, false);
            db.Sql("UPDATE LOCALDOC SET PARENTDOCID = $1 WHERE DOCID = $2", order.DocID, child.DocID);
            Assert.Equal(child.DocID, loaded.FindCashInOrder().DocID);
        }

        [Fact]
        public void OrderDerivedFromCompletedInvoiceTakesItsSupplier()
        {
            // A saved invoice that is not yet completed, with company 100, EUR and a total of 240.
            Invoice invoice = TestData.Filled<Invoice>(session, DocumentType.Invoice,
                DocumentHeaderKey.CompanyID, 100, DocumentHeaderKey.DocCurrencyName, "EUR", DocumentHeaderKey.SumTotalVAT, 240);
            invoice.Save();
            // An invoice still open is refused, and the message names its number.
            Exception e = Assert.Throws<DocumentException>(() => CashOutOrder.Create(session, invoice));
            Assert.Equal(string.Format(CultureStrings.OpenedInvoiceForCashOutOrderCantBeDerived, invoice.DocNumber), e.Message);
            invoice.SaveStatus(DocumentStatus.Completed);

            CashOutOrder order = CashOutOrder.Create(session, invoice);
            // Area 10 is the area that TestData.Filled gives documents, so it comes from the
            // invoice.
            Assert.Equal(10, order.SArea.SAreaID);
            Assert.Equal(100, order.Company.CompanyID);
            Assert.Equal("EUR", order.DocCurrencyName);
            Assert.Equal(240m, order.SumTotalVAT.Amount);
            // The parent is the same invoice instance that was passed to Create, not a reloaded
            // copy.
            Assert.Same(invoice, order.ParentDocument);
            Fill(order);
            order.Save();

            Assert.Equal(order.DocID, invoice.FindCashOutOrder().DocID);
            // As with cash-in orders, a second cash-out order from the same invoice is refused
            // with both numbers.
            e = Assert.Throws<DocumentException>(() => CashOutOrder.Create(session, invoice));
            Assert.Equal(string.Format(CultureStrings.InvoiceForCashOutOrderCantBeDerived, invoice.DocNumber, order.DocNumber), e.Message);
        }

        [Fact]
        public void CashInOrderNotClosedOrWithDeletedReferencesIsRefused()
        {
            CashInOrder open = CashIn(10, 100, false);
            Exception e = Assert.Throws<DocumentException>(() => CashOutOrder.Create(session, open));
            // An open cash-in order is refused before any reference checks.
            Assert.Equal(string.Format(CultureStrings.OpenedCashInOrderCantBeDerived, open.DocNumber), e.Message);

            // Each refusal below is formatted with the cash-out order's document name.
            string name = DocumentHelper.GetDocName(DocumentType.CashOutOrder);
            // Each tuple is an area, a company and the expected refusal: area 30 sits under a
            // deleted firm, area 12 is deleted, and company 103 is deleted.
            var cases = new[] { (30, 100, CultureStrings.CreateDocFirmDeleted), (12, 100, CultureStrings.CreateDocSAreaDeleted), (10, 103, CultureStrings.CreateDocCompanyDeleted) };
            foreach ((int area, int company, string text) in cases)
            {
                CashInOrder cashIn = CashIn(area, company, true);
                e = Assert.Throws<DocumentException>(() => CashOutOrder.Create(session, cashIn));
                Assert.Equal(string.Format(text, name), e.Message);
                // A refused derivation leaves the parent without a cash-out child.
                Assert.Null(cashIn.FindCashOutOrder());
            }
        }

        [Fact]
        public void RequiredFieldsAreCheckedInOrder()
        {
            CashOutOrder order = CashOutOrder.Create(session);
            // The fills are listed in the same order as the refusals they silence.
            Action[] fills =
            {
                () => order.DocNumber = "N-1",
                () => order.SArea = SArea.Load(10, session),
                () => order.TaxGrp = TaxGrp.Load(1, session),
                () => order.Company = Company.Load(100, session),
                () => order.SumTotalVAT = new Money(1),
                () => order.CashOrderNum = " 7 ",
            };
            string[] refusals = { CultureStrings.DocNumberIsEmpty, CultureStrings.DocSAreaIsEmpty, CultureStrings.TaxGrpIsEmpty,
                CultureStrings.CompanyIsNull, CultureStrings.DocSumIsZero, CultureStrings.CashOrderNumIsEmpty };
            // Each pass saves while the i-th field is still empty and expects its refusal, then
            // fills it. For example, at i = 0 nothing is set and DocNumberIsEmpty is raised; at i
            // = 1 the number is set and DocSAreaIsEmpty is raised. A check that ran in a different
            // order would raise the wrong message.
            for (int i = 0; i < fills.Length; i++)
            {
                Assert.Equal(refusals[i], Assert.Throws<DocumentException>(() => order.Save()).Message);
                fills[i]();
            }
            order.Save();
            // The cash order number " 7 " is stored trimmed as "7".
            Assert.Equal("7", CashOutOrder.Load(order.DocID, session).CashOrderNum);
        }

        [Fact]
        public void CompanyWithoutTaxOrRegistryNumberIsRefused()
        {
            CashOutOrder order = CashOutOrder.Create(session);
            order.Company = Company.Load(100, session);
            // Company 100 has both a tax ident number and a registry number; 101 lacks the tax
            // number and 102 lacks the registry number.
            Assert.True(DomainDocumentHelper.IsCompanyComplete(order.Company));
            Assert.False(DomainDocumentHelper.IsCompanyComplete(Company.Load(101, session)));
            Assert.False(DomainDocumentHelper.IsCompanyComplete(Company.Load(102, session)));
            // The Company setter rejects an incomplete company itself, naming it in the message.
            Exception e = Assert.Throws<DocumentException>(() => order.Company = Company.Load(101, session));
            Assert.Equal(string.Format(CultureStrings.CompanyTaxIdentNumIsEmpty, "No tax Ltd"), e.Message);
            e = Assert.Throws<DocumentException>(() => order.Company = Company.Load(102, session));
            Assert.Equal(string.Format(CultureStrings.CompanyRegistryNumIsEmpty, "No reg Ltd"), e.Message);
            // Both refused assignments leave the previously set company in place.
            Assert.Equal(100, order.Company.CompanyID);
        }
    }
}
