/*
 * Turns stored document type codes into the matching domain document class, loading either by ID
 * from the database or from an unsaved DocumentDataSet. It also merges goods items from task
 * documents into an output document and later closes those tasks, builds the dataset for a
 * brand-new document, resets item prices from a price level, blanks groups of header fields, finds
 * a single child document and allocates IDs. Methods that write data lock the session's
 * DataProvider and open a transaction only when none is already open, so they can run inside a
 * caller's transaction. ApplyTaskImport closes every loaded task, and ImportTasksData throws on
 * any closed task that is not marked deleted, so importing again through the same provider fails
 * after the import is applied.
 */
using System;

using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Documents.Gateways;

using LocalDoc = QuaneRen.MP2003.Globals.SyncConst.LocalDoc;

namespace QuaneRen.MP2003.Documents.Domain {
    /// <summary>
    /// Static helpers only; no instance state is kept, and every database step goes through the
    /// Session passed in.
    /// </summary>
    internal class DomainDocumentHelper {

        public const int SystemUserID = -2;

        //загрузка документа с заданным ID
        public static Document Load(int docID, bool loadItems, Session session) {

            // A null session throws before any gateway is created or any row is read.
            if (session == null) {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }

            // Only the type code is read first, so that the right concrete class can then load the
            // full document by the same ID.
            DocumentGateway gateway = new DocumentGateway(session.DataProvider);
            DocumentType docType = gateway.GetDocumentType(docID);

            //если это документ выполнения заявки, то создается экземпляр класса
            if (DocumentHelper.IsTaskDocument(docType)) {
                // The task-document test runs before the switch, so any type that DocumentHelper
                // classes as a task document becomes a TaskDocument even if the switch also lists
                // it.
                return TaskDocument.Load(docID, loadItems, session);
            }

            // Some classes serve two type codes, such as receipt and loss inventory, or relocation
            // out and in; the class itself tells them apart after loading.
            switch (docType) {
                case DocumentType.Invoice: //Счет-фактура
                    return Invoice.Load(docID, loadItems, session);
                case DocumentType.ReceiptInventory: //Приходная накладная
                case DocumentType.LossInventory: //Расходная накладная
                    return Inventory.Load(docID, loadItems, session);
                case DocumentType.DiscardingCertificate: //Акт на списание
                    return DiscardingCertificate.Load(docID, loadItems, session);
                case DocumentType.DelReq: //Заявка поставщику
                case DocumentType.DelReqResp: //Расчетная заявка
                    return DeliveryOrder.Load(docID, loadItems, session);
                case DocumentType.PaymentOrder : //Расходный кассовый ордер
                    return BillPaid.Load(docID, loadItems, session);
                case DocumentType.BillToPay : //Счет к оплате
                    return BillToPay.Load(docID, loadItems, session);
                case DocumentType.RequestPaymentOrder : //Заявка на расходование денег
                    return Expenditure.Load(docID, loadItems, session);
                case DocumentType.TaxBill : //Голубой счет
                    return TaxBill.Load(docID, loadItems, session);
                case DocumentType.RelocationFrom : //Перемещение товаров (передача)
                case DocumentType.RelocationTo : //Перемещение товаров (прием)
                    return Relocation.Load(docID, loadItems, session);
                case DocumentType.ExpenditureRefund: //Возврат товара с оплатой
                case DocumentType.ExpenditureReturn: //Возврат товара без оплаты
                    return ExpenditureRefund.Load(docID, loadItems, session);
                case DocumentType.CashInOrder: //кассовый ордер (приходный)
                    // Cash in and cash out orders have no loadItems argument, so the flag is
                    // ignored for these two types.
                    return CashInOrder.Load(docID, session);
                case DocumentType.CashOutOrder: //кассовый ордер (расходный)
                    return CashOutOrder.Load(docID, session);
                default:
                    // Any type code with no case here is refused with an ArgumentException naming
                    // the type.
                    throw new ArgumentException(String.Format(CultureStrings.DocInstanceCreate, docType.ToString()));
            }
        }

