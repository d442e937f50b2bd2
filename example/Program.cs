using System;

using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Domain.ReferedItem;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Example
{
    /// <summary>
    /// Creates, fills, saves and closes a cash-out order, then reads it back by id. The database
    /// comes from MP2003_CONNECTION; the ids below are rows of example/sample.sql.
    /// </summary>
    internal static class Program
    {
        private const int DefaultUserID = 1, CompanyID = 1, TaxGrpID = 1, PackID = 1, PrcLevelID = 1;

        private static int Main(string[] args)
        {
            int userID = args.Length > 0 ? int.Parse(args[0]) : DefaultUserID;
            int docID;

            Session session = new Session(userID);
            try
            {
                // A blank order, filled the way the client's form does it.
                CashOutOrder order = CashOutOrder.Create(session);
                order.SArea = session.CurUser.LoadSArea()[0];   // also sets the firm
                order.DocNumber = Document.CreateDocumentNumber(session, order.Firm, order.DocType, order.DocDate);
                order.Company = Company.Load(CompanyID, session);
                order.TaxGrp = TaxGrp.Load(TaxGrpID, session);
                order.CashOrderNum = order.DocNumber;
                // The order pays for one pack of the sample article at its price.
                order.SumTotalVAT = Pack.Load(PackID, session).LoadPackPrice(PrcLevel.Load(PrcLevelID, session)).Value;
                order.Save();
                order.Close();
                // A new order is stored locked by its creator; let go of it, as the client does
                // when its form closes.
                order.ReleaseBlock();
                docID = order.DocID;
            }
            finally
            {
                session.Close();
            }

            // A new session, so everything printed below is read from the database.
            session = new Session(userID);
            try
            {
                CashOutOrder loaded = (CashOutOrder)Document.LoadDocument(docID, false, session);
                Console.WriteLine("Cash-out order {0} (id {1}) read back:", loaded.DocNumber, loaded.DocID);
                Console.WriteLine("  status:  {0} ({1})", loaded.DocStatus, (int)loaded.DocStatus);
                Console.WriteLine("  company: {0} (id {1})", loaded.Company.CompanyName, loaded.Company.CompanyID);
                Console.WriteLine("  sum:     {0} {1}", loaded.SumTotalVAT, loaded.DocCurrencyName);
            }
            finally
            {
                session.Close();
            }
            return 0;
        }
    }
}
