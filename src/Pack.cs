/*
 * Loads packs of an article from the PACK table through the article gateway and finds them by ID
 * or by barcode text. Each lookup fills a PACK data table, skips rows whose article fails
 * Art.IsAlive, and wraps the remaining rows in Pack objects. The constructor loads the unit at
 * once, while the article and barcode format are fetched on first access and then cached. Barcode
 * search tries an exact match first, then parses the text with each stored barcode format to
 * recover a code and an embedded quantity. One shared unknown pack stands in for missing packs,
 * and instance methods read prices per price level.
 */
using System;
using System.Collections.Generic;

namespace QuaneRen.MP2003.Documents.Domain {
    using Globals = QuaneRen.Globals;
    using QuaneRen.MP2003.Globals;

    /// <summary>Пачка</summary>
    public class Pack : Services.SessionContextObject {
        /// <summary>
        /// Lock object that serializes the first build of unknownPack, so concurrent callers cannot
        /// create two unknown packs.
        /// </summary>
        private static object guard = new object();
        /// <summary>
        /// The cached unknown pack, built once by CreateUnknownPack and then returned to every
        /// caller in every session.
        /// </summary>
        private static Pack unknownPack = null;

        private int packID;
        private int artID;
        /// <summary>
        /// Nullable because the BARCID column may be null; Barc then returns null without a query.
        /// </summary>
        private int? barcID;
        /// <summary>
        /// Starts as an empty string so PackName is not null when the PACKNAME column is null.
        /// </summary>
        private string packName = "";
        private Globals.Units.Quantity.PartialTypes quantMask;
        private Globals.Units.Quantity.QuantityTypes packDType;
        private bool isDefault;

        #region Связанные объекты

        /// <summary>
        /// Filled in the constructor, whereas art and barc start null and are loaded by their
        /// properties on first use.
        /// </summary>
        private Unit unit;
        private Art art;
        private Barc barc;

        #endregion

        /// <summary>
        /// Gateway created per instance and used by the price loading methods.
        /// </summary>
        private Gateways.ArticleGateway gateway;

        #region Создание, удаление, сохранение объектов

        /// <summary>
        /// Copies the row's values and does not check whether the article is alive; the static
        /// finders make that check before calling.
        /// </summary>
        internal Pack(Gateways.ArticleDataSet.PACKRow row, Services.Session session) : base(session) {
            packID = row.PACKID;
            artID = row.ARTID;
            if(!row.IsBARCIDNull()) barcID = row.BARCID;
            if(!row.IsPACKNAMENull()) packName = row.PACKNAME;
            quantMask = TypeConverter.ToPartialTypes(row.QUANTMASK);
            packDType = TypeConverter.ToQuantityTypes(row.PACKDTYPE);
            // Only the value 1 marks the default pack; 0 or any other value gives false.
            isDefault = (row.ISDEFAULT == 1);

            gateway = new Gateways.ArticleGateway(session.DataProvider);

            // The unknown pack's row also has the unknown ID as UNITID, so it gets the in-memory
            // unknown unit instead of a load by ID.
            if (row.PACKID == DocumentHelper.UnknownID)
                unit = Domain.Unit.CreateUnknownUnit(session);
            else
                unit = Domain.Unit.Load(row.UNITID, session);
        }