        //загружает документ из переданного ДАТАСЕТа
        //данные еще не сохранены в БД
        public static Document Load(DocumentDataSet dataSet, bool itemsLoaded, Session session) {

            if (session == null) {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }

            // The dataset must hold exactly one LOCALDOC row; zero rows or several rows both throw
            // a DocumentException.
            if (dataSet.LOCALDOC.Rows.Count != 1)
                throw new DocumentException(CultureStrings.DocDataSetManyData);

            // The type code comes from that single row's DocType column and goes through
            // TypeConverter before the same dispatch as the ID overload.
            int typeId = Convert.ToInt32(dataSet.LOCALDOC.Rows[0][SyncConst.LocalDoc.DocType]);
            DocumentType docType = TypeConverter.ToDocumentType(typeId);

            //если это документ выполнения заявки, то создается экземпляр класса
            if (DocumentHelper.IsTaskDocument(docType)) {
                return new TaskDocument(dataSet, itemsLoaded, session);
            }

            // Same mapping as the ID-based Load, but each class is built by its constructor from
            // the dataset, so nothing is read from the database for the document body.
            switch (docType) {
                case DocumentType.Invoice: //Счет-фактура
                    return new Invoice(dataSet, itemsLoaded, session);
                case DocumentType.ReceiptInventory: //Приходная накладная
                case DocumentType.LossInventory: //Расходная накладная
                    return new Inventory(dataSet, itemsLoaded, session);
                case DocumentType.DiscardingCertificate: //Акт на списание
                    return new DiscardingCertificate(dataSet, itemsLoaded, session);
                case DocumentType.DelReq: //Заявка поставщику
                case DocumentType.DelReqResp: //Расчетная заявка
                    return new DeliveryOrder(dataSet, itemsLoaded, session);
                case DocumentType.PaymentOrder: //Расходный кассовый ордер
                    return new BillPaid(dataSet, itemsLoaded, session);
                case DocumentType.BillToPay: //Счет к оплате
                    return new BillToPay(dataSet, itemsLoaded, session);
                case DocumentType.RequestPaymentOrder: //Заявка на расходование денег
                    return new Expenditure(dataSet, itemsLoaded, session);
                case DocumentType.RelocationFrom: //Перемещение товаров (передача)
                case DocumentType.RelocationTo: //Перемещение товаров (прием)
                    return new Relocation(dataSet, itemsLoaded, session);
                case DocumentType.ExpenditureRefund: //Возврат товара с оплатой
                case DocumentType.ExpenditureReturn: //Возврат товара без оплаты
                    return new ExpenditureRefund(dataSet, itemsLoaded, session);
                case DocumentType.TaxBill: //Голубой счет
                    return new TaxBill(dataSet, itemsLoaded, session);
                case DocumentType.CashInOrder: //кассовый ордер (приходный)
                    return new CashInOrder(dataSet, session);
                case DocumentType.CashOutOrder: //кассовый ордер (расходный)
                    return new CashOutOrder(dataSet, session);
                default:
                    throw new ArgumentException(string.Format(CultureStrings.DocInstanceCreate, docType.ToString()));
            }
        }

        #region Import Tasks Data
        /// <summary>
        /// Supplies the price given to an item that ImportTasksData has to create for a pack not
        /// yet in the output document.
        /// </summary>
        public delegate QuaneRen.Globals.Units.Money DefaultPriceDelegate(Pack pack);
        public delegate Warehouse WarehouseDelegate();

