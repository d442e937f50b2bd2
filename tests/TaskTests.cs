/*
 * Drives tasks on expenditures. NewExpenditure saves an expenditure with one pack-1 line. NewTask
 * creates a task for user 1000, with optional lines, and saves it. Stored reads a column for a
 * task document from LOCALDOC joined with TASK. Tests move a task through its statuses with
 * SetTaskStatus, then check which statuses allow a new task and which allow an import. They also
 * check how ImportTasksData merges task lines into the expenditure, and that ApplyTaskImport
 * either saves the import and closes every task, or keeps nothing.
 */
using System;
using System.Linq;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>Tasks on an expenditure, and importing task results into it.</summary>
    public class TaskTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;
        private readonly Session session;

        public TaskTests(DatabaseFixture db)
        {
            this.db = db;
            session = Open(1);
            // Adds users 1000 and 1001, skipping rows that already exist so the insert can run
            // again for each test.
            db.Sql("INSERT INTO SAUSER VALUES (1000, 1, 'Picker', 1, 0, 0), (1001, 1, 'Manager', 1, 0, 0) ON CONFLICT DO NOTHING");
        }

        /// <summary>A saved expenditure of area 10, warehouse 1, with one line: 2 of pack 1 at 12.</summary>
        private Expenditure NewExpenditure()
        {
            // Fills the WAREHOUSE header with 1; saving gives the document the ID that tasks use
            // as their parent.
            Expenditure exp = TestData.Filled<Expenditure>(session, DocumentType.RequestPaymentOrder, DocumentHeaderKey.WAREHOUSE, 1);
            AddLine(exp, Pack.Load(1, session), 2).PriceVAT = new Money(12);
            exp.Save();
            return exp;
        }

        /// <summary>
        /// The quantity takes the pack's own type and mask.
        /// </summary>
        private static GoodItem AddLine(GoodDocument doc, Pack pack, int amount)
        {
            GoodItem item = doc.CreateDocumentItem(pack);
            doc.DocumentItems.Add(item);
            item.PackQuantity = new Quantity(amount, pack.PackDType, pack.QuantMask);
            return item;
        }

        private Task NewTask(Expenditure exp, bool copyItems, params (int pack, int amount)[] lines)
        {
            // The task is assigned to user 1000, while its author is the session user; a line for
            // UnknownID gets a new unknown pack.
            Task task = Task.Create(exp, copyItems, User.Find(1000, session), session);
            foreach ((int pack, int amount) in lines)
                AddLine(task.TaskDocument, pack == DocumentHelper.UnknownID ? Pack.CreateUnknownPack(session) : Pack.Load(pack, session), amount);
            task.Save();
            return task;
        }

        private object Stored(string column, int docID)
        {
            // The column name is put into the SQL text, and the document ID is passed as a
            // parameter.
            return db.Sql("SELECT " + column + " FROM LOCALDOC D JOIN TASK T USING (DOCID) WHERE DOCID = $1", docID);
        }

        [Fact]
        public void TaskIsCreatedWithZeroedCopiesSavedAndLoaded()
        {
            Expenditure exp = NewExpenditure();
            // With copyItems true, the expenditure's line is copied with quantity, price and sum
            // all zero.
            Task task = Task.Create(exp, true, User.Find(1000, session), session);
            TaskDocument doc = task.TaskDocument;
            Assert.Same(task, doc.Task);
            Assert.Same(exp, doc.ParentDocument);
            GoodItem copy = Assert.Single(doc.DocumentItems);
            Assert.Equal((1, 0, 0m, 0m), (copy.PackID, copy.PackQuantity.Amount, copy.PriceVAT.Amount, copy.SumVAT.Amount));
            // The task document gets a number before it is saved.
            Assert.NotEqual("", doc.DocNumber);
            task.Save();

            Assert.Equal(exp.DocID, db.Sql("SELECT PARENTDOCID FROM LOCALDOC WHERE DOCID = $1", doc.DocID));
            // Loaded in a new session, the task has the assigned user 1000, the author user 1 and
            // the Initial status.
            Task loaded = Task.Load(task.TaskDocumentID, true, Open(1));
            Assert.Equal((1000, "Picker", 1, TaskStatus.Initial), (loaded.TaskUserID, loaded.TaskUserFullName, loaded.TaskAuthorID, loaded.Status));
            // The task code is "EXT", then the expenditure number, " - " and the task document
            // number.
            Assert.Equal("EXT" + exp.DocNumber + " - " + doc.DocNumber, loaded.TaskCode);
            Assert.Equal(1, Assert.Single(loaded.TaskDocument.DocumentItems).PackID);
            // LoadTasks for this expenditure finds only this task, and LoadAll includes it.
            Assert.Equal(task.TaskDocumentID, Assert.Single(Task.LoadTasks(exp, session)).TaskDocumentID);
            Assert.Contains(Task.LoadAll(session), t => t.TaskDocumentID == task.TaskDocumentID);
        }

        [Fact]
        public void LoadedTaskIsFinishedMarkedDeletedAndDeleted()
        {
            int id = NewTask(NewExpenditure(), true).TaskDocumentID;
            // The task is first set to Imported, and FinishTask then moves it to Finished.
            DomainDocumentHelper.SetTaskStatus(TaskDocument.Load(id, false, session), TaskStatus.Imported, session);
            // A manager is neither the task's user nor its author.
            Task.Load(id, false, Open(1001)).FinishTask();
            Assert.Equal(TaskStatus.Finished, Task.Load(id, false, session).Status);
            // MarkDeleted stores DELFLAG 1; Delete then removes the task, so a load throws
            // NotFoundException carrying the task ID.
            Task.Load(id, false, session).MarkDeleted();
            Assert.Equal(1, Stored("DELFLAG", id));
            Task.Load(id, false, session).Delete();
            Exception e = Assert.Throws<NotFoundException>(() => Task.Load(id, false, session));
            Assert.Equal(string.Format(CultureStrings.TaskNotFound, id), e.Message);
        }

        [Fact]
        public void ImportedTaskBlocksNewTasks()
        {
            Expenditure exp = NewExpenditure();
            Task task = NewTask(exp, false);
            // An imported task on the expenditure makes Task.Create throw
            // ErrTaskCreateHasImportedTask.
            DomainDocumentHelper.SetTaskStatus(task.TaskDocument, TaskStatus.Imported, session);
            Exception e = Assert.Throws<DocumentException>(() => Task.Create(exp, false, session.CurUser, session));
            Assert.Equal(CultureStrings.ErrTaskCreateHasImportedTask, e.Message);
            // A deleted imported task blocks nothing.
            task.MarkDeleted();
            Task.Create(exp, false, session.CurUser, session);
        }

        [Fact]
        public void ExpenditureWithBillGetsNoTask()
        {
            Expenditure exp = NewExpenditure();
            BillToPay bill = TestData.Filled<BillToPay>(session, DocumentType.BillToPay);
            bill.Save();
            // The bill is made a child of the expenditure through PARENTDOCID, which makes
            // Task.Create refuse with the expenditure number in the message.
            db.Sql("UPDATE LOCALDOC SET PARENTDOCID = $1 WHERE DOCID = $2", exp.DocID, bill.DocID);
            Exception e = Assert.Throws<DocumentException>(() => Task.Create(exp, true, session.CurUser, session));
            Assert.Equal(string.Format(CultureStrings.ExpenditureNewTaskDenied, exp.DocNumber), e.Message);
        }

        [Fact]
        public void SetTaskStatusClosesTheDocumentOnlyWhenExecutingOrClosed()
        {
            int id = NewTask(NewExpenditure(), false).TaskDocumentID;
            TaskDocument doc = TaskDocument.Load(id, false, session);
            // Finished is stored as the task status, while the document stays in Edit.
            DomainDocumentHelper.SetTaskStatus(doc, TaskStatus.Finished, session);
            Assert.Equal((int)TaskStatus.Finished, Stored("TASKSTATUS", id));
            Assert.Equal((int)DocumentStatus.Edit, Stored("DOCSTATUS", id));
            // Executing also closes the task document, both in the database and in the loaded
            // object.
            DomainDocumentHelper.SetTaskStatus(doc, TaskStatus.Executing, session);
            Assert.Equal((int)TaskStatus.Executing, Stored("TASKSTATUS", id));
            Assert.Equal((int)DocumentStatus.Closed, Stored("DOCSTATUS", id));
            Assert.Equal(DocumentStatus.Closed, doc.DocStatus);
        }

        [Fact]
        public void ImportRefusesTasksNotExecutingOrWithUnknownItems()
        {
            Expenditure exp = NewExpenditure();
            Task task = NewTask(exp, false, (DocumentHelper.UnknownID, 1));
            Action import = () => DomainDocumentHelper.ImportTasksData(exp, true, false, session);
            // The checks come in this order: a task in Initial gives DocHasOpenedTask; an
            // executing task with an unknown line gives an error naming its task code; a closed
            // task gives ErrImportHasClosedTask.
            Assert.Equal(CultureStrings.DocHasOpenedTask, Assert.Throws<DocumentException>(import).Message);
            DomainDocumentHelper.SetTaskStatus(task.TaskDocument, TaskStatus.Executing, session);
            Assert.Equal(string.Format(CultureStrings.TaskDocHasUnknownDocumentItems, task.TaskCode), Assert.Throws<DocumentException>(import).Message);
            DomainDocumentHelper.SetTaskStatus(task.TaskDocument, TaskStatus.Closed, session);
            Assert.Equal(CultureStrings.ErrImportHasClosedTask, Assert.Throws<DocumentException>(import).Message);
            // After all three refusals the expenditure line still holds 2.
            Assert.Equal(2, Assert.Single(exp.DocumentItems).PackQuantity.Amount);
        }

        [Fact]
        public void ImportMergesQuantitiesAndAddsNewPacksWithRestAndPrice()
        {
            Expenditure exp = NewExpenditure();
            Task task = NewTask(exp, false, (1, 3), (2, 1000), (1, 5), (2, 500));
            DomainDocumentHelper.SetTaskStatus(task.TaskDocument, TaskStatus.Executing, session);

            // This import adds to the existing quantities: pack 1 becomes 2 + 3 + 5 = 10. Pack 2
            // is new, so it gets a line with 1000 + 500 = 1500, an expected quantity of 5500 and
            // the price 150 returned by the delegate.
            DomainDocumentHelper.ImportTasksData(exp, false, true, pack => new Money(150), session);
            Assert.Equal(2, exp.DocumentItems.Count);
            Assert.Equal(10, exp.DocumentItems[0].PackQuantity.Amount);
            GoodItem added = exp.DocumentItems[1];
            Assert.Equal((2, 1500, 5500, 150m), (added.PackID, added.PackQuantity.Amount, added.PackExpectedQuantity.Amount, added.PriceVAT.Amount));

            // With the first flag true, the task quantities replace the line's: pack 1 becomes 3 +
            // 5 = 8 instead of 10, and pack 2 stays 1500.
            DomainDocumentHelper.ImportTasksData(exp, true, false, session);
            Assert.Equal(new[] { 8, 1500 }, exp.DocumentItems.Select(i => i.PackQuantity.Amount));
        }

        [Fact]
        public void ApplyTaskImportSavesAndClosesTasksOrRollsBoth()
        {
            Expenditure exp = NewExpenditure();
            Task task = NewTask(exp, false, (1, 3));
            Task confirmed = NewTask(exp, false);
            foreach (Task t in new[] { task, confirmed })
                DomainDocumentHelper.SetTaskStatus(t.TaskDocument, TaskStatus.Executing, session);
            // The import changes only the expenditure in memory; the stored quantity stays 2 until
            // ApplyTaskImport.
            DomainDocumentHelper.ImportTasksData(exp, false, false, session);
            // Reads the quantity of the expenditure's only stored item.
            Func<object> stored = () => db.Sql("SELECT QUANTITY FROM LOCALDOCITEMS WHERE DOCID = $1", exp.DocID);

            // A confirmed task document cannot be closed: nothing of the import stays.
            db.Sql("UPDATE LOCALDOC SET DOCSTATUS = $1 WHERE DOCID = $2", (int)DocumentStatus.Confirmed, confirmed.TaskDocumentID);
            Exception e = Assert.Throws<DocumentException>(() => DomainDocumentHelper.ApplyTaskImport(exp, session));
            // The error names the move from Confirmed to Closed.
            Assert.Equal(string.Format(CultureStrings.DocStatusChange, DocumentStatus.Confirmed, DocumentStatus.Closed), e.Message);
            // After the failure, the stored quantity is still 2 and the other task is still
            // Executing: the expenditure save and the task closes are undone together.
            Assert.Equal(2, stored());
            Assert.Equal((int)TaskStatus.Executing, Stored("TASKSTATUS", task.TaskDocumentID));

            db.Sql("UPDATE LOCALDOC SET DOCSTATUS = $1 WHERE DOCID = $2", (int)DocumentStatus.Closed, confirmed.TaskDocumentID);
            DomainDocumentHelper.ApplyTaskImport(exp, session);
            // Once every task document can be closed, the import is saved as 2 + 3 = 5, and every
            // task of the expenditure is Closed.
            Assert.Equal(5, stored());
            Assert.All(Task.LoadTasks(exp, session), t => Assert.Equal(TaskStatus.Closed, t.Status));
        }
    }
}
