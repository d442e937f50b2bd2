/*
 * Wraps one row of the TASK table, which links a task document to the document it was created from
 * and records who performs the task, when, and its status. Static factories either create a new
 * task or load tasks by task document ID, by parent document, or all at once. The create path
 * checks permission and the parent's state first. Each loaded row is copied into the object's own
 * detached row. The task document is loaded lazily on first access and cached, and most properties
 * and checks go through it. Save writes the document and then the task row in one transaction on
 * the session's data provider, FinishTask moves the status to Finished, and most public members
 * log failures and rethrow them unchanged.
 */
#region Using

using System;
using System.Data;

using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.Globals;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Globals.UserPermission;
using QuaneRen.MP2003.Documents.Services;


#endregion

namespace QuaneRen.MP2003.Documents.Domain
{
	/// <summary>
	/// Expenditure Task.
	/// </summary>
	public sealed class Task : SessionContextObject
	{
		#region Private members

		/// <summary>
		/// Built from the session's data provider in Construct and used only by SaveTask to write
		/// the task row.
		/// </summary>
		private TaskGateway gateway;

		/// <summary>
		/// Cached task document; stays null until the TaskDocument property loads it, unless the
		/// three-argument constructor supplied it.
		/// </summary>
		private TaskDocument taskDocument;

		/// <summary>
		/// Private working copy of the task data: a detached row of a fresh TASK table, filled
		/// column by column in Construct, so the object never keeps a reference to the row it was
		/// loaded from.
		/// </summary>
		private DocumentDataSet.TASKRow taskRow = 
			(DocumentDataSet.TASKRow)new DocumentDataSet().TASK.NewRow();

		#endregion

		#region Load/Constructor

		/// <summary>
		/// This constructor should be used only readonly loading tasks.
		/// </summary>
		/// <param name="taskRow">A task row.</param>
		/// <param name="session">A DocumentManager session.</param>
		private Task(DocumentDataSet.TASKRow taskRow, Session session)
			: base(session)
		{
			// No document is cached here, so the TaskDocument property loads it from the database
			// on first use.
			Construct(taskRow, session);
		}

		/// <summary>
		/// This constructor should be used only readonly loading tasks.
		/// </summary>
		/// <param name="taskRow">A task row.</param>
		/// <param name="taskDocument">A task document to construct.</param>
		/// <param name="session">A DocumentManager session.</param>
		private Task(DocumentDataSet.TASKRow taskRow, TaskDocument taskDocument, Session session)
			: base(session)
		{
			// The supplied document must be the one the row points to; otherwise the cached
			// document and TaskDocumentID would disagree.
			if(taskRow.DOCID != taskDocument.DocID)
			{
				throw new ArgumentException("documentID mismatch");
			}
			Construct(taskRow, session);
			// Set after Construct so TaskDocument returns this instance instead of loading one by
			// DocID.
			this.taskDocument = taskDocument;
		}

		/// <summary>
		/// Constructs task object.
		/// </summary>
		/// <param name="taskRow">A task row.</param>
		/// <param name="session">A DocumentManager session.</param>
		private void Construct(DocumentDataSet.TASKRow taskRow, Session session)
		{
			// Check argument.
			if(session == null)
			{
				throw new ArgumentNullException(CultureStrings.SessionIsNull);
			}
			gateway = new TaskGateway(session.DataProvider);
			// Copying by index assumes the source row has the same TASK columns in the same order
			// as this object's row.
			for(int i = 0; i < taskRow.Table.Columns.Count; i ++)
			{
				this.taskRow[i] = taskRow[i];
			}
		}

