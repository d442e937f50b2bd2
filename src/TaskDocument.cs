/*
 * Represents a task as a goods document linked to a parent goods document. Create builds a new
 * record tied to the parent (same area, the parent's DocID, the creator firm and the VAT flag) and
 * can copy the parent's items with all amounts set to zero. Load rebuilds a task from stored data.
 * The parent and the Task are loaded on first access and then cached in fields. Delete permission
 * and the primary warehouse are taken from the parent, and restore is always refused.
 */
using System;
using QuaneRen.MP2003.Globals;
using QuaneRen.Globals;

using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    public sealed class TaskDocument : GoodDocument
    {
        #region fields
        /// <summary>
        /// Set directly by Create; for loaded tasks it stays null until ParentDocument first reads
        /// PARENTDOCID and loads the parent.
        /// </summary>
        private GoodDocument parentDocument;
        /// <summary>
        /// Filled on first read of Task, or by the internal setter.
        /// </summary>
        private Task task;

        /// <summary>
        /// Passes false to the base so that items are set here only after the doc type check and
        /// the default header fields.
        /// </summary>
        internal TaskDocument(DocumentDataSet inputDataSet, bool itemsLoaded, Session session)
            : base(inputDataSet, false, session)
        {
            // Rejects any data set whose doc type is not a task type, before any header value is
            // written.
            if (!DocumentHelper.IsTaskDocument(DocType))
                throw new DocumentException(string.Format(CultureStrings.CreateTaskDocument, DocType));

            AddDefaultRequiredFields();
            if (itemsLoaded)  SetDocumentItems(inputDataSet); 
            
            // Runs last so the default header values and items just added fall under what it
            // clears.
            ClearChanged();
        }
        #endregion fields

        #region static function

        /// <summary>
        /// The Create permission is demanded on the parent's doc type, not on the task type. Every
        /// failure is logged and rethrown. The general catch takes the user ID through
        /// ReferenceHelper rather than session.CurUser, and it is the catch that receives a
        /// null-session ArgumentNullException.
        /// </summary>
        internal static TaskDocument Create(ITaskProvider taskProvider, bool copyItems, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);
                if (taskProvider == null) throw new ArgumentNullException(CultureStrings.ParentDocIsNull);

                session.DemandPermission(DocumentHelper.ConvertToPermissionObject(taskProvider.Document.DocType), UserPermission.Permission.Create);


                //создание задачи(пустой контейнер)
                DocumentDataSet localDataSet = DomainDocumentHelper.CreateNewDocument(DocumentHelper.GetTaskDocType(taskProvider.Document.DocType), session);
                // The task copies the parent's area and stores the parent's DocID, which
                // ParentDocument and CheckRequiredFieldsValue later depend on.
                localDataSet.LOCALDOC.Rows[0][SyncConst.SArea.SAreaID] = taskProvider.Document.SArea.SAreaID;
                localDataSet.LOCALDOC.Rows[0][SyncConst.LocalDoc.ParentDocID] = taskProvider.Document.DocID;

                // Reads back the DocID produced by CreateNewDocument so the creator-firm header
                // row can be keyed to it.
                int newTaskDocID = Convert.ToInt32(localDataSet.LOCALDOC.Rows[0][SyncConst.LocalDoc.DocID]);

                DomainDocumentHelper.CreateHeaderItem(localDataSet.LOCALDOCHEADER, newTaskDocID, DocumentHeaderKey.FirmIDCreatorKey, taskProvider.Document.Firm.FirmID);
                TaskDocument taskDocument = new TaskDocument(localDataSet, true, session);
                // Caches the parent so ParentDocument does not reload it.
                taskDocument.parentDocument = taskProvider.Document;
                // Stored as the text "1" or "0"; the UseVAT getter parses it back.
                taskDocument.SetHeaderValue(DocumentHeaderKey.IsUseVAT, taskProvider.Document.UseVAT ? "1" : "0");
                
                //создание записей о товарах для задачи
                if (copyItems)
                {
                    // Each copy takes the parent item's data through SetRowData, is re-keyed to
                    // the task's DocID, and has its quantity, prices and sums zeroed. For example,
                    // a parent line with quantity 5 and price 10 becomes a task line for the same
                    // goods with quantity 0 and price 0.
                    foreach (GoodItem item in taskProvider.Document.DocumentItems)
                    {
                        DocumentDataSet.LOCALDOCITEMSRow row = localDataSet.LOCALDOCITEMS.NewLOCALDOCITEMSRow();
                        item.SetRowData(row);
                        row.DOCID       = taskDocument.DocID;
                        row.QUANTITY    = 0;
                        row.PRICE       = 0;
                        row.PRICEVAT    = 0;
                        row.ITEMSUM     = 0;
                        row.ITEMSUMVAT  = 0;
                        GoodItem goodItem = taskDocument.CreateDocumentItem(row);
                        taskDocument.documentItems.Add(goodItem, false, false);
                    }
                }
                return taskDocument;
            }
            catch (NotFoundException e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_CREATE_NEW_DOC, session.CurUser.UserID));
                throw;
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_CREATE_NEW_DOC, session.CurUser.UserID));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_LOAD_DOCUMENT, ReferenceHelper.CurUserID(session)));
                throw;
            }
        }
        #endregion static function

        #region overrides

        /// <summary>
        /// Checks Remove against the parent's firm and doc type. This loads the parent if it is not
        /// cached and throws if PARENTDOCID is null.
        /// </summary>
        internal override void DemandDeletePermission()
        {
            Session.DemandPermission(ParentDocument.Firm, DocumentHelper.ConvertToPermissionObject(ParentDocument.DocType), UserPermission.Permission.Remove);
        }

        /// <summary>
        /// Restoring a task always fails with a DocumentException.
        /// </summary>
        internal override void DemandRestorePermission()
        {
            throw new DocumentException(CultureStrings.TaskRestoreNotImplemented);
        }
        #endregion overrides

        #region properties
        /// <summary>
        /// "1" gives true and "0" gives false. A null string converts to 0 and so gives false,
        /// while non-numeric text throws FormatException.
        /// </summary>
        internal override bool UseVAT
        {
            get { return Convert.ToInt32(GetHeaderStringValue(DocumentHeaderKey.IsUseVAT)) == 1; }
        }
       
        #region static

        /// <summary>
        /// No permission is demanded here beyond what LoadDocumentData does. The constructor throws
        /// if the stored document is not a task. The parent is left unset and is loaded later on
        /// demand.
        /// </summary>
        public static TaskDocument Load(int docID, bool loadItems, Session session)
        {
            try
            {
                DocumentDataSet localDataSet = GoodDocument.LoadDocumentData(docID, loadItems, session);
                return new TaskDocument(localDataSet, loadItems, session);
            }
            catch (NotFoundException e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_CREATE_NEW_DOC, session.CurUser.UserID));
                throw;
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_CREATE_NEW_DOC, session.CurUser.UserID));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_LOAD_DOCUMENT, session.CurUser.UserID));
                throw;
            }
        }
        #endregion static

        public Task Task
        {
            // Loads the task on first read; if Task.Load returns null, every later read tries
            // again.
            get { return task == null ? task = Task.Load(this, false, Session) : task; }
            internal set
            {
                // Accepts only a task whose TaskDocument has this document's DocID.
                if (value.TaskDocument.DocID != DocID) throw new ArgumentException(CultureStrings.TaskBelongsToAnotherDocument);
                task = value;
            }
        }

        /// <summary>
        /// Склад операции - это склад документа к которому прикреплена задача
        /// </summary>
        public override Warehouse PrimaryWarehouse
        {
            // Delegates to the parent, which may trigger loading it.
            get { return ParentDocument.PrimaryWarehouse; }
        }

        /// <summary>
        /// Документ, к которому привязана задача
        /// </summary>
        public GoodDocument ParentDocument
        {
            get
            {
                try
                {
                    // The null check runs on every access, even after the parent is cached, so
                    // clearing PARENTDOCID makes later reads throw.
                    if (localDoc.IsPARENTDOCIDNull()) throw new DocumentException(CultureStrings.ParentDocIdForTaskIsNull);
                    if (parentDocument == null)
                        parentDocument = (GoodDocument)DomainDocumentHelper.Load(localDoc.PARENTDOCID, false, Session);

                    return parentDocument;
                }
                catch (NotFoundException e)
                {
                    Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_CREATE_NEW_DOC, Session.CurUser.UserID));
                    throw;
                }
                catch (PermissionException e)
                {
                    Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_CREATE_NEW_DOC, Session.CurUser.UserID));
                    throw;
                }
                catch (Exception e)
                {
                    Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_LOAD_DOCUMENT, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        /// <summary>
        /// Можно ли изменять список товаров в подчиненных документах
        /// </summary>
        public bool CanModifyDocGoodsList
        {
            get
            {
                try
                {
                    // An absent header counts as true. Otherwise the result is true only when the
                    // stored value is 1. New tasks get 1 from AddDefaultRequiredFields, so the
                    // default is true.
                    if(!IsHeaderFieldExists(DocumentHeaderKey.IsDocGoodsListReadOnly)) return true;

                    int resultValue = Convert.ToInt32(GetHeaderStringValue(DocumentHeaderKey.IsDocGoodsListReadOnly));
                    return resultValue == 1;
                }
                catch (Exception e)
                {
                    Log.Write(e, null);
                    throw;
                }
            }
            set
            {
                try
                {
                    // The permission check and the modifiability check both run before the header
                    // is written; true is stored as 1 and false as 0.
                    DemandModifyPermission();
                    CheckModifiable();
                    SetHeaderValue(DocumentHeaderKey.IsDocGoodsListReadOnly, value ? 1 : 0);    
                }
                catch (PermissionException e)
                {
                    Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_CREATE_NEW_DOC, Session.CurUser.UserID));
                    throw;
                }
                catch (Exception e)
                {
                    Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.CANNOT_LOAD_DOCUMENT, Session.CurUser.UserID));
                    throw;
                }
            }
        }


        #endregion properties

        #region validate fields
        public override void CheckRequiredFieldsValue()
        {
            base.CheckRequiredFieldsValue();

            // Adds the parent-link requirement on top of the base checks.
            if (localDoc.IsPARENTDOCIDNull()) throw new DocumentException(CultureStrings.ParentDocIDIsEmpty);
        }

        /// <summary>
        /// Each of the four keys gets a default only when it is absent, so loaded documents keep
        /// their stored values. FIRM_TO_ID gets DBNull, the department and operation type get 0,
        /// and IsDocGoodsListReadOnly gets 1.
        /// </summary>
        private void AddDefaultRequiredFields()
        {
            DocumentHeaderKey headerKey = DocumentHeaderKey.FIRM_TO_ID;

            if (!IsHeaderFieldExists(headerKey))
            {
                SetHeaderValue(headerKey, System.DBNull.Value);
            }

            headerKey = DocumentHeaderKey.DepartmentKey;

            if (!IsHeaderFieldExists(headerKey))
            {
                SetHeaderValue(headerKey, 0);
            }

            headerKey = DocumentHeaderKey.OperationTypeKey;

            if (!IsHeaderFieldExists(headerKey))
            {
                SetHeaderValue(headerKey, 0);
            }

            headerKey = DocumentHeaderKey.IsDocGoodsListReadOnly;

            if (!IsHeaderFieldExists(headerKey))
            {
                SetHeaderValue(headerKey, 1);
            }
        }

        #endregion validate fields
    }
}
