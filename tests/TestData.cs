using System;
using System.Collections.Generic;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>
    /// Builds documents the way the library does: a new data set from CreateNewDocument, optional
    /// header rows, then the class chosen by DomainDocumentHelper.Load. Users of seed.sql:
    /// 1 Admin (every right, area 10), 2 guest, 3 inactive, 4 area control (area 20), 5 no rights.
    /// </summary>
    internal static class TestData
    {
        public static T NewDocument<T>(Session session, DocumentType type, params object[] headers) where T : Document
        {
            DocumentDataSet dataSet = DomainDocumentHelper.CreateNewDocument(type, session);
            int docID = ((DocumentDataSet.LOCALDOCRow)dataSet.LOCALDOC.Rows[0]).DOCID;
            for (int i = 0; i < headers.Length; i += 2)
                DomainDocumentHelper.CreateHeaderItem(dataSet.LOCALDOCHEADER, docID, (DocumentHeaderKey)headers[i], headers[i + 1]);
            return (T)DomainDocumentHelper.Load(dataSet, true, session);
        }

        /// <summary>A new document in sales area 10 of firm 1 with a fresh number.</summary>
        public static T Filled<T>(Session session, DocumentType type, params object[] headers) where T : Document
        {
            T doc = NewDocument<T>(session, type, headers);
            doc.SArea = SArea.Load(10, session);
            doc.DocNumber = Document.CreateDocumentNumber(session, doc.Firm, type, doc.DocDate);
            return doc;
        }
    }

    /// <summary>
    /// Base of the test classes: the sessions a test opens through Open are closed after it.
    /// </summary>
    public abstract class SessionOwner : IDisposable
    {
        private readonly List<Session> sessions = new List<Session>();

        /// <summary>A session of the user; with no user, the system session.</summary>
        protected Session Open(int? userID = null)
        {
            Session session = userID.HasValue ? new Session(userID.Value) : new Session(true, true);
            sessions.Add(session);
            return session;
        }

        public void Dispose()
        {
            foreach (Session session in sessions)
                session.Close();
        }
    }
}
