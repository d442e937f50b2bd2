using System;
using System.Collections;
using System.Collections.Generic;
using QuaneRen.Globals;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// Lines of one document, in insertion order. Public code may only add lines (checked
    /// through the document); loading and compressing fill it through the internal members.
    /// </summary>
    /// <typeparam name="T">Type of the lines.</typeparam>
    public class DocumentItemCollection<T> : IEnumerable<T> where T : DocumentItem
    {
        #region Fields

        private readonly Document document;
        private readonly List<T> items = new List<T>();

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an empty collection of the document's lines.
        /// </summary>
        /// <param name="document">Owner document.</param>
        internal DocumentItemCollection(Document document)
        {
            if (document == null) throw new ArgumentNullException("document");
            this.document = document;
        }

        #endregion

        #region Adding and clearing

        /// <summary>
        /// Adds a line: the document checks it first (it must belong to the document and its
        /// number must be new), then the document is marked changed and its totals recalculated.
        /// </summary>
        /// <param name="item">Line to add.</param>
        public void Add(T item)
        {
            try
            {
                Add(item, true, true);
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.AccessDenied, ReferenceHelper.CurUserID(document.Session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectActionFailed, ReferenceHelper.CurUserID(document.Session)));
                throw;
            }
        }

        /// <summary>
        /// Adds a line. The loaders pass false, false: no check and no document events.
        /// </summary>
        /// <param name="item">Line to add.</param>
        /// <param name="check">Let the document check the line before it is added.</param>
        /// <param name="raiseEvents">Mark the document changed and recalculate its totals.</param>
        internal void Add(T item, bool check, bool raiseEvents)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (check)
                document.CheckInsert(item);
            items.Add(item);
            if (raiseEvents)
            {
                document.SetChanged();
                document.RecalculateSum();
            }
        }

        /// <summary>
        /// Removes every line, without document events.
        /// </summary>
        internal void Clear()
        {
            items.Clear();
        }

        #endregion

        #region Access

        /// <summary>
        /// Number of lines.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Line at a position (0-based, insertion order).
        /// </summary>
        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Enumerates the lines in insertion order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