        /// <summary>
        /// Загрузка пачки по ID
        /// </summary>
        /// <param name="packID">ID пачки</param>
        /// <param name="session">Сессия пользователя</param>
        public static Pack Load(int packID, Services.Session session) {
            // Unlike FindByID, a missing pack is an error here, so callers always get a non-null
            // Pack or an exception.
            try {
                Pack pack = FindByID(packID, session);
                // FindByID returns null both for a missing row and for a pack whose article is not
                // alive, and either case becomes NotFoundException with the ID formatted into the
                // message.
                if (pack == null)
                    throw new Globals.NotFoundException(String.Format(CultureStrings.PackNotFound, packID));
                return pack;
            }
            catch (Globals.NotFoundException e) {
                // Only the first matching catch runs, so a NotFoundException is logged once with
                // the load error code and does not also reach the general handler; throw; keeps
                // the original stack trace.
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, session.CurUser.UserID));
                throw;
            }
            catch (Globals.PermissionException e) {
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, session.CurUser.UserID));
                throw;
            }
            catch (Exception e) {
                // Any other failure is logged under the object get error code and rethrown
                // unchanged.
                Globals.Log.Write(e,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ObjectGetError, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Поиск пачки по ID
        /// </summary>
        /// <param name="packID">ID пачки</param>
        /// <param name="session">Сессия пользователя</param>
        /// <remarks>При отсутствии пачки null</remarks>
        public static Pack FindByID(int packID, Services.Session session) {
            try {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                Gateways.ArticleGateway gateway = new Gateways.ArticleGateway(session.DataProvider);
                Gateways.ArticleDataSet.PACKDataTable dt = new Gateways.ArticleDataSet.PACKDataTable();
                // The lookup is by ID, and only the first returned row is used below.
                gateway.LoadPackByID(packID, dt);
                if (dt.Rows.Count == 0)
                    return null;

                Gateways.ArticleDataSet.PACKRow row = (Gateways.ArticleDataSet.PACKRow)dt.Rows[0];

                // A pack whose article is no longer alive is reported exactly like a missing row,
                // by returning null.
                if (!Art.IsAlive(row.ARTID, session))
                    return null;

                return new Pack(row, session);
            }
            catch (Globals.PermissionException e) {
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, session.CurUser.UserID));
                throw;
            }
            catch (Exception e) {
                Globals.Log.Write(e,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ObjectGetError, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Поиск пачек по штриход-коду
        /// </summary>
        /// <param name="barcode">штриход-код</param>
        /// <param name="session">Сессия пользователя</param>
        /// <remarks>Количества в выходном списке равны!</remarks>
        public static Pack[] FindByBarcode(string barcode, Services.Session session) {
            try {
                List<Pack> result = new List<Pack>();
                // Reuses the quantity search and keeps only the packs, dropping each paired
                // quantity.
                KeyValuePair<Pack, Globals.Units.Quantity>[] packAndQuants = FindQuantityByBarcode(barcode, session);
                foreach (KeyValuePair<Pack, Globals.Units.Quantity> packAndQ in packAndQuants)
                    result.Add(packAndQ.Key);
                return result.ToArray ();
            }
            catch (Globals.PermissionException e) {
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, session.CurUser.UserID));
                throw;
            }
            catch (Exception e) {
                Globals.Log.Write(e,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ObjectGetError, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Поиск пачек и колл-ва по штриход-коду
        /// </summary>
        /// <param name="barcode">штриход-код</param>
        /// <param name="session">Сессия пользователя</param>
        public static KeyValuePair<Pack, Globals.Units.Quantity>[] FindQuantityByBarcode(string barcode, Services.Session session) {
            try {
                List<KeyValuePair<Pack, Globals.Units.Quantity>> result = new List<KeyValuePair<Pack, Globals.Units.Quantity>>();

                Gateways.ArticleGateway gateway = new Gateways.ArticleGateway(session.DataProvider);
                Gateways.ArticleDataSet.PACKDataTable dt = new Gateways.ArticleDataSet.PACKDataTable ();
                // Trimming lets scanned text with surrounding spaces still match, and the trimmed
                // value is also what the barcode formats parse below.
                barcode = barcode.Trim ();
                
                gateway.LoadPackByBarcode(barcode, dt);
                foreach (Gateways.ArticleDataSet.PACKRow packRow in dt.Rows)
                {
                    // Rows of articles that are no longer alive are skipped, so they never appear
                    // in the result.
                    if (Art.IsAlive(packRow.ARTID, session))
                    {
                        Pack pack = new Pack(packRow, session);
                        // An exact barcode match stands for one pack, so the quantity is 1 in the
                        // pack's own quantity type and mask.
                        Globals.Units.Quantity q = new Globals.Units.Quantity(decimal.One, pack.PackDType, pack.QuantMask);
                        KeyValuePair<Pack, Globals.Units.Quantity> packAndQ = new KeyValuePair<Pack, Globals.Units.Quantity> (pack, q);
                        result.Add (packAndQ);
                    }
                }

                // Exact matches take priority, and the format parsing below runs only when none
                // were found.
                if (result.Count > 0)
                    return result.ToArray ();

                // Each stored barcode format is tried in the order LoadAll returns them.
                Barc[] barcs = Barc.LoadAll (session);
                foreach (Barc barc in barcs) {
                    int codeOrPackID;
                    int quant;
                    // A format that recognizes the text yields a number, codeOrPackID, and an
                    // embedded quantity, quant.
                    if (barc.ParseBarcode (barcode, out codeOrPackID, out quant)) {
                        Pack[] packs = new Pack[0];
                        // For EAN13B the number is turned back into text and searched as a barcode
                        // through FindByBarcode, which reenters this method; the inner quantities
                        // are dropped and replaced by the embedded one below.
                        if (barc.BarcType == Barc.BarcodeType.EAN13B)
                            packs = FindByBarcode(codeOrPackID.ToString(), session);
                        else {
                            // For other formats the number is taken as an article code, and all
                            // packs of that article are candidates; if no article has that code
                            // the candidate list stays empty.
                            Art art = Domain.Art.FindByCode(codeOrPackID, session);
                            if (art != null)
                                packs = art.LoadPacks ();
                        }
                        foreach (Pack pack in packs) {
                            // Only packs that use the same format that parsed the text are kept,
                            // so of an article with two packs where only one uses this format, a
                            // single entry is returned.
                            if (barc == pack.Barc) {
                                Globals.Units.Quantity q;
                                // For a Float pack the embedded quantity is taken in thousandths, so
                                // quant 1250 becomes 1.250. For other types it is used as a whole
                                // count, so 1250 stays 1250.
                                if (pack.PackDType == Globals.Units.Quantity.QuantityTypes.Float)
                                    q = new Globals.Units.Quantity((decimal)quant / 1000, pack.PackDType, pack.QuantMask);
                                else
                                    q = new Globals.Units.Quantity((decimal)quant, pack.PackDType, pack.QuantMask);
                                KeyValuePair<Pack, Globals.Units.Quantity> packAndQ = new KeyValuePair<Pack, Globals.Units.Quantity>(pack, q);
                                result.Add(packAndQ);
                            }
                        }
                        // The search stops at the first format that parses the text, even when no
                        // pack matched, so later formats are not tried.
                        return result.ToArray ();
                    }
                }

                // No exact match and no format parsed the text, so the result is an empty array.
                return result.ToArray ();
            }
            catch (Globals.PermissionException e) {
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, session.CurUser.UserID));
                throw;
            }
            catch (Exception e) {
                Globals.Log.Write(e,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ObjectGetError, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Проверяет наличие пачки в БД
        /// </summary>
        /// <param name="packID">ID пачки</param>
        /// <param name="session">Сессия пользователя</param>
        public static bool IsAlive(int packID, Services.Session session) {
            try {
                // The unknown ID counts as alive with no database query and before the session is
                // checked.
                if (packID == DocumentHelper.UnknownID)
                    return true;

                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                Gateways.ArticleGateway gateway = new Gateways.ArticleGateway(session.DataProvider);
                Gateways.ArticleDataSet.PACKDataTable dt = new Gateways.ArticleDataSet.PACKDataTable();
                gateway.LoadPackByID(packID, dt);
                if (dt.Rows.Count == 0)
                    return false;

                Gateways.ArticleDataSet.PACKRow row = (Gateways.ArticleDataSet.PACKRow)dt.Rows[0];

                // An existing row still counts as not alive when its article fails Art.IsAlive.
                return Art.IsAlive(row.ARTID, session);
            }
            catch (Globals.NotFoundException e) {
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, session.CurUser.UserID));
                throw;
            }
            catch (Globals.PermissionException e) {
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, session.CurUser.UserID));
                throw;
            }
            catch (Exception e) {
                Globals.Log.Write(e,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ObjectGetError, session.CurUser.UserID));
                throw;
            }
        }

        /// <summary>
        /// Создание объекта "Неизвестная пачка"
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static Pack CreateUnknownPack(Services.Session session) {
            // The null check and the build both run under the lock, so concurrent first calls
            // create only one unknown pack.
            lock (guard) {
                if (unknownPack == null) {
                    // The row comes from a new dataset and is not added to any table here; every
                    // column is set so that the constructor can read it.
                    Gateways.ArticleDataSet.PACKRow row = new Gateways.ArticleDataSet().PACK.NewPACKRow();
                    row.PACKID = DocumentHelper.UnknownID;
                    row.ARTID = DocumentHelper.UnknownID;
                    row.SetBARCIDNull();
                    row.SetTAREIDNull();
                    row.SetOFFERIDNull();
                    row.UNITID = DocumentHelper.UnknownID;
                    row.SetPROPERTYGRPIDNull();
                    row.PACKNAME = CultureStrings.UnknownItemName;
                    row.PACKQUANT = 1;
                    row.QUANTMASK = (int)Globals.Units.Quantity.PartialTypes.None;
                    row.PACKDTYPE = (int)Globals.Units.Quantity.QuantityTypes.Integer;
                    row.PACKSHELFLIFE = 0;
                    row.ISDEFAULT = 0;
                    row.DELFLAG = 0;
                    row.UPDATENUM = 0;
                    // The session of the first call is kept by the cached pack, and the session
                    // passed on later calls is ignored.
                    unknownPack = new Pack(row, session);
                }

                return unknownPack;
            }
        }
        #endregion

        #region Реализация виртуальных методов класса Object

        /// <summary>
        /// Возвращает true, если объект равен другому объекту.
        /// Объекты считаются равными, если они представляют одну и ту же пачку.
        /// </summary>
        /// <param name="obj">Объект, с которым сравнивается текущий объект</param>
        public override bool Equals(object obj) {
            if (obj == null) return false;
            // The exact runtime type is compared, so an instance of a derived type never equals a
            // Pack.
            if (GetType() != obj.GetType()) return false;
            Pack other = (Pack)obj;
            // Equality rests on PackID alone, so two Pack objects loaded separately for the same
            // ID are equal, and so is any pack with the unknown ID.
            if (PackID != other.PackID) return false;

            // Все проверки пройдены, значит, объекты равны
            return true;
        }

        /// <summary>
        /// Возвращает true, если 1-й объект равен 2-му.
        /// Объекты считаются равными, если они представляют одну и ту же пачку.
        /// </summary>
        /// <param name="obj1">Объект, сравниваемый с obj2</param>
        /// <param name="obj2">Объект, сравниваемый с obj1</param>
        public static bool operator ==(Pack obj1, Pack obj2) {
            // The static Object.Equals gives true for two nulls and false when only one is null,
            // and otherwise calls obj1.Equals, so this operator does not recurse into itself on
            // null.
            return Object.Equals(obj1, obj2);
        }

        /// <summary>
        /// Возвращает true, если 1-й объект НЕ равен 2-му.
        /// Объекты считаются равными, если они представляют одну и ту же пачку.
        /// </summary>
        /// <param name="obj1">Объект, сравниваемый с obj2</param>
        /// <param name="obj2">Объект, сравниваемый с obj1</param>
        public static bool operator !=(Pack obj1, Pack obj2) {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Очень некорректная реализация. НЕЛЬЗЯ полагаться на нее и
        /// писать сравнение объектов или добавлять их в коллекции, где требуется чтобы  
        /// ХеШ-коды были уникальны.
        /// </summary>
        public override int GetHashCode() {
            // Derived from PackID, the same value Equals compares, so equal packs have equal hash
            // codes.
            return PackID.GetHashCode();
        }

        #endregion


        /// <summary>
        /// Является ли пачка неизвестной
        /// </summary>
        public bool IsUnknown
        {
            get
            {
                return PackID == DocumentHelper.UnknownID;
            }
        }

        public int PackID {
            get { return packID; }
        }

        public Art Art {
            get {
                // The unknown pack gets the unknown article from Art.CreateUnknownArt on every
                // access, and it is not stored in the art field.
                if (IsUnknown)
                    return Art.CreateUnknownArt(Session);

                if (art == null)
                    art = Art.LoadByID(artID, Session);
                return art;
            }
        }

        public Unit Unit {
            get { return unit; }
        }

        public string PackName {
            get { return packName; }
        }

        public Globals.Units.Quantity.PartialTypes QuantMask {
            get { return quantMask; }
        }

        public Globals.Units.Quantity.QuantityTypes PackDType {
            get { return packDType; }
        }

        public bool IsDefault {
            get { return isDefault; }
        }

        public Barc Barc {
            get {
                // Without a barcode format ID the pack has no format, and no query is made.
                if (barcID == null)
                    return null;

                if (barc == null)
                    barc = Domain.Barc.Find((int)barcID, Session);
                return barc;
            }
        }

        /// <summary>
        /// Загружает цену типа ценового уровня
        /// </summary>
        /// <param name="prcLevelID">ID типа ценового уровня</param>
        public Globals.Units.Money? LoadPackPrice(int prcLevelID) {
            Gateways.ArticleDataSet.PACKPRCDataTable dt = new Gateways.ArticleDataSet.PACKPRCDataTable();
            // Reads the price row for this pack and price level; when several rows come back, only
            // the first is used.
            gateway.LoadPackPrc(PackID, prcLevelID, dt);
            if (dt.Rows.Count == 0)
                return null;
            else {
                Gateways.ArticleDataSet.PACKPRCRow row = (Gateways.ArticleDataSet.PACKPRCRow)dt.Rows[0];
                // Takes the PACKPRICE column of the row.
                return new Globals.Units.Money(row.PACKPRICE);
            }
        }

        /// <summary>
        /// Загружает минимальную цену типа ценового уровня
        /// </summary>
        /// <param name="prcLevelID">ID типа ценового уровня</param>
        public Globals.Units.Money? LoadPackMinPrice(int prcLevelID) {
            Gateways.ArticleDataSet.PACKPRCDataTable dt = new Gateways.ArticleDataSet.PACKPRCDataTable();
            gateway.LoadPackPrc(PackID, prcLevelID, dt);
            if (dt.Rows.Count == 0)
                return null;
            else {
                Gateways.ArticleDataSet.PACKPRCRow row = (Gateways.ArticleDataSet.PACKPRCRow)dt.Rows[0];
                // Same query as LoadPackPrice, but takes the PACKMINPRICE column.
                return new Globals.Units.Money(row.PACKMINPRICE);
            }
        }

        /// <summary>
        /// Загружает цену типа ценового уровня
        /// </summary>
        /// <param name="prcLevel">Ценовой уровень</param>
        public Globals.Units.Money? LoadPackPrice(PrcLevel prcLevel) {
            // The overloads that take a PrcLevel throw on a null level and then call the overload
            // that takes the level's ID.
            if (prcLevel == null) throw new ArgumentNullException("prcLevel");
            return LoadPackPrice(prcLevel.PrcLevelID);
        }

         /// <summary>
        /// Загружает минимальную цену типа ценового уровня
        /// </summary>
        /// <param name="prcLevel">Ценовой уровень</param>
        public Globals.Units.Money? LoadPackMinPrice(PrcLevel prcLevel) {
            if (prcLevel == null) throw new ArgumentNullException("prcLevel");
            return LoadPackMinPrice(prcLevel.PrcLevelID);
        }
        
        /// <summary>
        /// Загружает цену типа ценового уровня. Если не обнаруживает цены, определенной
        /// для <paramref name="prcLevel"/>, то пытается загрузить цену для <paramref name="defaultPrcLevel"/>.
        /// Если и для него цена не заргужается, то возвращает нуль
        /// </summary>
        /// <param name="prcLevel">Ценовой уровень</param>
        /// <param name="defaultPrcLevel">Ценовой уровень по умолчанию</param>
        public Globals.Units.Money? LoadPackPrice(PrcLevel prcLevel, PrcLevel defaultPrcLevel) {
            // Worked cases: a null prcLevel returns a money value of 0 without a query; a level
            // with a price returns that price; with no price for the level, the default level's
            // price is returned when it has one, and otherwise the result is null, including when
            // defaultPrcLevel is null.
            Globals.Units.Money? result = new Globals.Units.Money(0);
            if (prcLevel != null) {
                result = LoadPackPrice(prcLevel);
                if (result == null && defaultPrcLevel != null)
                    result = LoadPackPrice(defaultPrcLevel);
            }
            return result;
        }

        public Barcode[] LoadBarcodes() {
            try {
                // This local barcode gateway hides the article gateway field of the same name
                // inside this method.
                Gateways.BarcodeGateway gateway = new Gateways.BarcodeGateway(Session.DataProvider);
                Gateways.ArticleDataSet.EXBARCDataTable dt = new Gateways.ArticleDataSet.EXBARCDataTable();
                gateway.LoadByPackID(packID, dt);
                // A pack with no extra barcodes yields an empty array rather than null.
                if (dt.Rows.Count == 0)
                    return new Barcode[0];

                List<Barcode> barcs = new List<Barcode>();
                foreach (Gateways.ArticleDataSet.EXBARCRow row in dt.Rows)
                    barcs.Add(new Barcode(row, Session));
                return barcs.ToArray();
            }
            catch (Globals.PermissionException e) {
                Globals.Log.Write(e, Globals.Log.MessageType.Error,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ItemStorageLoadError, Session.CurUser.UserID));
                throw;
            }
            catch (Exception e) {
                Globals.Log.Write(e,
                    Globals.MPLogInfoHolder.GetLogInfo(Globals.LogEventCodes.DocManager.ObjectGetError, Session.CurUser.UserID));
                throw;
            }
        }
    }
}
