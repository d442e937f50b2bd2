using System;
using System.Collections.Generic;
using System.Data;
using QuaneRen.Globals;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Documents.Services;
using Log = QuaneRen.Globals.Log;

namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A barcode template (row of BARC): a mask that splits a scanned barcode into a code and a
    /// quantity, e.g. a weight barcode. Two templates are equal when they have the same ID.
    /// </summary>
    /// <remarks>
    /// The mask has one character per barcode digit: '0'-'9' a fixed digit, 'C' a code digit,
    /// 'Q' a quantity digit, 'X' any digit (a check digit). "21CCCCCQQQQQX" reads
    /// "2101234005006" as code 1234 and quantity 500. What the code is depends on
    /// <see cref="BarcType"/>.
    /// </remarks>
    public class Barc : SessionContextObject
    {
        #region Types

        /// <summary>
        /// What the code part of a template is.
        /// </summary>
        public enum BarcodeType
        {
            /// <summary>The code part is a pack barcode.</summary>
            EAN13B = 1,
            /// <summary>The code part is an article code.</summary>
            ArtCode = 2
        }

        #endregion

        #region Fields

        /// <summary>
        /// Most code or quantity digits a mask may hold, so that the number fits an int.
        /// </summary>
        private const int MaxNumberDigits = 9;

        private int barcID;
        private BarcodeType barcType;
        private string barcMask;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the template from its BARC row.
        /// </summary>
        private Barc(DataRow row, Session session) : base(session)
        {
            barcID = Convert.ToInt32(row["BARCID"]);
            barcType = (BarcodeType)Convert.ToInt32(row["BARCTYPE"]);
            barcMask = ReferenceHelper.GetString(row, "BARCMASK");
        }

        #endregion

        #region Load and find

        /// <summary>
        /// Loads every template, ordered by ID (the order the barcode lookup tries them in).
        /// </summary>
        /// <param name="session">User session.</param>
        public static Barc[] LoadAll(Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                ReferenceGateway gateway = new ReferenceGateway(session.DataProvider);
                DataTable table = gateway.LoadBarcs();
                List<Barc> result = new List<Barc>();
                foreach (DataRow row in table.Rows)
                    result.Add(new Barc(row, session));
                return result.ToArray();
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
        /// Finds a template by ID.
        /// </summary>
        /// <param name="barcID">ID of the template.</param>
        /// <param name="session">User session.</param>
        /// <returns>The template, or null when there is none.</returns>
        public static Barc Find(int barcID, Session session)
        {
            try
            {
                if (session == null) throw new ArgumentNullException(CultureStrings.SessionIsNull);

                ReferenceGateway gateway = new ReferenceGateway(session.DataProvider);
                DataRow row = gateway.LoadBarc(barcID);
                if (row == null)
                    return null;
                return new Barc(row, session);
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
        /// True when some template parses the barcode. Surrounding blanks are ignored, as the
        /// barcode lookup of Pack ignores them.
        /// </summary>
        /// <param name="barcode">Scanned barcode.</param>
        /// <param name="session">User session.</param>
        /// <exception cref="MPException">A template's mask is malformed.</exception>
        public static bool IsMaskedBarcode(string barcode, Session session)
        {
            try
            {
                if (barcode == null)
                    return false;
                barcode = barcode.Trim();

                foreach (Barc barc in LoadAll(session))
                {
                    int code;
                    int quant;
                    if (barc.ParseBarcode(barcode, out code, out quant))
                        return true;
                }
                return false;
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

        #region Parsing

        /// <summary>
        /// Splits a barcode by the mask.
        /// </summary>
        /// <param name="barcode">Barcode, exactly as long as the mask, digits only.</param>
        /// <param name="codeOrPackID">The 'C' digits read as a number (a pack barcode or an
        /// article code, see <see cref="BarcType"/>); 0 when the barcode does not fit.</param>
        /// <param name="quant">The 'Q' digits read as a number (0 when the mask has none); 0 when
        /// the barcode does not fit.</param>
        /// <returns>False when the length differs, a fixed digit differs or a character of the
        /// barcode is not a digit.</returns>
        /// <exception cref="MPException">The mask holds a character other than '0'-'9', 'C', 'Q'
        /// and 'X', has no 'C', or has more than 9 'C' or 'Q' digits.</exception>
        public bool ParseBarcode(string barcode, out int codeOrPackID, out int quant)
        {
            codeOrPackID = 0;
            quant = 0;

            // A malformed mask is refused whatever barcode is given.
            CheckMask();

            if (barcode == null || barcode.Length != barcMask.Length)
                return false;

            int code = 0;
            int quantity = 0;
            for (int i = 0; i < barcMask.Length; i++)
            {
                char digit = barcode[i];
                if (digit < '0' || digit > '9')
                    return false;

                char maskChar = barcMask[i];
                if (maskChar >= '0' && maskChar <= '9')
                {
                    if (digit != maskChar)
                        return false;
                }
                else if (maskChar == 'C')
                    code = code * 10 + (digit - '0');
                else if (maskChar == 'Q')
                    quantity = quantity * 10 + (digit - '0');
                // 'X': any digit, not read.
            }

            codeOrPackID = code;
            quant = quantity;
            return true;
        }

        /// <summary>
        /// Throws when the mask is malformed.
        /// </summary>
        private void CheckMask()
        {
            int codeDigits = 0;
            int quantDigits = 0;
            foreach (char maskChar in barcMask)
            {
                if (maskChar == 'C')
                    codeDigits++;
                else if (maskChar == 'Q')
                    quantDigits++;
                else if (maskChar != 'X' && (maskChar < '0' || maskChar > '9'))
                    throw new MPException(String.Format(CultureStrings.InvalidBarcodeMaskFormat, barcMask));
            }
            if (codeDigits == 0 || codeDigits > MaxNumberDigits || quantDigits > MaxNumberDigits)
                throw new MPException(String.Format(CultureStrings.InvalidBarcodeMaskFormat, barcMask));
        }

        #endregion

        #region Properties

        /// <summary>
        /// ID of the template (PACK.BARCID of the packs it applies to).
        /// </summary>
        public int BarcID
        {
            get { return barcID; }
        }

        /// <summary>
        /// What the code part of the template is.
        /// </summary>
        public BarcodeType BarcType
        {
            get { return barcType; }
        }

        #endregion

        #region Equality

        /// <summary>
        /// Two templates are equal when they are of the same type and have the same ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            return BarcID == ((Barc)obj).BarcID;
        }

        /// <summary>
        /// Hash of the ID, to match Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return BarcID.GetHashCode();
        }

        /// <summary>
        /// Value equality; null equals only null.
        /// </summary>
        public static bool operator ==(Barc obj1, Barc obj2)
        {
            return Object.Equals(obj1, obj2);
        }

        /// <summary>
        /// Negation of ==.
        /// </summary>
        public static bool operator !=(Barc obj1, Barc obj2)
        {
            return !(obj1 == obj2);
        }

        #endregion
    }
}
