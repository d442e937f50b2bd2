using System;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// The stock of a pack in a warehouse of a sales area (row of REST). Read-only.
    /// </summary>
    public class Rest : SessionContextObject
    {
        #region Fields

        private Quantity quantity;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds a rest of the given quantity.
        /// </summary>
        private Rest(Quantity quantity, Session session) : base(session)
        {
            this.quantity = quantity;
        }

        #endregion

        #region Find

        /// <summary>
        /// Finds the rest of a pack in a warehouse of a sales area.
        /// </summary>
        /// <param name="sarea">Sales area.</param>
        /// <param name="warehouse">Warehouse.</param>
        /// <param name="pack">Pack (required).</param>
        /// <param name="session">User session.</param>
        /// <returns>The rest, or null when there is no REST row or the area or warehouse is
        /// null.</returns>
        public static Rest FindRest(SArea sarea, Warehouse warehouse, Pack pack, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);
                if (pack == null) throw new ArgumentNullException("pack");
                if (sarea == null || warehouse == null)
                    return null;

                ReferenceGateway gateway = new ReferenceGateway(session.DataProvider);
                object value = gateway.LoadRestQuantity(sarea.SAreaID, warehouse.WarehouseID, pack.PackID);
                if (value == null || value is DBNull)
                    return null;

                // The stored amount is in the pack's smallest unit, so it takes the pack's type
                // and mask as they are.
                Quantity rest = new Quantity(Convert.ToInt32(value), pack.PackDType, pack.QuantMask);
                rest.UnitName = pack.Unit.UnitName;
                return new Rest(rest, session);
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

        #endregion

        #region Properties

        /// <summary>
        /// Quantity in stock, of the pack's quantity type and mask.
        /// </summary>
        public Quantity Quantity
        {
            get { return quantity; }
        }

        #endregion
    }
}
