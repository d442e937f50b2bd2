/*
 * Implements the shared behavior of goods documents: a lazily loaded collection of goods items,
 * checks that item numbers are unique, merging of repeated packs, header totals, copying and
 * saving. Item data reaches the object either from the gateway through LoadDocumentItems, which
 * the first read of DocumentItems triggers, or from a dataset through SetDocumentItems. The paths
 * that change item amounts call RecalculateSum, which writes five totals into the header. Save
 * builds a fresh DocumentDataSet from the in-memory rows, adds export tables when closing, and
 * writes it inside a transaction while holding the document lock. Most public members log failures
 * with the current user's ID and rethrow them unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;

using QuaneRen.MP2003.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// Derived types supply PrimaryWarehouse and may override Save, CompressDocumentItems,
    /// CheckDocItems and LoadAndRecalculateSum. The documentItems field stays null until something
    /// asks for items, so many members here can trigger a gateway read as a side effect.
    /// </summary>
    public abstract class GoodDocument : Document
    {
        #region Поля

        /// <summary>
        /// Элементы документа.
        /// </summary>
        protected DocumentItemCollection<GoodItem> documentItems;

        /// <summary>
        /// Определяет, имеет ли документ сумму.
        /// </summary>
        private bool hasSum = true;

        /// <summary>
        /// Определяет, нужно ли подавлять пересчет суммарного значения документа.
        /// </summary>
        private bool isRecalculateSuppressed = false;

        #endregion

        #region Конструцторы и диструктор

        /// <summary>
        /// Инициализация - создание нового докумета.
        /// </summary>
        /// <param name="inputDataSet">Исходный датасет с данными документа.</param>
        /// <param name="hasSum">Имеет ли документ сумму.</param>
        /// <param name="session">Сессия работы с документами.</param>
        protected GoodDocument(DocumentDataSet inputDataSet, bool hasSum, Session session)
            : base(inputDataSet, session)
        {
            // When false, RecalculateSum returns at once, so it never rewrites the Sum, SumVAT,
            // SumTotal, SumTotalVAT or Discount header values from the items.
            this.hasSum = hasSum;
        }

        #endregion

        /// <summary>
        /// Создает новый элемент документа.
        /// </summary>
        /// <param name="pack">Упаковка товара.</param>
        /// <returns>Новый элемент документа.</returns>
        public GoodItem CreateDocumentItem(Pack pack)
        {
            try
            {
                // The item number is requested from DomainDocumentHelper for the DocItemNum column
                // of the local items table through this session. It is not computed from this
                // document's own items.
                int newDocItemNum = DomainDocumentHelper.GetNextID(SyncConst.LocalDocItems.TableName,
                    SyncConst.LocalDocItems.DocItemNum, this.Session);

                return new GoodItem(this, pack, newDocItemNum);
            }
            catch (Exception ex)
            {
                // Logged as a failed object action with the current user's ID, then rethrown by a
                // bare throw so the original stack trace is kept.
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Создает новый элемент документа.
        /// </summary>
        /// <param name="row">Строка документа.</param>
        /// <returns>Новый элемент документа.</returns>
        public GoodItem CreateDocumentItem(DocumentDataSet.LOCALDOCITEMSRow row)
        {
            try
            {
                // Wraps an existing stored row and keeps that row's own item number, so no new
                // number is requested, unlike the Pack overload.
                return new GoodItem(this, row);
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Элементы документа.
        /// </summary>
        public DocumentItemCollection<GoodItem> DocumentItems
        {
            get
            {
                try
                {
                    // Lazy load: the first read fetches rows from the gateway, and later reads
                    // return the same collection object. Because LoadDocumentItems recalculates
                    // sums, this first read can also update the header totals.
                    if (this.documentItems == null)
                    {
                        this.LoadDocumentItems();
                    }

                    return this.documentItems;
                }
                catch (NotFoundException ex)
                {
                    // A missing document and a denied permission are both logged as warnings under
                    // the access-denied code. Any other error falls to the general handler below,
                    // and all three handlers rethrow.
                    Log.Write(ex, Log.MessageType.Warning, MPLogInfoHolder.GetLogInfo(
                        LogEventCodes.DocManager.AccessDenied, Session.CurUser.UserID));
                    throw;
                }
                catch (PermissionException ex)
                {
                    Log.Write(ex, Log.MessageType.Warning, MPLogInfoHolder.GetLogInfo(
                        LogEventCodes.DocManager.AccessDenied, Session.CurUser.UserID));
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                        LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        /// <summary>
        /// Определяет, есть ли в документе элементы с неизвестными данным.
        /// </summary>
        public bool HasUnknownDocumentItems
        {
            get
            {
                try
                {
                    if (this.documentItems == null)
                    {
                        // When items are not loaded, the gateway counts unknown items for this
                        // DocID in storage instead of loading them, so the answer reflects saved
                        // rows only. Once items are loaded, the in-memory items are scanned
                        // instead, and those include unsaved edits.
                        return this.GetGateway().GetNumUnknownDocItems(this.DocID) > 0;
                    }

                    foreach (GoodItem item in documentItems)
                    {
                        if (item.IsUnknown)
                        {
                            return true;
                        }
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                        LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                    throw;
                }
            }
        }

        public bool HasPack(int packID)
        {
            // Reading DocumentItems here loads the items if needed. The scan stops at the first
            // item with the same PackID, so a document with no items returns false.
            foreach (GoodItem item in DocumentItems)
            {
                if (packID == item.PackID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Сохраняет текущее состояние документа.
        /// </summary>
        public override void Save()
        {
            try
            {
                // The EditDoc permission is demanded first, so a denied user never reaches
                // validation, locking or the gateway. Save(false) keeps the current status, except
                // that Undefined becomes Consistent.
                this.Session.DemandPermission(this, UserPermission.Permission.EditDoc);
                Save(false);
            }
            catch (PermissionException ex)
            {
                Log.Write(ex, Log.MessageType.Warning, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.AccessDenied, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Closes the document: saves it with the Closed status and writes its export rows.
        /// </summary>
        public void Close()
        {
            try
            {
                // Closing needs the Close permission rather than EditDoc. Save(true) rejects a
                // document that is already Closed, so a second call to Close on the same document
                // fails.
                Session.DemandPermission(this, UserPermission.Permission.Close);
                Save(true);
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.DocumentsAccessDenied, Session.CurUser.UserID));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Documents, Session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Удаляет документ.
        /// </summary>
        public override void Delete()
        {
            try
            {
                // Deletion goes straight to the gateway by DocID. The loaded items and header rows
                // of this object are left in memory unchanged.
                this.GetGateway().DeleteDocument(this.DocID);
            }
            catch (NotFoundException ex)
            {
                Log.Write(ex, Log.MessageType.Warning, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.AccessDenied, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException ex)
            {
                Log.Write(ex, Log.MessageType.Warning, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.AccessDenied, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Сжимает элементы документа. Удаляет повторяющиеся позиции, 
        /// складывает количество и скидку для повторяющихся позиций.
        /// </summary>
        public virtual void CompressDocumentItems()
        {
            try
            {
                // Items are loaded first because the merge works on the in-memory collection. With
                // zero or one item there is nothing to merge, so the method returns without
                // recalculating the sum.
                if (documentItems == null)
                {
                    this.LoadDocumentItems();
                }

                if (documentItems.Count <= 1)
                {
                    return;
                }

                List<GoodItem> newItems = new List<GoodItem>();

                // Each item is compared, in order, with the items kept so far and is merged into
                // the first kept item with the same PackID. The test looks only at the kept item,
                // so a kept unknown item never absorbs later rows. Example: A(pack 5, qty 2,
                // discount 1), B(pack 7), C(pack 5, qty 3, discount 0.5) become A(qty 5, discount
                // 1.5) and B, and C is dropped.
                foreach (GoodItem item in documentItems)
                {
                    bool added = false;

                    for (int i = 0; i < newItems.Count; i++)
                    {
                        GoodItem compareItem = newItems[i];
                        // неизвестные упаковки не объединяем
                        if (!compareItem.IsUnknown && item.PackID == compareItem.PackID)
                        {
                            // товар найден в списке - просто обновляем количество и сумму
                            added = true;
                            // The kept GoodItem object is changed in place, so its PackQuantity
                            // and Discount property setters run once for every absorbed row.
                            compareItem.PackQuantity += item.PackQuantity;
                            compareItem.Discount += item.Discount;
                            break;
                        }
                    }

                    // если элемент не найден - добавляем
                    if (!added)
                    {
                        newItems.Add(item);
                    }
                }

                // The collection object is cleared and refilled rather than replaced, so
                // references to it stay valid. Add(item, false, false) is the same call
                // LoadDocumentItems uses for rows it inserts without checking key uniqueness.
                documentItems.Clear();

                // перебираем просуммированные финальные элементы
                foreach (GoodItem item in newItems)
                {
                    documentItems.Add(item, false, false);
                }

                // Totals are recomputed once, after all merges, so the header matches the merged
                // quantities and discounts.
                RecalculateSum();
            }
            catch (PermissionException ex)
            {
                Log.Write(ex, Log.MessageType.Warning, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.AccessDenied, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                throw;
            }
        }

        internal override void CheckInsert(DocumentItem item)
        {
            // Iterating DocumentItems loads the items if needed. An insert is rejected when any
            // existing item already has the same DocItemNum: adding number 3 to items numbered 1,
            // 3 and 4 throws DocumentException with the formatted message.
            this.CheckItemDocument(item);
            foreach (GoodItem docItem in DocumentItems)
            {
                if (docItem.DocItemNum == item.DocItemNum)
                {
                    string msg = string.Format(CultureStrings.DocItemNumAlreadyExists, item.DocItemNum);
                    throw new DocumentException(msg);
                }
            }
        }

        internal override void CheckUpdate(DocumentItem item)
        {
            this.CheckItemDocument(item);
            foreach (GoodItem docItem in DocumentItems)
            {
                // This is the same check as CheckInsert, but the item being updated is skipped by
                // reference identity, so an item may keep its own number. A different object
                // carrying that number still causes DocumentException.
                if (!object.ReferenceEquals(docItem, item) && docItem.DocItemNum == item.DocItemNum)
                {
                    string msg = string.Format(CultureStrings.DocItemNumAlreadyExists, item.DocItemNum);
                    throw new DocumentException(msg);
                }
            }
        }

        /// <summary>
        /// Пересчитывает итоговые суммы по документу.
        /// </summary>
        internal override void RecalculateSum()
        {
            // Suppression lets callers change many items and then recalculate once. Clearing
            // IsSumRecalculateSuppressed does not recalculate by itself, so RecalculateSum must be
            // called afterwards.
            if (isRecalculateSuppressed || !hasSum)
                return;
            try
            {
                Money sum = new Money();
                Money sumVAT = new Money();
                Money sumTotal = new Money();
                Money sumTotalVAT = new Money();
                Money discount = new Money();

                // The totals are plain sums of per-item values, each starting from a new Money().
                // When called from LoadDocumentItems, documentItems is already non-null, so this
                // read of DocumentItems does not reload the items again.
                foreach (GoodItem item in DocumentItems)
                {
                    sum += item.Sum;
                    sumVAT += item.SumVAT;
                    sumTotal += item.SumTotal;
                    sumTotalVAT += item.SumTotalVAT;
                    discount += item.Discount;
                }

                // Each total is written to its header key as a decimal through DecimalAmount, in
                // the same five keys LoadAndRecalculateSum writes.
                SetHeaderValue(DocumentHeaderKey.Sum, sum.DecimalAmount);
                SetHeaderValue(DocumentHeaderKey.SumVAT, sumVAT.DecimalAmount);
                SetHeaderValue(DocumentHeaderKey.SumTotal, sumTotal.DecimalAmount);
                SetHeaderValue(DocumentHeaderKey.SumTotalVAT, sumTotalVAT.DecimalAmount);
                SetHeaderValue(DocumentHeaderKey.Discount, discount.DecimalAmount);

            }
            catch (PermissionException ex)
            {
                Log.Write(ex, Log.MessageType.Warning, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.AccessDenied, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex, MPLogInfoHolder.GetLogInfo(
                    LogEventCodes.DocManager.ObjectActionFailed, Session.CurUser.UserID));
                throw;
            }
        }

        #region Внутренние свойства и методы

        /// <summary>
        /// Приостановлен ли пересчет суммарных значений.
        /// </summary>
        internal bool IsSumRecalculateSuppressed
        {
            get { return this.isRecalculateSuppressed; }
            set { this.isRecalculateSuppressed = value; }
        }

        #endregion

        #region Защищенные Свойства и методы

        /// <summary>
        /// Возвращает конкретный склад. 
        /// </summary>
        public abstract Warehouse PrimaryWarehouse { get; }

        /// <summary>
        /// Загружает данные документа.
        /// </summary>
        /// <returns>Датасет с данными документа.</returns>
        /// <exception cref="NotFoundException">
        /// Не удалось загрузить документ по идентификатору.
        /// </exception>
        protected static DocumentDataSet LoadDocumentData(int docID, bool loadItems, Session session)
        {
            try
            {
                // Static helper for derived types that need a dataset before construction. The
                // session is checked first because the gateway is built from session.DataProvider.
                if (session == null)
                {
                    throw new ArgumentNullException(CultureStrings.SessionIsNull);
                }

                DocumentDataSet inputDataSet = new DocumentDataSet();
                DocumentGateway gateway = new DocumentGateway(session.DataProvider);
                // loadItems is passed through to the gateway, so the dataset may hold only the
                // header data. A missing LOCALDOC row, not a lack of items, is what signals that
                // docID does not exist.
                gateway.LoadDocument(docID, inputDataSet, loadItems);

                if (inputDataSet.LOCALDOC.Rows.Count == 0)
                {
                    throw new NotFoundException(string.Format(CultureStrings.DocNotFound, docID));
                }

                return inputDataSet;
            }
            catch (Exception ex)
            {
                // Every failure, including the NotFoundException and the null-session error raised
                // above, is logged without user data and rethrown.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Создает копию документа.
        /// </summary>
        /// <returns>Копия документа в виде DAO.</returns>
        /// <exception cref="NotFoundException">
        /// Не удалось загрузить документ по идентификатору.
        /// </exception>
        /// <exception cref="DocumentException">
        /// Документ нельзя сохранить или он залочен другим пользователем или значения полей
        /// не валидны.
        /// </exception>
        protected DocumentDataSet CreateDocumentCopy()
        {
            bool gotLock = false;
            bool savedExplicitly = false;

            try
            {
                // Required fields are validated before any lock is taken, so an invalid document
                // fails without touching the lock.
                CheckRequiredFieldsValue();

                // Проверяем блокирован (или нет) документ.
                if (GetGateway().HasDocument(DocID))
                {
                    // Locking applies only to a document that already exists in storage. A lock
                    // held by another user aborts the call. With no lock, this call takes one and
                    // sets gotLock so that finally releases it. A lock the current user already
                    // holds is used as it is and left in place.
                    User lockUser = this.BlockingUser;
                    if (lockUser != null && lockUser != Session.CurUser)
                    {
                        throw new DocumentException(CultureStrings.DocWasBlocked);
                    }
                    else if (lockUser == null)
                    {
                        if (!TryBlock())
                        {
                            throw new DocumentException(CultureStrings.DocWasBlocked);
                        }
                        gotLock = true;
                    }
                }

                DocumentDataSet copy = new DocumentDataSet();
                DocumentDataSet.LOCALDOCRow docRow = (DocumentDataSet.LOCALDOCRow)copy.LOCALDOC.NewRow();
                // The LOCALDOC row is copied column by column by index, which relies on localDoc
                // having the same column layout as the new table.
                for (int i = 0; i < copy.LOCALDOC.Columns.Count; i++)
                {
                    docRow[i] = localDoc[i];
                }

                // The copy starts with no blocking user and no parent document, but keeps the
                // status and the other fields of the source.
                docRow.SetBLOCKSAUSERIDNull();
                docRow.SetPARENTDOCIDNull();

                copy.LOCALDOC.Rows.Add(docRow);

                foreach (DataRow dataTableRow in localDocHeader.Rows)
                {
                    DocumentDataSet.LOCALDOCHEADERRow row = (DocumentDataSet.LOCALDOCHEADERRow)copy.LOCALDOCHEADER.NewRow();
                    for (int i = 0; i < localDocHeader.Columns.Count; i++)
                    {
                        row[i] = dataTableRow[i];
                    }

                    // если заполняем создателя документа заполняем автоматически сами
                    if (row.FIELDKEY == (int)DocumentHeaderKey.Creator)
                    {
                        // The creator fields in the copy name the current user, not the author of
                        // the source document. All other header values are copied as they are.
                        row.FIELDVALUE = this.Session.CurUser.UserID.ToString();
                    }

                    // если создателя документа, то проставлем также по умолчанию имя создателя документа
                    if (row.FIELDKEY == (int)DocumentHeaderKey.CreatorName)
                    {
                        row.FIELDVALUE = this.Session.CurUser.FullName;
                    }

                    copy.LOCALDOCHEADER.Rows.Add(row);
                }

                // Reading DocumentItems forces the items to load, so a copy carries every item.
                // SetRowData fills each new row from its item.
                foreach (GoodItem item in this.DocumentItems)
                {
                    DocumentDataSet.LOCALDOCITEMSRow row = (DocumentDataSet.LOCALDOCITEMSRow)copy.LOCALDOCITEMS.NewRow();
                    item.SetRowData(row);
                    copy.LOCALDOCITEMS.Rows.Add(row);
                }

                // A new DocID is taken only after all rows are built. It is then written into the
                // document row, every header row and every item row, so the copy refers to no row
                // of the source.
                int newDocID = DomainDocumentHelper.GetNextID(SyncConst.LocalDoc.TableName,
                    SyncConst.LocalDoc.DocID, this.Session);

                copy.LOCALDOC.Rows[0][SyncConst.LocalDoc.DocID] = newDocID;
                foreach (DocumentDataSet.LOCALDOCHEADERRow row in copy.LOCALDOCHEADER.Rows)
                {
                    row.DOCID = newDocID;
                }

                foreach (DocumentDataSet.LOCALDOCITEMSRow row in copy.LOCALDOCITEMS.Rows)
                {
                    row[SyncConst.LocalDoc.DocID] = newDocID;
                }

                return copy;
            }
            catch (Exception ex)
            {
                Log.Write(ex, this);
                if (savedExplicitly)
                {
                    this.Session.Rollback();
                }
                throw;
            }
            finally
            {
                // The lock is released only if this call took it, whether the copy succeeded or
                // failed.
                if (gotLock) { ReleaseBlock(); }
            }
        }
        #endregion

        #region Закрытые методы

        /// <summary>
        /// Сохраняет состояние документа.
        /// </summary>
        /// <param name="close">Закрывать ли документ.</param>
        protected virtual void Save(bool close)
        {
            bool gotLock = false;
            bool savedExplicitly = false;

            try
            {
                // The checks run in this order: already closed (only when closing), read-only with
                // pending changes, required fields, the overridable CheckDocItems, then the lock.
                // A read-only document with no changes can still be saved or closed.
                if (close && this.DocStatus == DocumentStatus.Closed)
                {
                    throw new DocumentException(string.Format(
                        CultureStrings.DocIsClosed, DocName, DocNumber));
                }

                if (this.IsReadonly && this.HasChanges)
                {
                    throw new DocumentException(string.Format(
                        CultureStrings.DocIsReadonly, DocName, DocNumber));
                }

                CheckRequiredFieldsValue();
                CheckDocItems();

                // Проверяем блокирован (или нет) документ.
                if (GetGateway().HasDocument(DocID))
                {
                    // The lock rules match CreateDocumentCopy. Another user's lock aborts the
                    // save. When there is no lock, one is acquired for the duration of the save
                    // and released in finally. A lock the current user already holds is kept.
                    User lockUser = this.BlockingUser;
                    if (lockUser != null && lockUser != this.Session.CurUser)
                    {
                        throw new DocumentException(CultureStrings.DocWasBlocked);
                    }
                    else if (lockUser == null)
                    {
                        if (!TryBlock())
                        {
                            throw new DocumentException(CultureStrings.DocWasBlocked);
                        }
                        gotLock = true;
                    }
                }

                DocumentDataSet copy = new DocumentDataSet();
                DocumentDataSet.LOCALDOCRow docRow = (DocumentDataSet.LOCALDOCRow)copy.LOCALDOC.NewRow();
                // The stored state is built in a new dataset, so localDoc itself is not changed
                // here; its status is updated only after the commit.
                for (int i = 0; i < copy.LOCALDOC.Columns.Count; i++)
                {
                    docRow[i] = localDoc[i];
                }

                // Status in the written row: Undefined becomes Consistent on a plain save, closing
                // always writes Closed, and any other status is written unchanged.
                if (this.DocStatus == DocumentStatus.Undefined && !close)
                {
                    docRow[SyncConst.LocalDoc.DocStatus] = (int)DocumentStatus.Consistent;
                }
                else if (close)
                {
                    docRow[SyncConst.LocalDoc.DocStatus] = (int)DocumentStatus.Closed;
                }

                copy.LOCALDOC.Rows.Add(docRow);

                foreach (DataRow dataTableRow in this.localDocHeader.Rows)
                {
                    DocumentDataSet.LOCALDOCHEADERRow row = (DocumentDataSet.LOCALDOCHEADERRow)copy.LOCALDOCHEADER.NewRow();

                    // Приходится копировать только строки, которые нужно сохранять.
                    DocumentHeaderKey key = (DocumentHeaderKey)Convert.ToInt32(dataTableRow[SyncConst.LocalDocHeader.FieldKey]);
                    // Only header keys accepted by NeedToSave are copied into the rows that get
                    // stored. A new row is created for every entry but added only for those keys.
                    if (NeedToSave(key))
                    {
                        for (int i = 0; i < localDocHeader.Columns.Count; i++)
                        {
                            row[i] = dataTableRow[i];
                        }

                        copy.LOCALDOCHEADER.Rows.Add(row);
                    }
                }

                // Items go into the stored rows only if they were loaded before this save began.
                // Items that were never loaded are left as they are in storage.
                if (documentItems != null)
                {
                    foreach (GoodItem item in documentItems)
                    {
                        DocumentDataSet.LOCALDOCITEMSRow row = (DocumentDataSet.LOCALDOCITEMSRow)copy.LOCALDOCITEMS.NewRow();
                        item.SetRowData(row);
                        copy.LOCALDOCITEMS.Rows.Add(row);
                    }
                }

                bool needToLoadDocItems = false;
                // если закрываем документ, то перед экспортом данных неообходимо грузить элементы
                if (close)
                {
                    // Closing needs all items for the export, so they are loaded here if they are
                    // not loaded yet. needToLoadDocItems records this, because those freshly read
                    // items were not added to copy.LOCALDOCITEMS.
                    if (documentItems == null)
                    {
                        this.LoadDocumentItems();
                        needToLoadDocItems = true;
                    }

                    // The system ID from the session's environment settings is read once and
                    // stamped on every export row: header, document and items.
                    int systemID = this.Session.EnviromentSettings.SystemID;

                    // формируем таблицу заголовков для экпорта
                    foreach (DocumentDataSet.LOCALDOCHEADERRow row in localDocHeader.Rows)
                    {

                        DocumentDataSet.DOCHEADERRow export = (DocumentDataSet.DOCHEADERRow)copy.DOCHEADER.NewRow();
                        // Приходится экспортировать только строки, которые экспортируются.
                        DocumentHeaderKey key = (DocumentHeaderKey)Convert.ToInt32(row[SyncConst.LocalDocHeader.FieldKey]);
                        // Export header rows are limited to keys accepted by NeedToExport. A row
                        // is created for every header entry but added only when that key is
                        // exported.
                        if (NeedToExport(key))
                        {
                            export.SAREAID = SArea.SAreaID;
                            export.SYSTEMID = systemID;
                            export.DOCID = this.DocID;
                            export.FIELDKEY = Convert.ToInt32(row[SyncConst.LocalDocHeader.FieldKey]);
                            export.FIELDVALUE = row[SyncConst.LocalDocHeader.FieldValue].ToString();
                            export.DELFLAG = 0;
                            export.UPDATENUM = 0;
                            copy.DOCHEADER.Rows.Add(export);
                        }
                    }

                    DocumentDataSet.DOCRow docExport = (DocumentDataSet.DOCRow)copy.DOC.NewRow();
                    docExport.SAREAID = SArea.SAreaID;
                    docExport.SYSTEMID = systemID;
                    docExport.DOCID = this.DocID;
                    // DocDate is converted with DateTimeHelper.ToLogDate for the export DOCDATE
                    // column, while the number and the type come from the document itself.
                    docExport.DOCDATE = DateTimeHelper.ToLogDate(DocDate);
                    docExport.DOCTYPE = (int)DocType;
                    docExport.DOCNUM = this.DocNumber;
                    // HEADERQTY counts the export header rows added above, so this line must stay
                    // after that loop. ITEMSQTY is the number of loaded items, and every one of
                    // them is exported below.
                    docExport.HEADERQTY = copy.DOCHEADER.Rows.Count;
                    docExport.ITEMSQTY = this.documentItems.Count;
                    docExport.DELFLAG = 0;
                    docExport.UPDATENUM = 0;
                    copy.DOC.Rows.Add(docExport);

                    // Each item becomes one export row tagged with the area and system IDs, with
                    // DELFLAG and UPDATENUM set to 0, like the header and document export rows.
                    foreach (GoodItem item in this.documentItems)
                    {
                        DocumentDataSet.DOCITEMSRow row = (DocumentDataSet.DOCITEMSRow)copy.DOCITEMS.NewRow();
                        row.SAREAID = item.Document.SArea.SAreaID;
                        row.SYSTEMID = systemID;
                        row.DOCID  = item.DocID;
                        row.DOCITEMNUM = item.DocItemNum;
                        row.ARTID  = item.ArtID;
                        row.ARTCODE = item.ArtCode;
                        row.PACKID  = item.PackID;
                        row.ARTNAME = item.ArtName;
                        row.PACKNAME = item.PackName;
                        row.PACKDTYPE = (int)item.PackDType;
                        row.QUANTMASK = (int)item.QuantMask;
                        row.UNITID = item.UnitID;
                        row.UNITNAME = item.UnitName;
                        // The tax rate is cast to the int export column; quantity and money values
                        // are written as they are.
                        row.TAXGRPRATE = (int)item.RealTaxGrpRate.Amount;
                        row.QUANTITY = item.PackQuantity.Amount;
                        row.PRICE = item.Price.Amount;
                        row.PRICEVAT = item.PriceVAT.Amount;
                        row.ITEMSUM = item.Sum.Amount;
                        row.ITEMSUMVAT = item.SumVAT.Amount;
                        row.DISCSUM = item.Discount.Amount;
                        row.DELFLAG = 0;
                        row.UPDATENUM = 0;
                        copy.DOCITEMS.Rows.Add(row);
                    }
                }

                // A transaction is opened only if the session has none, and savedExplicitly then
                // marks that this call owns it. Only then does this call commit or roll back;
                // under an outer transaction, commit and rollback are left to the caller.
                if (!Session.InTransaction)
                {
                    Session.BeginTransaction();
                    savedExplicitly = true;
                }

                if (documentItems != null)
                {
                    // The second argument is true only when the items were already loaded before
                    // Save started, which matches whether copy.LOCALDOCITEMS holds their rows. The
                    // close flag is passed on to the gateway.
                    GetGateway().SaveDocument(copy, !needToLoadDocItems, close);
                }
                else
                {
                    GetGateway().SaveDocument(copy, false, close);
                }

                // проверяем, не добавили ли документу такой же номер как существующему
                int[] docIDs = Document.FindDocuments(DocNumber, Firm.FirmID, DocType, DocDate,
                    false, Session);
                // The duplicate-number check runs after the write but before the commit, and a
                // result equal to this DocID is ignored. Any other document with the same number,
                // firm, type and date throws, and the catch rolls the write back when this call
                // owns the transaction.
                foreach (int curDocID in docIDs)
                {
                    if (curDocID != DocID)
                    {
                        throw new DocumentException(string.Format(CultureStrings.DocNumberAlreadyExists,
                            DocNumber));
                    }
                }

                if (savedExplicitly)
                {
                    Session.Commit();
                }

                // The in-memory status follows the written status only after the commit, so a
                // failed save leaves DocStatus unchanged. ClearChanged runs last for the same
                // reason.
                if (this.DocStatus == DocumentStatus.Undefined && !close)
                {
                    this.localDoc.DOCSTATUS = (int)DocumentStatus.Consistent;
                }
                if (close)
                {
                    this.localDoc.DOCSTATUS = (int)DocumentStatus.Closed;
                }

                ClearChanged();
            }
            catch (Exception ex)
            {
                Log.Write(ex, this);
                if (savedExplicitly)
                {
                    Session.Rollback();
                }
                throw;
            }
            finally
            {
                // A lock taken by this call is released even on failure. A lock the current user
                // held beforehand is left in place.
                if (gotLock) { ReleaseBlock(); }
            }
        }

        /// <summary>
        /// Загружает элементы документа.
        /// </summary>
        protected void LoadDocumentItems()
        {
            try
            {
                // HasChanges is captured before loading because RecalculateSum below writes header
                // values. If the document was unchanged before the load, ClearChanged at the end
                // restores that state, so loading alone does not leave it marked as changed.
                bool isChanged = this.HasChanges;
                DocumentDataSet.LOCALDOCITEMSDataTable tempItemsTable = new DocumentDataSet.LOCALDOCITEMSDataTable();

                // Rows are read into a separate table first, so a gateway failure happens before
                // the existing collection is cleared.
                GetGateway().LoadDocumentItems(DocID, tempItemsTable);
                if (documentItems == null)
                {
                    // An existing collection object is cleared and reused rather than replaced, so
                    // references handed out earlier stay valid.
                    documentItems = new DocumentItemCollection<GoodItem>(this);
                }
                else
                {
                    documentItems.Clear();
                }

                foreach (DocumentDataSet.LOCALDOCITEMSRow row in tempItemsTable.Rows)
                {
                    GoodItem item = new GoodItem(this, row);
                    // вставляем в новые значения не проверяя на уникальность ключей
                    documentItems.Add(item, false, false);
                }

                RecalculateSum();

                if (!isChanged)
                {
                    ClearChanged();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex, this);
                // On any failure the collection is dropped, so the next read of DocumentItems
                // retries the load instead of returning a partial set.
                this.documentItems = null;
                throw;
            }
        }

        /// <summary>
        /// Устанавливает элементы документа данными из датасета, содержащего элементы только 
        /// для данного документа в таблице элементов документа.
        /// </summary>
        /// <param name="inputDataSet">Датасет с данными документа.</param>
        protected void SetDocumentItems(DocumentDataSet inputDataSet)
        {
            // выбираем только элементы для загружаемого документа
            string filter = string.Format("{0}={1}", SyncConst.LocalDocHeader.DocID, this.DocID);
            // Rows are filtered by DocID with a DataTable.Select expression of the form
            // column=value, so with DocID 42 the value part is 42. The filter is needed because
            // the dataset may hold items of several documents. Unlike LoadDocumentItems, this
            // method neither recalculates sums nor restores the changed flag.
            DocumentDataSet.LOCALDOCITEMSRow[] rows =
                (DocumentDataSet.LOCALDOCITEMSRow[])inputDataSet.LOCALDOCITEMS.Select(filter);

            if (documentItems != null)
            {
                documentItems.Clear();
            }
            else
            {
                documentItems = new DocumentItemCollection<GoodItem>(this);
            }

            foreach (DocumentDataSet.LOCALDOCITEMSRow row in rows)
            {
                GoodItem item = new GoodItem(this, row);
                // вставляем в новые значения не проверяя на уникальность ключей
                documentItems.Add(item, false, false);
            }
        }

        /// <summary>
        /// Проверяет используемые элементы документа на корректность.
        /// </summary>
        protected virtual void CheckDocItems()
        {
        }

        /// <summary>
        /// Подсчитывает сводную информацию по документу без загрузки всех его элементов.
        /// </summary>
        protected virtual void LoadAndRecalculateSum()
        {
            Money sum = new Money();
            Money sumVAT = new Money();
            Money sumTotal = new Money();
            Money sumTotalVAT = new Money();
            Money discount = new Money();

            // Only four columns are fetched per item, so the totals can be computed without
            // loading the items or building GoodItem objects.
            List<string> fields = new List<string>();
            fields.Add(SyncConst.LocalDocItems.ItemSum);
            fields.Add(SyncConst.LocalDocItems.ItemSumVAT);
            fields.Add(SyncConst.LocalDocItems.DiscountSum);
            fields.Add(SyncConst.LocalDocItems.TaxGrpRate);
            DataTable dataTable = GetGateway().LoadDocumentItemsFields(DocID, fields.ToArray());

            Percent taxGrpRate = new Percent(0);
            foreach (DataRow row in dataTable.Rows)
            {
                // The tax rate is read from each row only when UseVAT is set. Otherwise it stays
                // at 0 percent for every item, and CalculateSumTotal receives a zero rate.
                if (UseVAT)
                {
                    taxGrpRate = new Percent(Convert.ToUInt32(row[SyncConst.LocalDocItems.TaxGrpRate]));
                }
                Money discountSum = new Money(Convert.ToDecimal(row[SyncConst.LocalDocItems.DiscountSum]));
                Money itemSum = new Money(Convert.ToDecimal(row[SyncConst.LocalDocItems.ItemSum]));
                Money itemSumVAT = new Money(Convert.ToDecimal(row[SyncConst.LocalDocItems.ItemSumVAT]));
                // The total with VAT is the item's VAT sum minus its discount: ItemSumVAT 120 and
                // discount 20 give 100. The total without VAT is left to
                // GoodItem.CalculateSumTotal.
                Money itemSumTotalVAT = itemSumVAT - discountSum;

                sum += itemSum;
                sumVAT += itemSumVAT;
                sumTotal += GoodItem.CalculateSumTotal(itemSum, discountSum, taxGrpRate);
                sumTotalVAT += itemSumTotalVAT;
                discount += discountSum;
            }

            // Unlike RecalculateSum, this method ignores hasSum and the suppression flag and
            // writes the five header totals unconditionally.
            SetHeaderValue(DocumentHeaderKey.Sum, sum.DecimalAmount);
            SetHeaderValue(DocumentHeaderKey.SumVAT, sumVAT.DecimalAmount);
            SetHeaderValue(DocumentHeaderKey.SumTotal, sumTotal.DecimalAmount);
            SetHeaderValue(DocumentHeaderKey.SumTotalVAT, sumTotalVAT.DecimalAmount);
            SetHeaderValue(DocumentHeaderKey.Discount, discount.DecimalAmount);
        }

        /// <summary>
        /// Проверяет, есть ли в документе товар.
        /// </summary>
        /// <param name="packID">Код упаковки.</param>
        protected bool ContainsItem(int packID)
        {
            // This is the same scan as HasPack. It loads the items on first use and returns false
            // for a document with no items.
            foreach (GoodItem item in DocumentItems)
            {
                if (item.PackID == packID)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