        /// <summary>
        /// Without a price delegate, newly created items keep whatever price CreateDocumentItem
        /// gives them.
        /// </summary>
        public static void ImportTasksData(ITaskProvider taskProvider, bool clearQuantity, bool loadNewRest, Session session) {
            ImportTasksData(taskProvider, clearQuantity, loadNewRest, null, session);
        }
        /// <summary>
        /// Every task is checked before the output document is changed, so a status error leaves
        /// its items untouched. Matching items then get their quantities added to, and packs not
        /// yet present get a new item.
        /// </summary>
        public static void ImportTasksData(ITaskProvider taskProvider, bool clearQuantity, bool loadNewRest, DefaultPriceDelegate defaultPriceDelegate, Session session) {

            if (session == null) {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }

            // outDoc is the provider's document, the same object later used for the primary
            // warehouse in the rest lookup.
            GoodDocument outDoc = taskProvider.Document;

            Task[] tasks = Task.LoadTasks(taskProvider, session);
            // With no tasks the method returns before any clearing, so clearQuantity has no effect
            // in that case.
            if (tasks.Length == 0) {
                return;
            }

            // Tasks whose document is marked deleted are skipped. Every other task must be in
            // Executing status with no unknown items. Closed is tested first so that it gets its
            // own message, and any other non-executing status gives the open-task message.
            foreach (Task task in tasks) {
                if (!task.TaskDocument.MarkedDeleted) {
                    if (task.Status == TaskStatus.Closed) {
                        throw new DocumentException(CultureStrings.ErrImportHasClosedTask);
                    }
                    else if (task.Status != TaskStatus.Executing) {
                        throw new DocumentException(CultureStrings.DocHasOpenedTask);
                    }
                    else if (task.TaskDocument.HasUnknownDocumentItems) {
                        throw new DocumentException(string.Format(CultureStrings.TaskDocHasUnknownDocumentItems, task.TaskCode));
                    }
                }
            }

            // Zeroing keeps each item's pack data type and quantity mask, so the merged result is
            // the sum of the task quantities rather than that sum added on top of the old amounts.
            if (clearQuantity) {
                foreach (GoodItem item in outDoc.DocumentItems) {
                    item.PackQuantity = new Quantity(0, item.PackDType, item.QuantMask);
                }
            }

            foreach (Task task in tasks) {
                if (task.TaskDocument.MarkedDeleted) {
                    continue;
                }
                TaskDocument taskDocument = task.TaskDocument;
                // A second check per item: an unknown item stops the import at this point with its
                // own message.
                for (int i = 0; i < taskDocument.DocumentItems.Count; i++) {
                    GoodItem taskItem = taskDocument.DocumentItems[i];
                    if (taskItem.IsUnknown) {
                        throw new DocumentException(CultureStrings.ImportUnknownItemsProhibited);
                    }
                    bool needCreateNewItem = true;
                    // An item matches the first output item with the same PackID. For example, if
                    // the output holds pack 5 with 3 and two tasks each carry pack 5 with 2, the
                    // result is 4 when clearing and 7 when not.
                    for (int j = 0; j < outDoc.DocumentItems.Count; j++) {
                        GoodItem item = outDoc.DocumentItems[j];
                        if (taskItem.PackID == item.PackID) {
                            item.PackQuantity += taskItem.PackQuantity;
                            needCreateNewItem = false;
                            break;
                        }
                    }

                    // The new item is added to DocumentItems at the end of this block, and the
                    // inner loop re-reads Count, so the same pack in a later task item merges into
                    // it instead of creating a duplicate.
                    if (needCreateNewItem) {
                        Pack pack = Pack.Load(taskItem.PackID, session);
                        GoodItem newItem = outDoc.CreateDocumentItem(pack);
                        newItem.PackQuantity = taskItem.PackQuantity;
                        // The expected quantity comes from the rest in the output document's sales
                        // area and primary warehouse; if no rest is found, the item keeps the
                        // expected quantity it was created with.
                        if (loadNewRest) {
                            Rest rest = Rest.FindRest(outDoc.SArea, taskProvider.Document.PrimaryWarehouse, pack, session);
                            if (rest != null) {
                                newItem.PackExpectedQuantity = rest.Quantity;
                            }
                        }
                        if (defaultPriceDelegate != null) {
                            newItem.PriceVAT = defaultPriceDelegate(pack);
                        }
                        outDoc.DocumentItems.Add(newItem);
                    }
                }
            }
        }
        #endregion

