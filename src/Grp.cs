/*
 * Wraps rows of the group table as domain objects and answers lookups by group ID, lists of root
 * and child groups, and the articles in a group. Find reads one row through a gateway and then
 * walks the row's parent chain with IsTreeAlive, so a group with a missing ancestor row counts as
 * absent. Load turns that absence into a NotFoundException. The public entry points log an
 * exception at warning or error level before rethrowing it. A shared "Unknown" group, whose ID is
 * DocumentHelper.UnknownID, is built once under a lock and handled specially by IsAlive, the list
 * loaders and ParentGrp.
 */
using System;
using System.Collections;
using QuaneRen.MP2003.Globals;
using QuaneRen.Globals;
using Log = QuaneRen.Globals.Log;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using GrpRow = QuaneRen.MP2003.Documents.Gateways.ArticleDataSet.GRPRow;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// Representation of data in the GRP table.
    /// </summary>
    public class Grp : GrpBase
    {
        #region Private fields

        private int grpID;
        /// <summary>
        /// Null when the row's PARENTGRPID column is null, which marks a root group; ParentGrp then
        /// returns null without a store lookup.
        /// </summary>
        private int? parentGrpID;
        private string grpName;
        private Grp parentGrp;
        /// <summary>
        /// Set only after ParentGrp has loaded the parent successfully, so a failed load is tried
        /// again on the next access.
        /// </summary>
        private bool parentGrpLoaded = false;
        /// <summary>
        /// Lock object that serializes the first creation of unknownGrp across threads.
        /// </summary>
        private static object guard = new object();
        /// <summary>
        /// Built by the first CreateUnknownGrp call and returned to every later caller, so it keeps
        /// the session passed on that first call.
        /// </summary>
        private static Grp unknownGrp = null;

        #endregion

        #region Constructor

        #region internal Grp(GrpRow row, Session session)
        /// <summary>
        /// Build a new instance of a group on the basis of the 
        /// received data in rows and session.
        /// </summary>
        /// <param name="row">Rows, that will be used as source bootstrop.</param>
        /// <param name="session">The session to be used to create instance.</param>
        internal Grp(GrpRow row, Session session)
            : base(session)
        {
            // Copies the ID, parent ID and name into fields; the row itself is not stored on the
            // instance.
            this.grpID = row.GRPID;
            if (!row.IsPARENTGRPIDNull())
            {
                // A typed row's property throws when its column is null, so the check above leaves
                // parentGrpID without a value for root groups.
                this.parentGrpID = row.PARENTGRPID;
            }
            this.grpName = row.GRPNAME;
        }
        #endregion

        #endregion

        #region Load and find
        #region Load
        /// <summary>
        /// Returns what Find returns, but turns a null result into a NotFoundException formatted
        /// with the ID, so both a missing row and a missing ancestor raise it.
        /// </summary>
        public static Grp Load(int grpID, Session session)
        {
            try
            {
                Grp grp = Find(grpID, session);
                if (grp == null)
                {
                    throw new NotFoundException(
                        string.Format(CultureStrings.GrpNotFound, grpID));
                }
                return grp;
            }
            catch (NotFoundException ne)
            {
                // Exceptions raised inside Find are logged there as well, so they appear twice in
                // the log; here not-found and permission failures are warnings, all others are
                // errors, and the bare throw keeps the original stack.
                Log.Write(ne, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Error, session.CurUser.UserID));
                throw;
            }
        }
        #endregion

        #region Find
        /// <summary>
        /// Search group on the basis of parametres passed to the method.
        /// Under absence of any item returns NULL.
        /// </summary>
        /// <param name="grpID">Identifier of searched group.</param>
        /// <param name="session">The session to be used to create instance.</param>
        /// <returns>New instance of Grp in case of success. Under absence of any item returns NULL.</returns>
        /// <exception cref="MPException">In case of any error</exception>
        public static Grp Find(int grpID, Session session)
        {
            // Any exception, including the ArgumentNullException for a missing session, is logged
            // and rethrown.
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(CultureStrings.SessionIsNull);
                }
                // A new gateway and data table are made on every call, so no result is cached
                // between Find calls.
                GrpGateway grpGateway = new GrpGateway(session.DataProvider);
                ArticleDataSet.GRPDataTable dataTable = new ArticleDataSet.GRPDataTable();
                grpGateway.LoadGrp(grpID, dataTable);
                if (dataTable.Rows.Count == 0)
                {
                    return null;
                }
                // Only the first row is read; the count check above guarantees it exists.
                GrpRow row = (GrpRow)dataTable.Rows[0];
                // Root groups skip the ancestor walk. For a group whose parent is 3, IsTreeAlive
                // starts at 3 and climbs until it reaches a row with a null parent. If any row on
                // the way is missing, Find returns null as if the group itself were absent.
                if (!row.IsPARENTGRPIDNull())
                {
                    if (!IsTreeAlive(row.PARENTGRPID, session))
                    {
                        return null;
                    }
                }
                return new Grp(row, session);
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Error, ReferenceHelper.CurUserID(session)));
                throw;
            }
        }
        #endregion
        #endregion

        #region CreateUnknownGrp
        /// <summary>
        /// Create ghost item "Unknown"
        /// </summary>
        /// <param name="session">Current session</param>
        /// <returns>Ghost item</returns>
        public static Grp CreateUnknownGrp(Session session)
        {
            // Holding the lock makes the null check and the creation one step, so concurrent first
            // callers share a single instance.
            lock (guard)
            {
                if (unknownGrp == null)
                {
                    // The row comes from a throwaway data set and is filled here rather than read
                    // from the store; the constructor carries only GRPID, PARENTGRPID and GRPNAME
                    // into the Grp, and the other columns set below stay on the row.
                    GrpRow row = (new ArticleDataSet()).GRP.NewGRPRow();
                    row.GRPID = DocumentHelper.UnknownID;
                    row.SetPARENTGRPIDNull();
                    row.SetOFFERIDNull();
                    row.GRPNAME = CultureStrings.UnknownItemName;
                    row.DELFLAG = 0;
                    row.UPDATENUM = 0;
                    unknownGrp = new Grp(row, session);
                }
                return unknownGrp;
            }
        }
        #endregion

        #region IsAlive
        /// <summary>
        /// Allow to know, if given group is alive regardless of the cause of its death.
        /// </summary>
        /// <param name="grpID">Group identifier.</param>
        /// <param name="session">Session to use.</param>
        /// <returns>If given group is not found, returns "false".
        /// If given group is found, it returns "true".</returns>
        public static bool IsAlive(int grpID, Session session)
        {
            // Returns true for the Unknown ID without a store lookup; any other ID is alive only
            // when Find returns a group, which also requires every ancestor row to exist.
            if (grpID == DocumentHelper.UnknownID)
            {
                return true;
            }
            return Find(grpID, session) != null;
        }

        /// <summary>
        /// Compares two groups by GrpID.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality depends only on runtime type and GrpID; name and parent are ignored, so two
            // instances loaded separately for the same ID compare equal, while an instance of a
            // subclass never equals a plain Grp.
            if (obj == null)
            {
                return false;
            }
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            Grp tmp = (Grp)obj;
            if (this.GrpID != tmp.GrpID)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes the same GrpID that Equals compares, so equal groups give equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GrpID.GetHashCode();
        }

        #endregion

        #region Load lists

        #region LoadRootGrpList
        /// <summary>
        /// Loads alive groups having attribute PARENTGRPID=NULL
        /// </summary>
        /// <param name="session">Source session</param>
        /// <returns>Found groups.</returns>
        /// <exception cref="MPException">In case of any error</exception>
        public static Grp[] LoadRootGrpList(Session session)
        {
            try
            {
                if (session == null)
                {
                    throw new ArgumentNullException(CultureStrings.SessionIsNull);
                }
                GrpGateway grpGateway = new GrpGateway(session.DataProvider);
                ArticleDataSet.GRPDataTable dataTable = new ArticleDataSet.GRPDataTable();
                // Any filtering of rows happens inside the gateway call; ToGrp wraps every
                // returned row, giving an empty array when there are none.
                grpGateway.LoadRootGrp(dataTable);
                return ToGrp(dataTable, session);
            }
            catch (NotFoundException nf)
            {
                Log.Write(nf, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Error, ReferenceHelper.CurUserID(session)));
                throw;
            }
        }
        #endregion

        #region LoadChildGrpList
        /// <summary>
        /// Load child alive groups of current group
        /// </summary>
        /// <returns>Found items</returns>
        /// <exception cref="MPException">In case of any error</exception>
        public Grp[] LoadChildGrpList()
        {
            try
            {
                // The Unknown group gives an empty array without querying the store.
                if (IsUnknown)
                {
                    return new Grp[0];
                }
                GrpGateway grpGateway = new GrpGateway(Session.DataProvider);
                ArticleDataSet.GRPDataTable dataTable = new ArticleDataSet.GRPDataTable();
                // Child rows are wrapped as read, without the parent-chain walk that Find
                // performs.
                grpGateway.LoadChildGrp(this.GrpID, dataTable);
                return ToGrp(dataTable, Session);
            }
            catch (NotFoundException nf)
            {
                Log.Write(nf, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Error, Session.CurUser.UserID));
                throw;
            }
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Returns true, if given item is ghost "Unknown"
        /// </summary>
        public override bool IsUnknown
        {
            get
            {
                // Any group with this ID counts as Unknown, including one not built by
                // CreateUnknownGrp.
                return this.GrpID == DocumentHelper.UnknownID;
            }
        }

        /// <summary>
        /// Identifier of this group.
        /// </summary>
        public override int GrpID
        {
            get
            {
                return this.grpID;
            }
        }

        /// <summary>
        /// Returns a group, to which the current one belongs 
        /// (if it is defined - otherwise - the method returns NULL)
        /// and whose description is available (the user has sufficient rights).
        /// </summary>
        public Grp ParentGrp
        {
            get
            {
                // Returns null for the Unknown group and, through the next check, for root groups.
                if (this.IsUnknown)
                {
                    return null;
                }
                // Once the parent is loaded, or when there is no parent ID, the cached field is
                // returned; for a root group it is still null.
                if (this.parentGrpLoaded || !this.parentGrpID.HasValue)
                {
                    return parentGrp;
                }
                // Load throws NotFoundException when the parent or any of its ancestors is
                // missing, so this getter throws rather than returning null, and parentGrpLoaded
                // stays false.
                parentGrp = Grp.Load(this.parentGrpID.Value, Session);
                parentGrpLoaded = true;
                return parentGrp;
            }
        }

        public override string GrpName
        {
            get
            {
                return grpName;
            }
        }

        #endregion

        #region LoadGrpArt()
        /// <summary>
        /// Load items in group
        /// </summary>
        /// <returns>Found items</returns>
        /// <exception cref="MPException">In case of any error</exception>
        public override Art[] LoadGrpArt()
        {
            try
            {
                // The Unknown group yields one Unknown article instead of a store query, so
                // callers get a single element for it.
                if (IsUnknown)
                {
                    return new Art[] { Art.CreateUnknownArt(Session) };
                }
                ArticleGateway artGateway = new ArticleGateway(Session.DataProvider);
                ArticleDataSet.ARTDataTable table = new ArticleDataSet.ARTDataTable();
                artGateway.LoadGrpArt(GrpID, table);
                // One Art is created per row, in table order; an empty table gives an empty array.
                Art[] retVal = new Art[table.Rows.Count];
                for (int i = 0; i < retVal.Length; i++)
                {
                    retVal[i] = new Art((ArticleDataSet.ARTRow)(table.Rows[i]),
                        Session);
                }
                return retVal;
            }
            catch (NotFoundException nf)
            {
                Log.Write(nf, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, Session.CurUser.UserID));
                throw;
            }
            catch (PermissionException pe)
            {
                Log.Write(pe, Log.MessageType.Warning,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Warning, Session.CurUser.UserID));
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex,
                    MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.Error, Session.CurUser.UserID));
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Wraps each row of the table in a new Grp bound to the session and keeps row order; a
        /// null session throws before any row is read.
        /// </summary>
        private static Grp[] ToGrp(ArticleDataSet.GRPDataTable table, Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }
            Grp[] retVal = new Grp[table.Rows.Count];
            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = new Grp((GrpRow)(table.Rows[i]), session);
            }
            return retVal;
        }

        /// <summary>
        /// Climbs from grpID through PARENTGRPID links. It returns true on reaching a row with a
        /// null parent and false when a row on the way is missing. The Hashtable records each
        /// visited ID, so a loop such as 3 → 5 → 3 is caught when 3 comes up a second time and
        /// raised as an MPException instead of looping forever. Find's catch then logs that
        /// exception again.
        /// </summary>
        private static bool IsTreeAlive(int grpID, Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(CultureStrings.SessionIsNull);
            }
            GrpGateway grpGateway = new GrpGateway(session.DataProvider);
            ArticleDataSet.GRPDataTable dataTable = new ArticleDataSet.GRPDataTable();
            Hashtable tree = new Hashtable();
            while (true)
            {
                if (tree.ContainsKey(grpID))
                {
                    string messg = string.Format(CultureStrings.GrpRingRef, grpID);
                    MPException fatal = new MPException(messg);
                    Log.Write(fatal, null);
                    throw fatal;
                }
                // Marks the ID as visited before loading it; only the key matters and the stored
                // value is never read.
                tree[grpID] = 0;
                grpGateway.LoadGrp(grpID, dataTable);
                if (dataTable.Rows.Count == 0)
                {
                    return false;
                }
                GrpRow row = (GrpRow)(dataTable.Rows[0]);
                if (row.IsPARENTGRPIDNull())
                {
                    break;
                }
                else
                {
                    grpID = row.PARENTGRPID;
                }
            }
            return true;
        }
    }


}