		/// <summary>
		/// Creates the new expenditure-task.
		/// </summary>
		/// <param name="taskProvider">An expenditure document.</param>
		/// <param name="copyItems">If items should be copied to the task.</param>
		/// <param name="taskUser">The user performing the task.</param>
		/// <param name="session">An execution session.</param>
		/// <returns>A created task.</returns>
		public static Task Create(ITaskProvider taskProvider, bool copyItems, User taskUser, Session session)
		{
			// Checks run in a fixed order before anything is built: session and provider present,
			// TaskCreate permission for the parent's document type, parent not readonly, an
			// expenditure parent with no bill, and no live imported task; the first failing check
			// throws and nothing is created.
			try
			{
				// Validate arguments
				if(session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}
				if(taskProvider == null)
				{
					throw new ArgumentNullException(CultureStrings.ParentDocIsNull);
				}
				session.DemandPermission(
					DocumentHelper.ConvertToPermissionObject(taskProvider.Document.DocType),
					Permission.TaskCreate);

				// Check parent document modifiable state
				if(taskProvider.Document.IsReadonly)
				{
					throw new DocumentException(
						string.Format(CultureStrings.DocIsReadonly, taskProvider.Document.DocName, taskProvider.Document.DocNumber));
				}

				// Check bill of the expenditure
				Expenditure expenditure = taskProvider as Expenditure;
				// Only expenditure parents are checked for a bill; other providers pass this step.
				if(expenditure != null && expenditure.Bill != null)
				{
					throw new DocumentException(
						String.Format(CultureStrings.ExpenditureNewTaskDenied, taskProvider.Document.DocNumber));
				}

				// Check if another task already imported
				Task[] existingTasks = LoadTasks(taskProvider, session);
				// Only an Imported task that is not marked deleted blocks creation; deleted
				// imported tasks and tasks in any other status do not.
				foreach(Task existingTask in existingTasks)
				{
					if(existingTask.Status == TaskStatus.Imported && !existingTask.TaskDocument.MarkedDeleted)
					{
						throw new DocumentException(CultureStrings.ErrTaskCreateHasImportedTask);
					}
				}

				// The document is built first because its DocID is needed for the task row.
				TaskDocument taskDocument = TaskDocument.Create(
					taskProvider, copyItems, session);
				DocumentDataSet.TASKRow taskRow = (DocumentDataSet.TASKRow)new DocumentDataSet().TASK.NewRow();
				taskRow.DOCID = taskDocument.DocID;
				taskRow.TASKUSERID = taskUser.UserID;
				taskRow.TASKUSERFULLNAME = taskUser.FullName;
				// The date is stored in the format produced by DateTimeHelper.ToLogDate and read
				// back through LogToDate in TaskDate.
				taskRow.TASKDATE = DateTimeHelper.ToLogDate(DateTime.Now);
				taskRow.TASKSTATUS = (int)TaskStatus.Initial;
				// The row takes its DOCID from taskDocument, so the ID check in this constructor
				// always passes here.
				Task task = new Task(taskRow, taskDocument, session);
				// Links the document back to its task, so both sides of the pair refer to each
				// other in memory.
				task.TaskDocument.Task = task;
				// Numbering happens last, once every check has passed.
				task.TaskDocument.DocNumber = CreateTaskDocumentNumber(session);
				return task;
			}
			catch(NotFoundException exc)
			{
				// NotFound and permission failures are logged as errors under the DOC event code,
				// anything else under LoadSaveError; every branch rethrows with throw; so the
				// caller sees the original exception and stack trace.
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Loads the task from the database.
		/// </summary>
		/// <param name="taskDocID">A task document ID to load.</param>
		/// <param name="checkParentAlive">If the task's parent document should checked as alive.</param>
		/// <param name="session">An execution session object.</param>
		/// <returns>A task object.</returns>
		public static Task Load(int taskDocID, bool checkParentAlive, Session session)
		{
			// Reads the row by task document ID; zero rows gives NotFoundException, so callers
			// never get a task without data.
			try
			{
				// Check arguments
				if(session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}

				TaskGateway taskGateway = new TaskGateway(session.DataProvider);
				DocumentDataSet.TASKDataTable taskTable = new DocumentDataSet.TASKDataTable();
				taskGateway.LoadTaskByTaskDocID(taskDocID, taskTable);
				if(taskTable.Rows.Count == 0)
				{
					throw new NotFoundException(string.Format(CultureStrings.TaskNotFound, taskDocID));
				}
				Task task = new Task((DocumentDataSet.TASKRow)taskTable.Rows[0], session);
				// With checkParentAlive the document is loaded only to see whether its parent is
				// marked deleted; the cached copy is then dropped.
				if(checkParentAlive)
				{
					if(task.TaskDocument.ParentDocument.MarkedDeleted)
					{
						throw new NotFoundException(
							string.Format(CultureStrings.ParentDocNotFound, task.TaskDocument.ParentDocument.DocID));
					}
					task.taskDocument = null;
				}
				// The returned task is built afresh from the same row, so it has no cached
				// document and loads one on first access to TaskDocument.
				return new Task((DocumentDataSet.TASKRow)taskTable.Rows[0], session);
			}
			catch(NotFoundException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Loads task objects by teir parent documents.
		/// </summary>
		/// <param name="taskProvider">Task's parent document.</param>
		/// <param name="session">An execution session object.</param>
		/// <returns>An array of task objects.</returns>
		public static Task[] LoadTasks(ITaskProvider taskProvider, Session session)
		{
			try
			{
				// Check arguments
				if(taskProvider == null)
				{
					throw new ArgumentNullException(CultureStrings.ParentDocIsNull);
				}

				TaskGateway taskGateway = new TaskGateway(session.DataProvider);
				DocumentDataSet.TASKDataTable taskTable = new DocumentDataSet.TASKDataTable();
				// Fetches every task row for the parent's DocID; with none the result is an empty
				// array, not null or an exception.
				taskGateway.LoadTasks(taskProvider.Document.DocID, taskTable);

				Task[] taskArray = new Task[taskTable.Rows.Count];
				for(int i = 0; i < taskTable.Rows.Count; i ++)
				{
					DocumentDataSet.TASKRow row = (DocumentDataSet.TASKRow)taskTable.Rows[i];
					// Each task is built without its document, so reading TaskDocument on many of
					// them issues one load per task.
					taskArray[i] = new Task(row, session);
				}
				return taskArray;
			}
			catch(NotFoundException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Same shape as LoadTasks but with no parent filter; no permission is demanded here.
		/// </summary>
		public static Task[] LoadAll(Session session)
		{
			try
			{
				TaskGateway taskGateway = new TaskGateway(session.DataProvider);
				DocumentDataSet.TASKDataTable taskTable = new DocumentDataSet.TASKDataTable();
				taskGateway.LoadAllTasks(taskTable);

				Task[] taskArray = new Task[taskTable.Rows.Count];
				for(int i = 0; i < taskTable.Rows.Count; i ++)
				{
					DocumentDataSet.TASKRow row = (DocumentDataSet.TASKRow)taskTable.Rows[i];
					taskArray[i] = new Task(row, session);
				}
				return taskArray;
			}
			catch(NotFoundException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, session.CurUser.UserID));
				throw;
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// The document ID of the expenditure-task.
		/// </summary>
		public int TaskDocumentID
		{
			get
			{
				// Read straight from the row, so it needs no document load.
				return taskRow.DOCID;
			}
		}

		/// <summary>
		/// The task document object.
		/// </summary>
		public TaskDocument TaskDocument
		{
			get
			{
				try
				{
					// Loads on first access and caches; if loading throws, the field stays null
					// and the next access tries again.
					if(taskDocument == null)
					{
						taskDocument =
							(TaskDocument)DomainDocumentHelper.Load(taskRow.DOCID, false, Session);
					}
					return taskDocument;
				}
				catch(PermissionException exc)
				{
					Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
						LogEventCodes.DocManager.DOC, Session.CurUser.UserID));
					throw;
				}
				catch(Exception exc)
				{
					Log.Write(exc, MPLogInfoHolder.GetLogInfo(
						LogEventCodes.DocManager.LoadSaveError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		/// <summary>
		/// The task code.
		/// </summary>
		public string TaskCode
		{
			get
			{
				// Joins the document's type prefix, the parent's number and the task document's
				// number; e.g. prefix "T", parent number "15" and task number "42" give "T15 -
				// 42".
				return String.Format(
					"{0}{1} - {2}",
					this.TaskDocument.DocTypePrefix,
					this.TaskDocument.ParentDocument.DocNumber,
					this.TaskDocument.DocNumber);
			}
		}

		/// <summary>
		/// Task creator's unique identifier.
		/// </summary>
		public int TaskAuthorID
		{
			get
			{
				// The author comes from the document's owner, while TaskUserID comes from the task
				// row; the two can be different users.
				return (int)this.TaskDocument.OwnerUserID;
			}
		}

		/// <summary>
		/// Task creator's full name.
		/// </summary>
		public string TaskAuthorFullName
		{
			get
			{
				return this.TaskDocument.OwnerUserFullName;
			}
		}

		/// <summary>
		/// The user to perform the task.
		/// </summary>
		public int TaskUserID
		{
			get
			{
				return taskRow.TASKUSERID;
			}
		}

		/// <summary>
		/// The full name of the task user.
		/// </summary>
		public string TaskUserFullName
		{
			get
			{
				return taskRow.TASKUSERFULLNAME;
			}
		}

		/// <summary>
		/// The task date.
		/// </summary>
		public DateTime TaskDate
		{
			get
			{
				try
				{
					// Converts the stored log-format value back to a DateTime; a conversion
					// failure is logged and rethrown.
					return DateTimeHelper.LogToDate(taskRow.TASKDATE);
				}
				catch(Exception exc)
				{
					Log.Write(exc, MPLogInfoHolder.GetLogInfo(
						LogEventCodes.DocManager.LoadSaveError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		/// <summary>
		/// The task status.
		/// </summary>
		public TaskStatus Status
		{
			get
			{
				try
				{
					// The stored integer is mapped to TaskStatus by TypeConverter; a failed
					// conversion is logged and rethrown.
					return TypeConverter.ToTaskStatus(taskRow.TASKSTATUS);
				}
				catch(Exception exc)
				{
					Log.Write(exc, MPLogInfoHolder.GetLogInfo(
						LogEventCodes.DocManager.LoadSaveError, Session.CurUser.UserID));
					throw;
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Tries to close the document - sets the task status to Finished.
		/// </summary>
		/// <remarks>Normally, should be called after importing.</remarks>
		public void FinishTask()
		{
			try
			{
				// Demand permission
				DemandModifyPermission();
				// Checked after the permission demand, so an already finished task returns
				// quietly, but only for a caller who may modify it.
				if(this.Status == TaskStatus.Finished)
				{
					return;
				}

				// Task document should not have unknown items
				if(this.TaskDocument.HasUnknownDocumentItems)
				{
					throw new DocumentException(
						String.Format(CultureStrings.TaskDocHasUnknownDocumentItems, this.TaskCode));
				}

				// Check state transition
				TaskStatus target = TaskStatus.Finished;
				// A closed task cannot move to Finished; the state change is refused. An imported
				// task, the normal case, can.
				if(this.Status == TaskStatus.Closed)
				{
					throw new DocumentException(
						string.Format(
						CultureStrings.TaskStatusChange, this.Status, target));
				}
				// CheckModifiable and the parent-deleted test come after the status checks, so a
				// closed task is reported as a bad status change first. Only after all checks pass
				// does SetTaskStatus run, followed by updating the in-memory row so Status reads
				// Finished without reloading.
				this.TaskDocument.CheckModifiable();
				if(this.TaskDocument.ParentDocument.MarkedDeleted)
				{
					throw new DocumentException(
						string.Format(
						CultureStrings.TaskStatusChangeParentDeleted,
						this.Status,
						target));
				}

				// Finish the task
				DomainDocumentHelper.SetTaskStatus(this.TaskDocument, target, Session);
				
				// Update the task status
				this.taskRow.TASKSTATUS = (int)target;
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, Session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, Session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Saves the task object data.
		/// </summary>
		public void Save()
		{
			try
			{
				// Demand permission.
				DemandModifyPermission();

				DataProvider dataProvider = Session.DataProvider;
				// Locking the shared provider keeps other threads that use the same provider out
				// while the document and row are written.
				lock(dataProvider)
				{
					// Only the call that opens the transaction commits or rolls it back; when one
					// is already running, this save joins it and leaves the outcome to the outer
					// caller.
					bool isRootTransactionStarter = false;
					try
					{
						if(!Session.DataProvider.InTransaction)
						{
							Session.DataProvider.BeginTransaction();
							isRootTransactionStarter = true;
						}
						// The document is saved before the task row; a failure in either rolls
						// back both when this call opened the transaction.
						this.TaskDocument.Save();
						this.SaveTask();
						if(isRootTransactionStarter)
						{
							Session.DataProvider.Commit();
						}
					}
					catch(Exception)
					{
						if(isRootTransactionStarter)
						{
							Session.DataProvider.Rollback();
						}
						throw;
					}
				}
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, Session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, Session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Deletes the task by deleting its task document, which is loaded first when needed.
		/// </summary>
		public void Delete()
		{
			// No permission is demanded in this method itself; it goes only through
			// TaskDocument.Delete, loading the document first if it is not cached.
			try
			{
				// Delete task document.
				this.TaskDocument.Delete();
			}
			catch(NotFoundException exc)
			{
				Log.Write(
					exc, Log.MessageType.Error,
					MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DOC, Session.CurUser.UserID));
				throw;
			}
			catch(PermissionException exc)
			{
				Log.Write(
					exc, Log.MessageType.Error,
					MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DOC, Session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, Session.CurUser.UserID));
				throw;
			}
		}

		/// <summary>
		/// Marks the task and its document deleted.
		/// </summary>
		public void MarkDeleted()
		{
			try
			{
				// Permission is checked against the parent's firm and document type before the
				// document is marked deleted.
				PermissionObject docTypePermission =
					DocumentHelper.ConvertToPermissionObject(TaskDocument.ParentDocument.DocType);
				Session.DemandPermission(
					TaskDocument.ParentDocument.Firm, docTypePermission, Permission.TaskDelete);
				// Mark task document deleted.
				this.TaskDocument.MarkDeleted();
			}
			catch(NotFoundException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, Session.CurUser.UserID));
				throw;
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, Session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, Session.CurUser.UserID));
				throw;
			}
		}
		#endregion

		#region Internals

		/// <summary>
		/// Receives an already loaded document, which is used for the ID match and the parent
		/// check. The returned task is rebuilt without it and loads its own copy on first access.
		/// </summary>
		internal static Task Load(TaskDocument taskDocument, bool checkParentAlive, Session session)
		{
			try
			{
				// Check arguments
				if(session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}

				TaskGateway taskGateway = new TaskGateway(session.DataProvider);
				DocumentDataSet.TASKDataTable taskTable = new DocumentDataSet.TASKDataTable();
				taskGateway.LoadTaskByTaskDocID(taskDocument.DocID, taskTable);
				if(taskTable.Rows.Count == 0)
				{
					throw new NotFoundException(string.Format(CultureStrings.TaskNotFound, taskDocument.DocID));
				}
				Task task =
					new Task((DocumentDataSet.TASKRow)taskTable.Rows[0], taskDocument, session);
				// Unlike the public Load, the parent test reads the given document directly, so no
				// extra load happens for it.
				if(checkParentAlive && taskDocument.ParentDocument.MarkedDeleted)
				{
					throw new NotFoundException(
						string.Format(CultureStrings.ParentDocNotFound, task.TaskDocument.ParentDocument.DocID));
				}
				return new Task((DocumentDataSet.TASKRow)taskTable.Rows[0], session);
			}
			catch(PermissionException exc)
			{
				Log.Write(exc, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.DOC, session.CurUser.UserID));
				throw;
			}
			catch(Exception exc)
			{
				Log.Write(exc, MPLogInfoHolder.GetLogInfo(
					LogEventCodes.DocManager.LoadSaveError, session.CurUser.UserID));
				throw;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Draws IDs from the generator for the local document table and keeps drawing until one is
		/// not the number of any active document; e.g. if the generator returns 41 and an active
		/// document already has number 41, it draws the next ID.
		/// </summary>
		private static string CreateTaskDocumentNumber(Session session)
		{
			try
			{
				// Check arguments
				if(session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}
				string newNumber;
				do
				{
					newNumber = DomainDocumentHelper.GetNextID(
						SyncConst.LocalDoc.TableName,
						SyncConst.LocalDoc.DocID,
						session).ToString();
				}
				while(IsTaskDocumentNumberExists(newNumber, true, session));
				return newNumber;
			}
			catch(Exception exc)
			{
				Log.Write(exc, null);
				throw;
			}
		}

		/// <summary>
		/// Returns true when at least one document carries docNumber. With checkDeleted set, only
		/// active documents are searched, so a number held only by deleted documents counts as
		/// free.
		/// </summary>
		private static bool IsTaskDocumentNumberExists(
			string docNumber, bool checkDeleted, Session session)
		{
			try
			{
				// Check arguments
				if(session == null)
				{
					throw new ArgumentNullException(CultureStrings.SessionIsNull);
				}

				DocumentGateway gateway = new DocumentGateway(session.DataProvider);
				DocumentFilter docFilter = new DocumentFilter();
				docFilter.DocNumber = docNumber;
				if(checkDeleted)
				{
					docFilter.Delflag = DocumentFilter.DelflagStatus.OnlyActive;
				}
				DataTable docTable = gateway.FindDocuments(docFilter);
				if(docTable.Rows.Count == 0)
				{
					return false;
				}
				return true;
			}
			catch(Exception exc)
			{
				Log.Write(exc, null);
				throw;
			}
		}

		/// <summary>
		/// Checks whether the task could be modified.
		/// </summary>
		private void DemandModifyPermission()
		{
			// If the user is not the task owner or author
			if(
				(Session.CurUser.UserID != TaskUserID) &&
				(Session.CurUser.UserID != TaskAuthorID))
			{
				// Demand permission to do managment.
				Session.DemandPermission(
					this.taskDocument.ParentDocument.Firm,
					DocumentHelper.ConvertToPermissionObject(
					this.taskDocument.ParentDocument.DocType),
					Permission.TaskManagment);
			}
		}

		/// <summary>
		/// Writes a copy of the task row: it is added to a fresh dataset's TASK table, where it is
		/// in the Added state, and handed to the gateway; the object's own row is left untouched.
		/// </summary>
		private void SaveTask()
		{
			try
			{
				DocumentDataSet dataSet = new DocumentDataSet();
				DocumentDataSet.TASKRow row = (DocumentDataSet.TASKRow)dataSet.TASK.NewRow();
				for(int i= 0; i < taskRow.Table.Columns.Count; i ++)
				{
					row[i] = taskRow[i];
				}
				dataSet.TASK.Rows.Add(row);
				gateway.SaveTask(dataSet);
			}
			catch(Exception exc)
			{
				Log.Write(exc, null);
				throw;
			}
		}

		#endregion
	}
}