        #region Tasks Manipulation
        /// <summary>
        /// фиксируется процесс получения данных по документам-заявкам
        /// </summary>
        /// <param name="taskProvider">документ-выборка</param>
        /// <param name="session">сессия работы с данными</param>
        public static void ApplyTaskImport(ITaskProvider taskProvider, Session session) {

            // A null session throws before the provider is locked or any transaction is opened.
            if (session == null) {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }

            // Locking the provider serialises this work with other code that locks the same
            // provider. SetTaskStatus locks it again below, which a Monitor allows on the same
            // thread.
            DataProvider provider = session.DataProvider;

            lock(provider) {
                bool trOpened = false;
                try {
                    // If the caller already has a transaction open, this method joins it and
                    // leaves commit or rollback to that caller; trOpened records whether this
                    // method owns the transaction.
                    if (!session.DataProvider.InTransaction) {
                        session.DataProvider.BeginTransaction();
                        trOpened = true;
                    }

                    // The output document is saved inside the same transaction as the status
                    // changes, so when this method owns the transaction a failure rolls back both
                    // the save and the task closing together.
                    taskProvider.Document.Save();

                    Task[] tasks = Task.LoadTasks(taskProvider, session);

                    // All loaded tasks are closed, including those whose document is marked
                    // deleted, which ImportTasksData skipped. Because the transaction is already
                    // open here, SetTaskStatus joins it instead of committing on its own.
                    foreach (Task task in tasks) {
                        DomainDocumentHelper.SetTaskStatus(task.TaskDocument, TaskStatus.Closed, session);
                    }

                    if(trOpened) {
                        session.DataProvider.Commit();
                    }
                }
                catch(Exception) {
                    if(trOpened) {
                        session.DataProvider.Rollback();
                    }
                    // The bare throw rethrows the original exception with its stack trace after
                    // any rollback.
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the task status through TaskGateway within the same lock-and-own-transaction
        /// pattern as ApplyTaskImport.
        /// </summary>
        public static void SetTaskStatus(TaskDocument taskDocument, TaskStatus taskStatus, Session session) {

            if (session == null) {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }
            DataProvider provider = session.DataProvider;

            lock(provider) {
                bool trOpened = false;
                try {
                    if (!session.DataProvider.InTransaction) {
                        session.DataProvider.BeginTransaction();
                        trOpened = true;
                    }

                    TaskGateway gateway = new TaskGateway(session.DataProvider);
                    gateway.SetTaskStatus(taskDocument.DocID, (int)taskStatus);

                    // Moving a task to Executing or Closed also saves its document with status
                    // Closed; any other task status leaves the document status as it is.
                    if(taskStatus == TaskStatus.Executing || taskStatus == TaskStatus.Closed) {
                        taskDocument.SaveStatus(DocumentStatus.Closed);
                    }
                    if(trOpened) {
                        session.DataProvider.Commit();
                    }
                }
                catch(Exception) {
                    if(trOpened) {
                        session.DataProvider.Rollback();
                    }
                    throw;
                }
            }
        }

        #endregion

        #region memento manipulation
        /// <summary>
        /// Adds one header row holding a key and value for the document. A null value is stored as
        /// a database null and anything else as its ToString text. No check is made for an existing
        /// row with the same key, so calling twice for one key adds two rows.
        /// </summary>
        public static void CreateHeaderItem(DocumentDataSet.LOCALDOCHEADERDataTable table, int docID, DocumentHeaderKey key, object value) {
            DocumentDataSet.LOCALDOCHEADERRow newRow = (DocumentDataSet.LOCALDOCHEADERRow)table.NewRow();
            newRow.DOCID = docID;
            newRow.FIELDKEY = (int)key;
            if (value == null) {
                newRow.SetFIELDVALUENull();
            }
            else {
                newRow.FIELDVALUE = value.ToString();
            }
            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Builds an in-memory dataset for a new document that is not yet saved; it can be given to
        /// the dataset overload of Load.
        /// </summary>
        public static DocumentDataSet CreateNewDocument(DocumentType documentType, Session session) {

            if (session == null) {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }

            // The ID is taken through GetNextID, which uses a separate session when a transaction
            // is open.
            int docId = DomainDocumentHelper.GetNextID(LocalDoc.TableName, LocalDoc.DocID, session);

            DocumentDataSet res = new DocumentDataSet();

            DocumentDataSet.LOCALDOCRow doc_row =
                (DocumentDataSet.LOCALDOCRow)res.LOCALDOC.NewRow();

            doc_row.DOCID = docId;
            // A new document starts with no parent document and no sales area, the current user in
            // BLOCKSAUSERID and today's date with no time part, as converted by ToLogDate. It also
            // starts in Edit status, with an empty number and a zero delete flag.
            doc_row.SetPARENTDOCIDNull();
            doc_row.SetSAREAIDNull();
            doc_row.BLOCKSAUSERID = session.CurUser.UserID;
            doc_row.DOCDATE = DateTimeHelper.ToLogDate(DateTime.Now.Date);
            doc_row.DOCTYPE = (int)documentType;
            doc_row.DOCSTATUS = (int)DocumentStatus.Edit;
            doc_row.DOCNUM = "";
            doc_row.DELFLAG = 0;
            res.LOCALDOC.Rows.Add(doc_row);

            //USERID
            DomainDocumentHelper.CreateHeaderItem(
                res.LOCALDOCHEADER,
                docId,
                DocumentHeaderKey.USER,
                session.CurUser.UserID);

            //USERNAME
            DomainDocumentHelper.CreateHeaderItem(
                res.LOCALDOCHEADER,
                docId,
                DocumentHeaderKey.USER_NAME,
                session.CurUser.FullName);

            return res;
        }
        #endregion

        #region Price manipulation
        /// <summary>
        /// Sets each item's price from the given level, with defaultPrcLevel also passed to
        /// LoadPackPrice. Recalculation suppression is turned off for the loop and restored in
        /// finally, and RecalculateSum runs there as well, so totals are recomputed even when an
        /// item throws.
        /// </summary>
        public static void ResetPrice(GoodDocument doc, PrcLevel prcLevel, PrcLevel defaultPrcLevel, Session session) {
            if (doc == null) {
                throw new ArgumentNullException("doc");
            }
            if (prcLevel == null) {
                throw new ArgumentNullException("prcLevel");
            }

            bool oldIsSumRecalculateSuppressed = doc.IsSumRecalculateSuppressed;
            try {
                doc.IsSumRecalculateSuppressed = false;

                foreach (GoodItem item in doc.DocumentItems) {
                    // Unknown items keep their current price.
                    if (item.IsUnknown) {
                        continue;
                    }
                    Pack pack = Pack.FindByID(item.PackID, session);
                    // A pack that cannot be found, or one with no price for these levels, gives
                    // the item a price of zero rather than leaving the old price.
                    if (pack == null) {
                        item.PriceVAT = new Money(0);
                        continue;
                    }
                    Money? price = pack.LoadPackPrice(prcLevel, defaultPrcLevel);
                    if (price.HasValue) {
                        item.PriceVAT = price.Value;
                        continue;
                    }
                    item.PriceVAT = new Money(0);
                }
            }
            finally {
                doc.IsSumRecalculateSuppressed = oldIsSumRecalculateSuppressed;
                doc.RecalculateSum();
            }
        }
        #endregion
        #region Clear Headers
        /// <summary>
        /// Rows are kept, not removed. The FIRM row becomes a database null and the other firm rows
        /// become empty strings. Keys not present in the table are simply left absent.
        /// </summary>
        public static void ClearFirmHeader(QuaneRen.MP2003.Documents.Gateways.DocumentDataSet.LOCALDOCHEADERDataTable header) {
            foreach (DocumentDataSet.LOCALDOCHEADERRow row in header.Rows) {
                if (row.FIELDKEY == (int)DocumentHeaderKey.FIRM) {
                    row.SetFIELDVALUENull();
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.FIRM_NAME) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.EDRPOU) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.IPN) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.TAX) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.CERO) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.TAXCERO) {
                    row.FIELDVALUE = "";
                }
            }
        }

