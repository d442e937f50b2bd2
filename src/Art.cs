using System;
using System.Collections.Generic;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Globals;
using QuaneRen.MP2003.Documents.Domain.ReferedItem;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// An article (row of ART): the goods its packs are sold in. Read-only reference data.
    /// </summary>
    public class Art : SessionContextObject
    {
        #region Fields

        private static object guard = new object();
        private static Art unknownArt = null;

        private int artID;
        private int artCode;
        private string artName;
        private int taxGrpID;

        #endregion

        #region Related objects

        private TaxGrp taxGrp;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds an article from its ART row. The tax group is loaded on first access; the
        /// unknown article gets an in-memory group with rate 0.
        /// </summary>
        /// <param name="row">Row of the article.</param>
        /// <param name="session">User session.</param>
        internal Art(ArticleDataSet.ARTRow row, Session session) : base(session)
        {
            artID = row.ARTID;
            artCode = row.ARTCODE;
            artName = row.IsNull("ARTNAME") ? "" : row.ARTNAME;
            taxGrpID = row.TAXGRPID;

            if (artID == DocumentHelper.UnknownID)
                taxGrp = new TaxGrp(DocumentHelper.UnknownID, new Percent(0), session);
        }

        #endregion

        #region Load and find

        /// <summary>
        /// True when the article exists and is not marked deleted. The unknown article is always
        /// alive.
        /// </summary>
        /// <param name="artID">ID of the article.</param>
        /// <param name="session">User session.</param>
        public static bool IsAlive(int artID, Session session)
        {
            try
            {
                if (artID == DocumentHelper.UnknownID)
                    return true;

                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                ArticleGateway gateway = new ArticleGateway(session.DataProvider);
                ArticleDataSet.ARTDataTable table = new ArticleDataSet.ARTDataTable();
                gateway.LoadArtByID(artID, table);
                if (table.Rows.Count == 0)
                    return false;
                return ((ArticleDataSet.ARTRow)table.Rows[0]).DELFLAG == 0;
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, ReferenceHelper.CurUserID(session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, ReferenceHelper.CurUserID(session)));
                throw;
            }
        }

        /// <summary>
        /// Finds an article that is not marked deleted by its code.
        /// </summary>
        /// <param name="artCode">Code of the article.</param>
        /// <param name="session">User session.</param>
        /// <returns>The article, or null when none has the code.</returns>
        public static Art FindByCode(int artCode, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                ArticleGateway gateway = new ArticleGateway(session.DataProvider);
                ArticleDataSet.ARTDataTable table = new ArticleDataSet.ARTDataTable();
                gateway.LoadArtByCode(artCode, table);
                if (table.Rows.Count == 0)
                    return null;
                return new Art((ArticleDataSet.ARTRow)table.Rows[0], session);
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, ReferenceHelper.CurUserID(session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, ReferenceHelper.CurUserID(session)));
                throw;
            }
        }

        /// <summary>
        /// Loads an article by ID, whether or not it is marked deleted. The unknown ID gives the
        /// shared unknown article.
        /// </summary>
        /// <param name="artID">ID of the article.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="NotFoundException">There is no such article.</exception>
        public static Art LoadByID(int artID, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                if (artID == DocumentHelper.UnknownID)
                    return CreateUnknownArt(session);

                ArticleGateway gateway = new ArticleGateway(session.DataProvider);
                ArticleDataSet.ARTDataTable table = new ArticleDataSet.ARTDataTable();
                gateway.LoadArtByID(artID, table);
                if (table.Rows.Count == 0)
                    throw new NotFoundException(String.Format(CultureStrings.ArtNotFound, artID));
                return new Art((ArticleDataSet.ARTRow)table.Rows[0], session);
            }
            catch (NotFoundException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, ReferenceHelper.CurUserID(session)));
                throw;
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, ReferenceHelper.CurUserID(session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, ReferenceHelper.CurUserID(session)));
                throw;
            }
        }

        /// <summary>
        /// The article of the unknown pack: ArtID and ArtCode DocumentHelper.UnknownID, the
        /// localized unknown-article name, a tax group with rate 0; no database row.
        /// </summary>
        /// <param name="session">Session kept by the shared object.</param>
        /// <remarks>Built once and shared by every caller, like Pack.CreateUnknownPack: the
        /// session of the first call is the one kept.</remarks>
        public static Art CreateUnknownArt(Session session)
        {
            lock (guard)
            {
                if (unknownArt == null)
                {
                    // The row is only read by the constructor and never saved.
                    ArticleDataSet.ARTRow row = new ArticleDataSet().ART.NewARTRow();
                    row.ARTID = DocumentHelper.UnknownID;
                    row.GRPID = DocumentHelper.UnknownID;
                    row.ARTCODE = DocumentHelper.UnknownID;
                    row.ARTNAME = CultureStrings.UnknownArtName;
                    row.TAXGRPID = DocumentHelper.UnknownID;
                    row.DELFLAG = 0;
                    row.UPDATENUM = 0;
                    unknownArt = new Art(row, session);
                }
                return unknownArt;
            }
        }

        /// <summary>
        /// Loads the article's packs that are not marked deleted, ordered by ID. The unknown
        /// article has only the unknown pack.
        /// </summary>
        public Pack[] LoadPacks()
        {
            try
            {
                if (ArtID == DocumentHelper.UnknownID)
                    return new Pack[] { Pack.CreateUnknownPack(Session) };

                ArticleGateway gateway = new ArticleGateway(Session.DataProvider);
                ArticleDataSet.PACKDataTable table = new ArticleDataSet.PACKDataTable();
                gateway.LoadPacksByArtID(ArtID, table);
                List<Pack> result = new List<Pack>();
                foreach (ArticleDataSet.PACKRow row in table.Rows)
                    result.Add(new Pack(row, Session));
                return result.ToArray();
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.Error,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ItemStorageLoadError, ReferenceHelper.CurUserID(Session)));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.ObjectGetError, ReferenceHelper.CurUserID(Session)));
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// ID of the article.
        /// </summary>
        public int ArtID
        {
            get { return artID; }
        }

        /// <summary>
        /// Code of the article (what a cashier types, or a weight barcode holds).
        /// </summary>
        public int ArtCode
        {
            get { return artCode; }
        }

        /// <summary>
        /// Name of the article ("" when the row has none).
        /// </summary>
        public string ArtAnyName
        {
            get { return artName; }
        }

        /// <summary>
        /// Tax group of the article; loaded on first access and then kept.
        /// </summary>
        /// <exception cref="NotFoundException">The article's tax group does not exist.</exception>
        public TaxGrp TaxGrp
        {
            get
            {
                if (taxGrp == null)
                    taxGrp = TaxGrp.Load(taxGrpID, Session);
                return taxGrp;
            }
        }

        #endregion
    }
}
