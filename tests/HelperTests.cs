/*
 * Checks DomainDocumentHelper's header-clearing methods, ToSystemType and the child-document
 * lookup behind Expenditure.Bill. It also scans the project's own sources for every use of a
 * CultureStrings key. For each key it records how many arguments each use passes to Format, or 0
 * for a plain use. It then checks that the key has text whose highest placeholder fits each of
 * those counts, and that the text formats without error. CountArguments is the hand-written
 * scanner that counts those arguments in the source text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using Xunit;
using K = QuaneRen.MP2003.Globals.DocumentHeaderKey;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>The header and reference helpers of DomainDocumentHelper, and a text for every message key the code reads.</summary>
    public class HelperTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public HelperTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public void ClearHeadersBlankOnlyTheirFields()
        {
            K[] none = new K[0];
            // Each case pairs a clear method with the keys it must set to null and the keys it
            // must set to an empty string; any other key must keep its value.
            var cases = new (Action<DocumentDataSet.LOCALDOCHEADERDataTable> clear, K[] nulled, K[] emptied)[]
            {
                (DomainDocumentHelper.ClearFirmHeader, new[] { K.FIRM }, new[] { K.FIRM_NAME, K.EDRPOU, K.IPN, K.TAX, K.CERO, K.TAXCERO }),
                (DomainDocumentHelper.ClearPrimaryWarehouseHeader, none, new[] { K.WAREHOUSE }),
                (DomainDocumentHelper.ClearSecondaryWarehouseHeader, none, new[] { K.SECWAREHOUSE }),
                (DomainDocumentHelper.ClearCompanyHeader, new[] { K.COMPANY }, new[] { K.COMPANY_NAME, K.REGNUM, K.TAXIDENTNUM, K.REGION, K.CITY, K.ADDRESS }),
                (DomainDocumentHelper.ClearPrcLevelHeader, new[] { K.PRCLEVEL }, none),
            };
            // Comment is in no case, so it acts as a control key that no clear method may touch.
            K[] keys = cases.SelectMany(c => c.nulled.Concat(c.emptied)).Append(K.Comment).ToArray();
            foreach (var c in cases)
            {
                // A fresh table for each case, so one clear does not affect the next.
                DocumentDataSet.LOCALDOCHEADERDataTable header = new DocumentDataSet().LOCALDOCHEADER;
                foreach (K key in keys)
                    DomainDocumentHelper.CreateHeaderItem(header, 7, key, "x");
                c.clear(header);
                foreach (K key in keys)
                {
                    DocumentDataSet.LOCALDOCHEADERRow row = header.FindByDOCIDFIELDKEY(7, (int)key);
                    // A nulled key expects null, an emptied key "", and any other key its original
                    // "x".
                    string expected = c.nulled.Contains(key) ? null : c.emptied.Contains(key) ? "" : "x";
                    // The failure message names the method and key, so a failing case can be
                    // identified.
                    Assert.True(expected == (row.IsFIELDVALUENull() ? null : row.FIELDVALUE), c.clear.Method.Name + " " + key);
                }
            }
        }

        [Fact]
        public void ToSystemTypeRefusesUndefinedValues()
        {
            // 2 is a defined value (Office); 3 is not, and the exception message carries the
            // formatted InvalidSystemType text for 3.
            Assert.Equal(SystemType.Office, DomainDocumentHelper.ToSystemType(2));
            ArgumentOutOfRangeException e = Assert.Throws<ArgumentOutOfRangeException>(() => DomainDocumentHelper.ToSystemType(3));
            Assert.Contains(string.Format(CultureStrings.InvalidSystemType, 3), e.Message);
        }

        [Fact]
        public void ExpenditureHasAtMostOneBill()
        {
            Session session = Open(1);
            Expenditure expenditure = TestData.Filled<Expenditure>(session, DocumentType.RequestPaymentOrder);
            Assert.Null(expenditure.Bill);
            // Parameters are the document ID, the parent document ID, the type, the number and the
            // deleted flag.
            string insert = "INSERT INTO LOCALDOC VALUES ($1, $2, 10, NULL, '20240105', $3, 2, $4, $5, NULL)";
            // A deleted bill and a child of another type do not count.
            db.Sql(insert, 1000, expenditure.DocID, (int)DocumentType.BillToPay, "B-1", 1);
            db.Sql(insert, 1001, expenditure.DocID, (int)DocumentType.Invoice, "I-1", 0);
            db.Sql(insert, 1002, expenditure.DocID, (int)DocumentType.BillToPay, "B-2", 0);
            // Only the live bill B-2 is found; the deleted B-1 and the invoice are ignored.
            Assert.Equal("B-2", expenditure.Bill.DocNumber);
            // A second live bill under the same parent makes FindChildDocument throw, naming the
            // parent document and the child type.
            db.Sql(insert, 1003, expenditure.DocID, (int)DocumentType.BillToPay, "B-3", 0);
            DocumentException e = Assert.Throws<DocumentException>(() => DomainDocumentHelper.FindChildDocument(expenditure, DocumentType.BillToPay, false, session));
            Assert.Equal(string.Format(CultureStrings.MultipleDocByParentDoc, expenditure.DocName, expenditure.DocNumber, Document.GetDocName(DocumentType.BillToPay)), e.Message);
        }

        [Fact]
        public void EveryMessageKeyHasTextWithItsPlaceholders()
        {
            DirectoryInfo repo = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until a folder contains
            // src/QuaneRen.MP2003.Documents.csproj.
            while (!File.Exists(Path.Combine(repo.FullName, "src", "QuaneRen.MP2003.Documents.csproj")))
                repo = repo.Parent;
            // Key -> argument counts of its uses (0 when used without String.Format).
            Dictionary<string, HashSet<int>> uses = new Dictionary<string, HashSet<int>>();
            foreach (string file in Directory.GetFiles(Path.Combine(repo.FullName, "src"), "*.cs", SearchOption.AllDirectories))
            {
                // Skips CultureStrings.cs itself, where the keys are defined, and build output
                // folders.
                if (Path.GetFileName(file) == "CultureStrings.cs" || file.Contains("/obj/") || file.Contains("/bin/"))
                    continue;
                string code = File.ReadAllText(file);
                // Group 1 matches only when the key is the first argument of a Format call, for
                // example Format(CultureStrings.TaskNotFound, id); group 2 is the key.
                foreach (Match m in Regex.Matches(code, @"(\b[Ff]ormat\(\s*)?\bCultureStrings\.(\w+)"))
                {
                    string key = m.Groups[2].Value;
                    if (!uses.ContainsKey(key)) uses[key] = new HashSet<int>();
                    // Counting starts right after the key name; in the example above, ", id)"
                    // counts 1.
                    uses[key].Add(m.Groups[1].Success ? CountArguments(code, m.Index + m.Length) : 0);
                }
            }
            // Requiring more than 66 keys stops the test from passing when the scan finds few or
            // no source files.
            Assert.True(uses.Count > 66, "only " + uses.Count + " keys found");
            List<string> faults = new List<string>();
            foreach (KeyValuePair<string, HashSet<int>> use in uses)
            {
                // Looks up the key as a static property, public or not; an unknown key gives null
                // and is reported as having no text.
                PropertyInfo property = typeof(CultureStrings).GetProperty(use.Key, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                string text = property == null ? null : (string)property.GetValue(null);
                if (string.IsNullOrWhiteSpace(text)) { faults.Add(use.Key + ": no text"); continue; }
                // Takes the highest placeholder index, for example 1 for "{0} of {1}", or -1 for
                // text with no placeholder, so that text expects 0 arguments.
                int highest = Regex.Matches(text, @"\{(\d+)").Select(p => int.Parse(p.Groups[1].Value)).DefaultIfEmpty(-1).Max();
                foreach (int count in use.Value)
                {
                    // Each distinct argument count used for the key must equal highest + 1.
                    if (highest + 1 != count)
                        faults.Add(use.Key + ": {" + highest + "} for " + count + " argument(s)");
                    // Formatting with that many dummy arguments reports any text that
                    // string.Format rejects.
                    try { string.Format(text, Enumerable.Repeat((object)"x", count).ToArray()); }
                    catch (FormatException) { faults.Add(use.Key + ": bad format"); }
                }
            }
            // All faults are collected first and reported in one message.
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        /// <summary>Counts the comma-separated arguments after the format string, up to the closing parenthesis.</summary>
        private static int CountArguments(string code, int i)
        {
            int depth = 0, count = 0;
            for (; ; i++)
            {
                char c = code[i];
                if (c == '"' || c == '\'')
                {
                    for (i++; code[i] != c; i++)
                        if (code[i] == '\\') i++;
                }
                else if (c == '(' || c == '[' || c == '{') depth++;
                else if (c == ')' && depth == 0) return count;
                else if (c == ')' || c == ']' || c == '}') depth--;
                else if (c == ',' && depth == 0) count++;
            }
        }
    }
}
