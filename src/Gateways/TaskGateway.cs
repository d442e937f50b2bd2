using System;

using QuaneRen.Globals;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads and writes TASK rows: one row per task document (TASK.DOCID is the task document's
    /// ID; its LOCALDOC.PARENTDOCID is the document the task was made for).
    /// </summary>
    internal class TaskGateway
    {
        private readonly DataProvider provider;

        public TaskGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        /// <summary>
        /// Fills the table with the task of the task document (empty when there is none).
        /// </summary>
        public void LoadTaskByTaskDocID(int taskDocID, DocumentDataSet.TASKDataTable table)
        {
            provider.Fill(table, "SELECT * FROM TASK WHERE DOCID = $1", taskDocID);
        }

        /// <summary>
        /// Fills the table with the tasks whose task document has the given parent, ordered by
        /// DOCID.
        /// </summary>
        public void LoadTasks(int parentDocID, DocumentDataSet.TASKDataTable table)
        {
            provider.Fill(table,
                "SELECT T.* FROM TASK T JOIN LOCALDOC D ON D.DOCID = T.DOCID WHERE D.PARENTDOCID = $1 ORDER BY T.DOCID",
                parentDocID);
        }

        /// <summary>
        /// Fills the table with every task, ordered by DOCID.
        /// </summary>
        public void LoadAllTasks(DocumentDataSet.TASKDataTable table)
        {
            provider.Fill(table, "SELECT * FROM TASK ORDER BY DOCID");
        }

        /// <exception cref="NotFoundException">The task does not exist.</exception>
        public void SetTaskStatus(int taskDocID, int taskStatus)
        {
            if (provider.Execute("UPDATE TASK SET TASKSTATUS = $2 WHERE DOCID = $1", taskDocID, taskStatus) == 0)
                throw new NotFoundException(String.Format(CultureStrings.TaskNotFound, taskDocID));
        }

        /// <summary>
        /// Inserts each TASK row of the data set, or updates the task when it exists. The task
        /// document must be saved first.
        /// </summary>
        public void SaveTask(DocumentDataSet dataSet)
        {
            if (dataSet == null) throw new ArgumentNullException("dataSet");
            DocumentGateway.InsertRows(provider, "TASK", dataSet.TASK, new string[] { "DOCID" });
        }
    }
}