        /// <summary>
        /// Both tests match the same key, so a WAREHOUSE row is first set to null and then to an
        /// empty string, and ends up holding the empty string.
        /// </summary>
        public static void ClearPrimaryWarehouseHeader(QuaneRen.MP2003.Documents.Gateways.DocumentDataSet.LOCALDOCHEADERDataTable header) {
            foreach (DocumentDataSet.LOCALDOCHEADERRow row in header.Rows) {
                if (row.FIELDKEY == (int)DocumentHeaderKey.WAREHOUSE) {
                    row.SetFIELDVALUENull();
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.WAREHOUSE) {
                    row.FIELDVALUE = "";
                }
            }
        }

        /// <summary>
        /// As with the primary warehouse, a SECWAREHOUSE row ends up holding an empty string
        /// because the second assignment follows the null.
        /// </summary>
        public static void ClearSecondaryWarehouseHeader(QuaneRen.MP2003.Documents.Gateways.DocumentDataSet.LOCALDOCHEADERDataTable header) {
            foreach (DocumentDataSet.LOCALDOCHEADERRow row in header.Rows) {
                if (row.FIELDKEY == (int)DocumentHeaderKey.SECWAREHOUSE) {
                    row.SetFIELDVALUENull();
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.SECWAREHOUSE) {
                    row.FIELDVALUE = "";
                }
            }
        }
        /// <summary>
        /// The COMPANY row becomes a database null, and the name, registry number, tax number,
        /// region, city and address rows become empty strings.
        /// </summary>
        public static void ClearCompanyHeader(QuaneRen.MP2003.Documents.Gateways.DocumentDataSet.LOCALDOCHEADERDataTable header) {
            foreach (DocumentDataSet.LOCALDOCHEADERRow row in header.Rows) {
                if (row.FIELDKEY == (int)DocumentHeaderKey.COMPANY) {
                    row.SetFIELDVALUENull();
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.COMPANY_NAME) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.REGNUM) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.TAXIDENTNUM) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.REGION) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.CITY) {
                    row.FIELDVALUE = "";
                }
                if (row.FIELDKEY == (int)DocumentHeaderKey.ADDRESS) {
                    row.FIELDVALUE = "";
                }
            }
        }

        /// <summary>
        /// Only the price level row is cleared, and it is set to a database null.
        /// </summary>
        public static void ClearPrcLevelHeader(QuaneRen.MP2003.Documents.Gateways.DocumentDataSet.LOCALDOCHEADERDataTable header) {
            foreach (DocumentDataSet.LOCALDOCHEADERRow row in header.Rows) {
                if (row.FIELDKEY == (int)DocumentHeaderKey.PRCLEVEL) {
                    row.SetFIELDVALUENull();
                }
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Returns null when the parent has no child of the given type, throws a DocumentException
        /// naming the parent and child type when there is more than one, and otherwise loads the
        /// only one.
        /// </summary>
        public static Document FindChildDocument(Document parentDocument, DocumentType childDocType, bool loadItems, Session session) {
            try {
                DocumentGateway gateway = new DocumentGateway(session.DataProvider);
                int[] childIDs = gateway.LoadDocIDByParentID(parentDocument.DocID, childDocType);
                if (childIDs.Length == 0)
                    return null;

                // This DocumentException is caught by the general handler below, so it is logged
                // as a load failure before it reaches the caller.
                if (childIDs.Length > 1) {
                    string message = string.Format(CultureStrings.MultipleDocByParentDoc, parentDocument.DocName, parentDocument.DocNumber, DocumentHelper.GetDocName(childDocType));
                    throw new DocumentException(message);
                }
                return Document.LoadDocument(childIDs[0], loadItems, session);
            }
            catch (PermissionException ex) {
                Log.Write(ex, Log.MessageType.AccessViolation, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.NoPermissionToLoadDocument, session.CurUser.UserID));
                throw;
            }
            catch (Exception ex) {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.UnableToLoadDocument, session.CurUser.UserID));
                throw;
            }
        }
        #endregion

        /// <summary>
        /// The tax number is checked before the registry number, so the message names the first
        /// field found blank; values made only of spaces count as blank.
        /// </summary>
        public static void CheckCompany(Company company) {
            if (company == null) {
                throw new ArgumentNullException("company");
            }
            if (company.TaxIdentNum.Trim() == "") {
                throw new DocumentException(string.Format(CultureStrings.CompanyTaxIdentNumIsEmpty, company.CompanyName));
            }
            if (company.RegistryNum.Trim() == "") {
                throw new DocumentException(string.Format(CultureStrings.CompanyRegistryNumIsEmpty, company.CompanyName));
            }
        }

        /// <summary>
        /// Uses the same tests as CheckCompany, but returns false instead of throwing; a null
        /// company still throws.
        /// </summary>
        public static bool IsCompanyComplete(Company company) {
            if (company == null) {
                throw new ArgumentNullException("company");
            }
            if (company.TaxIdentNum.Trim() == "") {
                return false;
            }
            if (company.RegistryNum.Trim() == "") {
                return false;
            }
            return true;
        }

        #region GetNextID Method
        /// <summary>
        /// Определяется следующий свободный идентификатор для определенной директории и атрибута
        /// </summary>
        /// <param name="dirName">Название директории</param>
        /// <param name="fieldName">Название атрибута</param>
        public static int GetNextID(string dirName, string fieldName, Session session) {
            // With no open transaction, the ID is taken from the caller's own provider. Inside a
            // transaction, a new Session is opened and closed in finally, so the ID is allocated
            // outside the caller's transaction.
            if (!session.DataProvider.InTransaction) {
                return session.DataProvider.GetNextID(dirName, fieldName);
            }
            else {
                Session session2 = new Session(true, true);
                try {
                    return session2.DataProvider.GetNextID(dirName, fieldName);
                }
                finally {
                    session2.Close();
                }
            }
        }

        /// <summary>
        /// Определяется следующий свободный набор идентификаторов для определенной директории и атрибута
        /// </summary>
        /// <param name="dirName">Название директории</param>
        /// <param name="fieldName">Название атрибута</param>
        public static int[] GetNextID(string dirName, string fieldName, int count, Session session) {
            // Same choice of session as the single-ID overload, but a block of count IDs is
            // requested in one call.
            if (!session.DataProvider.InTransaction) {
                return session.DataProvider.GetNextID(dirName, fieldName, count);
            }
            else {
                Session session2 = new Session(true, true);
                try {
                    return session2.DataProvider.GetNextID(dirName, fieldName, count);
                }
                finally {
                    session2.Close();
                }
            }
        }


        #endregion

        /// <summary>
        /// Enum.IsDefined accepts only values declared in SystemType; any other integer throws
        /// instead of being cast to an undeclared value.
        /// </summary>
        public static SystemType ToSystemType(int value) {
            if (!Enum.IsDefined(typeof(SystemType), value)) {
                throw new ArgumentOutOfRangeException(string.Format(CultureStrings.InvalidSystemType, value));
            }
            return (SystemType)value;
        }

    }
}
