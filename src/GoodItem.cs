/*
 * Models a goods line of a document, built either from a stored LOCALDOCITEMSRow (validated by
 * CheckRow first) or from a Pack, and written back with SetRowData. It keeps net and VAT-inclusive
 * price and sum pairs for the pack quantity. Each money or quantity setter recomputes the linked
 * values before telling the owning Document it changed and asking it to recalculate totals. Those
 * document calls go through private helpers that do nothing while RaiseDocumentEvents is false. An
 * item whose PackID is the unknown sentinel carries only a barcode or an art code and can later be
 * resolved to a real pack through ReplaceUnknown. Public mutators demand modify permission, log
 * PermissionException as a fatal error and other exceptions as item errors, and rethrow.
 */
using System;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;
using QuaneRen.MP2003.Documents.Gateways;
using QuaneRen.MP2003.Globals;

using System.Collections.Generic;

namespace QuaneRen.MP2003.Documents.Domain
{
	/// <summary>
	/// Represents goods item document item.
	/// </summary>
	public sealed class GoodItem: DocumentItem
	{
		#region Static
		/// <summary>
		/// Shared zero rate that TaxGrpRate returns when the document does not use VAT, so no new
		/// Percent is allocated on each read.
		/// </summary>
		private static readonly Percent zeroTaxGrpRate = new Percent(0);
		/// <summary>
		/// Returns sum minus the net part of the discount: it takes the whole discount off, then
		/// adds back the part GetInTax attributes to tax, which is the same extraction the PriceVAT
		/// setter uses to turn a gross amount into a net one.
		/// </summary>
		internal static Money CalculateSumTotal(Money sum, Money discount, Percent taxGrpRate)
		{
			return (sum - discount + discount.GetInTax(taxGrpRate));
		}
        #endregion

        #region Fields
        //Description properties
        private int artID = 0;
        /// <summary>
        /// Article code; for an unknown item it is either a real code or DocumentHelper.UnknownID,
        /// and ReplaceUnknown requires exactly one of this and the barcode to be set.
        /// </summary>
        private int artCode = 0;
        private int _PackID;
        private string artName = "";
        private string packName = "";
        /// <summary>
        /// Quantity type and mask of the pack; every Quantity this item holds is built with these
        /// two, and the quantity setters reject values that do not match them.
        /// </summary>
        private Quantity.QuantityTypes packDType = Quantity.QuantityTypes.Integer;
        private Quantity.PartialTypes quantMask = Quantity.PartialTypes.None;
        private int _UnitID;
        private string unitName = "";
        /// <summary>
        /// Stored tax group rate, kept regardless of the document's VAT setting; TaxGrpRate reads
        /// it only when VAT is on.
        /// </summary>
        private Percent taxGrpRate = new Percent(0);
        private Quantity _PackQuantity;
        private Quantity _PackExpectedQuantity;
        private Money _Price;
        private Money _PriceVAT;
        private Money _Sum;
        private Money _SumVAT;
        private Money _Discount;
        private string _Barcode = "";

        #endregion

        #region Constructors
        /// <summary>
        /// CheckRow runs before any field is read, so the required columns are known to be
        /// non-null; optional columns leave the field initializer values in place.
        /// </summary>
        internal GoodItem(Document document, DocumentDataSet.LOCALDOCITEMSRow row) : base(document, row)
        {
            CheckRow(row);
            _PackID = row.PACKID;
            artID = row.ARTID;
            if (!row.IsARTNAMENull())
            {
                artName = row.ARTNAME;
            }
            artCode = row.ARTCODE;
            if (!row.IsPACKNAMENull())
            {
                packName = row.PACKNAME;
            }
            if (!row.IsQUANTMASKNull())
            {
                // A null mask stays None, which CheckRow allows only when the pack type is not
                // Float.
                quantMask = TypeConverter.ToPartialTypes(row.QUANTMASK);
            }
            // Type and mask must be set before the quantities below, because both quantities are
            // built from them.
            packDType = TypeConverter.ToQuantityTypes(row.PACKDTYPE);
            _UnitID = row.UNITID;
            if (!row.IsUNITNAMENull())
            {
                unitName = row.UNITNAME;
            }
            // The rate is cast to uint here, and SetRowData writes it back as an int.
            taxGrpRate = new Percent((uint)row.TAXGRPRATE);
            // A null quantity becomes a zero quantity of the pack's type, so PackQuantity is never
            // left unset for a loaded row.
            if (!row.IsQUANTITYNull())
            {
                _PackQuantity = new Quantity(row.QUANTITY, packDType, quantMask);
            }
            else
            {
                _PackQuantity = new Quantity(0, packDType, quantMask);
            }
            // The unit name is attached after construction, because the Quantity constructor takes
            // only the amount, type and mask.
            _PackQuantity.UnitName = unitName;
            if (!row.IsEXPECTEDQUANTITYNull())
            {
                _PackExpectedQuantity = new Quantity(row.EXPECTEDQUANTITY, packDType, quantMask);
            }
            else
            {
                _PackExpectedQuantity = new Quantity(0, packDType, quantMask);
            }
            _PackExpectedQuantity.UnitName = unitName;
            if (!row.IsPRICENull())
            {
                _Price = new Money(row.PRICE);
            }
            if (!row.IsPRICEVATNull())
            {
                _PriceVAT = new Money(row.PRICEVAT);
            }
            if (!row.IsITEMSUMNull())
            {
                _Sum = new Money(row.ITEMSUM);
            }
            if (!row.IsITEMSUMVATNull())
            {
                _SumVAT = new Money(row.ITEMSUMVAT);
            }
            if (!row.IsDISCSUMNull())
            {
                _Discount = new Money(row.DISCSUM);
            }
            if (!row.IsBARCODENull())
            {
                _Barcode = row.BARCODE;
            }
        }
        /// <summary>
        /// Creates a new line for a chosen pack; SetPack copies the pack's identity and descriptive
        /// data into the fields.
        /// </summary>
        internal GoodItem(Document document, Pack pack, int docItemNum)
            : base(document, docItemNum)
        {
            SetPack(pack);
        }
        #endregion

        #region ReplaceUnknown support
        /// <summary>
        /// An item is unknown while its PackID equals DocumentHelper.UnknownID.
        /// </summary>
        public bool IsUnknown
        {
            get
            {
                return (PackID == DocumentHelper.UnknownID);
            }
        }
        
        /// <summary>
        /// Заменяет неопознанный товар на опознанный.
        /// </summary>
        public bool ReplaceUnknown()
        {
            // Resolution needs exactly one identifier: an empty barcode with an unknown art code
            // gives nothing to search for, and both set is ambiguous.
            if (!IsUnknown) return false;
            if ((Barcode.Length == 0) && (artCode == DocumentHelper.UnknownID))
            {
                return false;
            }
            if ((Barcode.Length != 0) && (artCode != DocumentHelper.UnknownID))
            {
                return false;
            }
            KeyValuePair<Pack, Quantity>[] availPack = null;
            Quantity   quantity;
            // A barcode lookup returns pack and quantity pairs; the art code path builds a single
            // pair from the article's only pack with a quantity of one.
            if (Barcode.Length != 0)
            {
                availPack = Pack.FindQuantityByBarcode(Barcode, Document.Session);
            } 
            else
            {
                Art art = Art.FindByCode(ArtCode, Document.Session);
                if(art == null) 
                {
                    //Нельзя было создать неопознанный товар без пачки,
                    //поэтому должен найтись Арт.
                    return false;
                }
                Pack[] availPacks = art.LoadPacks();
                // An article with zero or several packs cannot be resolved without a choice, so
                // only a single pack is accepted.
                if (availPacks.Length != 1)
                {
                    return false;
                }
                availPack    = new KeyValuePair<Pack, Quantity>[] 
                { new KeyValuePair<Pack,Quantity>(availPacks[0],
                  new Quantity(decimal.One, availPacks[0].PackDType, availPacks[0].QuantMask)) };
            }
            // Covers the barcode path, where the lookup may return no match or several.
            if (availPack.Length != 1)
            {
                return false;
            }
            try
            {
                // A masked barcode carries its own quantity, so the result is the barcode's
                // quantity scaled by the item's current whole-number count; only Integer items
                // qualify.
                if (Barcode.Length != 0 && Barc.IsMaskedBarcode(Barcode, Document.Session))
                {
                    if (PackDType != Quantity.QuantityTypes.Integer)
                    {
                        return false;
                    }
                    quantity = availPack[0].Value * PackQuantity.Amount;
                }
                else if ((availPack[0].Key.PackDType == Quantity.QuantityTypes.Integer) && (PackDType == Quantity.QuantityTypes.Integer))
                {
                    quantity = new Quantity(PackQuantity.Amount, availPack[0].Key.PackDType, availPack[0].Key.QuantMask);
                }
                else if ((availPack[0].Key.PackDType == Quantity.QuantityTypes.Float) && (PackDType == Quantity.QuantityTypes.Integer))
                {
                    quantity = new Quantity((decimal)PackQuantity.Amount, availPack[0].Key.PackDType, availPack[0].Key.QuantMask);
                }
                else
                {
                    return false;
                }
            } 
            catch (Exception)
            {
                return false;
            }
            // The current price is passed on, and it is reapplied after the quantity so the sums
            // are recomputed for the new pack.
            return ReplaceUnknown(availPack[0].Key, quantity, Price);
        }

        /// <summary>
        /// Throws only on permission or later failures, after logging them; business mismatches
        /// return false.
        /// </summary>
        public bool ReplaceUnknown(Pack pack, Quantity quantity, Money price)
        {
            try
            {
                Document.DemandModifyPermission();
                // Both the item must still be unknown and the target pack must be a real one.
                if (!IsUnknown || pack.IsUnknown) return false;
                // The quantity must be compatible with the pack's type and mask, which is the
                // check the PackQuantity setter enforces, so that setter will not throw below.
                Quantity zero = new Quantity(decimal.Zero, pack.PackDType, pack.QuantMask);
                if (!zero.IsSimilar(quantity))
                {
                    return false;
                }
                // SetPack resets quantities and money when the identity changes and clears the
                // barcode, so the quantity and price are set after it; Price last, so the sums use
                // the new quantity.
                SetPack(pack);
                PackQuantity = quantity;
                Price = price;
                return true;
            }
            catch (PermissionException e)
            {
                Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                    Document.Session.CurUser.UserID));
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError,
                    Document.Session.CurUser.UserID));
                throw;
            }
        }
        #endregion

        #region Description properties
    public int ArtID
    {
      get {return artID;}
    }

    /// <summary>
    /// The art code can only be edited while the item is unknown.
    /// </summary>
    public int ArtCode
    {
      get {return artCode;}
      set 
      {
        try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            if (!IsUnknown)
            {
		throw new DocumentException(CultureStrings.GoodItemArtCodeSetInvalid);
            }
            artCode = value;
            // Clearing the barcode keeps the art code and barcode exclusive, as ReplaceUnknown
            // requires.
            _Barcode = "";
        } 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }

      }
    }

    public int UnitID
    {
      get {return _UnitID;}
    }

    public string UnitName
    {
      get {return unitName;}
    }

    public string ArtName
    {
      get {return artName;}
    }

    public string PackName
    {
      get {return packName;}
    }

    public Quantity.QuantityTypes PackDType
    {
      get {return packDType;}
    }

    public Quantity.PartialTypes QuantMask
    {
      get {return quantMask;}
    }

    /// <summary>
    /// Процент НДС этой позиции. Если в документе Use_VAT = false,
    /// то 0.
    /// </summary>
      public Percent TaxGrpRate
      {
          get
          {
              // With VAT off the rate reads as zero, so every derived VAT price, VAT sum and
              // SumTotal uses a zero rate.
              if (!Document.UseVAT)
              {
                  return zeroTaxGrpRate;
              }
              return RealTaxGrpRate;
          }
      }

      /// <summary>
      /// Gives the stored rate even when the document does not use VAT.
      /// </summary>
      internal Percent RealTaxGrpRate
      {
          get
          {
              return taxGrpRate;
          }
      }

      #endregion

      #region Pack & sum properties support
    /// <summary>
    /// Объект пачки товара связанной с этой позицией документа.
    /// </summary>
    public Pack Pack
    {
      // Write-only; after the permission demand, SetPack does the modifiable check and the change
      // notification.
      set 
      {
       try
        {
            Document.DemandModifyPermission();
            SetPack(value);
	} 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }
      }
    }

        /// <summary>
        /// PackID;
        /// </summary>
        public int PackID
        {
            // Equals DocumentHelper.UnknownID while the item is unresolved.
            get { return _PackID; }
        }

        /// <summary>
        /// Количество товара в упаковке.
        /// </summary>
    public Quantity PackQuantity
    {
      get {return _PackQuantity;}
      set 
      {
	try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            // Only a quantity of the same kind as the current one is accepted, so prices stay
            // meaningful for it.
            if (!PackQuantity.IsSimilar(value))
            {
	        throw new System.ArgumentException(CultureStrings.InvalidQuantityType);
            }
            // Sums are recomputed from the existing prices before the quantity is stored; for
            // example, price 10 and PriceVAT 12 with quantity 3 give Sum 30 and SumVAT 36.
            _Sum     = value * Price;
            _SumVAT  = value * PriceVAT;
            _PackQuantity = value;
            // The incoming value may carry another unit name, so the item's unit name is
            // reapplied.
            _PackQuantity.UnitName = unitName;
            SetChanged();
            RecalculateSum();
	} 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }


      }
    }

    /// <summary>
    /// Goes through the PackQuantity setter, so permission and modifiable checks apply and both
    /// sums become zero.
    /// </summary>
    public void SetZeroPackQuantity()
    {
      PackQuantity = new Quantity(0,PackDType,QuantMask);
    }

    /// <summary>
    /// Expected quantity does not take part in any money value, so its setter does not recalculate
    /// document sums.
    /// </summary>
    public Quantity PackExpectedQuantity
    {
      get {return _PackExpectedQuantity;}
      set 
      {
        try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            if (!PackExpectedQuantity.IsSimilar(value))
            {
                throw new ArgumentException(CultureStrings.InvalidQuantityType);
            }
            _PackExpectedQuantity = value;
            _PackExpectedQuantity.UnitName = unitName;
            SetChanged();
        }
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }

      }
    }

    public void SetZeroPackExpectedQuantity()
    {
      PackExpectedQuantity = new Quantity(0,PackDType,QuantMask);
    }

    /// <summary>
    /// Difference between PackQuantity and PackExpectedQuantity.
    /// </summary>
    public Quantity PackDifference
    {
      // Actual minus expected, which is the opposite sign of the difference HasQuantityDifference
      // computes.
      get {return (PackQuantity - PackExpectedQuantity);}
    }

    /// <summary>
    /// Цена товара в документе (без учета НДС).
    /// </summary>
    public Money Price
    {
      get {  return _Price; }
      set 
      {
        try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            // SetLocalPrice derives PriceVAT and both sums from the new net price.
            SetLocalPrice(value);
            SetChanged();
            RecalculateSum();
	} 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }

      }
    }

    /// <summary>
    /// Цена товара в документе (c учетом НДС).
    /// </summary>
    public Money PriceVAT
    {
      get 
      { 
          return _PriceVAT; 
      }
      set 
      {
        try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            _PriceVAT = value;
            // The net price is the gross price minus its tax part at the effective rate, so with
            // VAT off both prices come from the same value.
            _Price = _PriceVAT - _PriceVAT.GetInTax(TaxGrpRate);
            // Both sums follow from the current quantity.
            _Sum     = PackQuantity * _Price;
            _SumVAT  = PackQuantity * _PriceVAT;
            SetChanged();
            RecalculateSum();
	} 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }

      }
    }
    
    /// <summary>
    /// Сумма по данной позиции документа (без учета НДС).
    /// </summary>
    public Money Sum
    {
      get {return _Sum;}
      set 
      {
        try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            // Потому что количество рассчитывается по этой сумме,
            // а типа Quantity должен быть != EMPTY
            if (PackQuantity.IsEmpty && value.Amount != 0)
            {
	        throw new DocumentException(CultureStrings.QuantityIsEmpty);
            }
            if (value.Amount != 0)
            {
                _Sum = value;
                // The VAT sum is derived from the net sum and the effective rate; for example, a
                // sum of 30 over quantity 3 then gives a net price of 10.
                _SumVAT = _Sum + TaxGrpRate;
                _Price = _Sum / PackQuantity;
                _PriceVAT = _SumVAT / PackQuantity;
            }
            else
            {
                // A zero sum clears both prices and both sums, while the quantity is kept.
                _Price = new Money(0);
                _PriceVAT = new Money(0);
                _Sum = new Money(0);
                _SumVAT = new Money(0);
            }
            SetChanged();
            RecalculateSum();
	} 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }

      }
    }

    /// <summary>
    /// Сумма по данной позиции документа (c учетом НДС).
    /// </summary>
    public Money SumVAT
    {
      get {return _SumVAT;}
      set 
      {
        try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            // The same empty quantity rule as Sum applies, since prices are derived by division.
            if (PackQuantity.IsEmpty && value.Amount != 0)
            {
	        throw new DocumentException(CultureStrings.QuantityIsEmpty);
            }
            if (value.Amount != 0)
            {
                _SumVAT = value;
                // Mirrors the PriceVAT setter: the net sum is the gross sum minus its tax part,
                // and both prices are the sums divided by the quantity.
                _Sum = _SumVAT - value.GetInTax(TaxGrpRate);
                _Price = _Sum / PackQuantity;
                _PriceVAT = _SumVAT / PackQuantity;
            }
            else
            {
                // A zero VAT sum clears both prices and both sums, as in the Sum setter.
                _Price = new Money(0);
                _PriceVAT = new Money(0);
                _Sum = new Money(0);
                _SumVAT = new Money(0);

            }
            SetChanged();
            RecalculateSum();
	} 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
          Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
          throw;
        }
      }
    }

    /// <summary>
    /// Скидка по данной позиции документа.
    /// </summary>
    public Money Discount
    {
      get {return _Discount;}
      set 
      {
        try
        {
            Document.DemandModifyPermission();
	        CheckModifiable();
            // Prices and sums are left as they are; the discount is applied only in SumTotal,
            // SumTotalVAT and the document recalculation.
            _Discount = value;
            SetChanged();
            RecalculateSum();
	} 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }

      }
    }

    /// <summary>
    /// Суммарное значение позиции документа (без учета НДС, с учетом скидки).
    /// </summary>
    public Money SumTotal
    {
      // Uses the effective rate, so with VAT off the whole discount comes off the net sum.
      get {return CalculateSumTotal(Sum,Discount,TaxGrpRate);}
    }

    /// <summary>
    /// Суммарное значение позиции документа (c учетом НДС и скидки).
    /// </summary>
    public Money SumTotalVAT
    {
        // The whole discount comes off the VAT sum, so it is treated as a gross amount here.
        get { return (SumVAT - Discount); }
    }

    /// <summary>
    /// Штриход товара, введенный пользователем (если был введен).
    /// </summary>
    public string Barcode
    {
      get {return _Barcode;}
      set 
      {
        try
        {
            Document.DemandModifyPermission();
            CheckModifiable();
            // Unlike most setters, this one calls neither SetChanged nor RecalculateSum.
            _Barcode = value;
            if (IsUnknown)
            {
                // For an unknown item a barcode replaces any art code, keeping the two exclusive.
                artCode = DocumentHelper.UnknownID;
            }
        } 
        catch (PermissionException e)
        {
            Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                 Document.Session.CurUser.UserID));
            throw;
        }
        catch (Exception e)
        {
            Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
            throw;
        }

      }
    }

    #endregion

    #region Свойства и методы, использующие конфигурационные свойства документа.
    /// <summary>
    /// True, 
    /// если задано проверять разницу между фактическим и ожидаемым количествами 
    /// и разница выходит за установленный диапазон.
    /// </summary>
    public bool HasQuantityDifference
    {
      get 
      { 
        // When the document does not implement IQuantityDifferenceSupport this returns false, so
        // the zero bounds below are never used for such a document.
        if (CheckQuantityDifference == false) return false;
        // A positive difference means the expected quantity is larger than the actual one (a
        // shortage). It is compared with the Hi (shortage) bounds first, then negated and compared
        // with the Low (surplus) bounds.
        int diff = PackExpectedQuantity.Amount - PackQuantity.Amount;
        // Integer quantities use the whole-count bound and other types the partial bound; for
        // example, expected 10, actual 7 and a Hi bound of 2 give a difference of 3, which is
        // reported.
        if (PackDType == Quantity.QuantityTypes.Integer)
        {
          if (diff > HiDifferenceBound)
          {
            return true;
          }
        } 
        else
        {
          if (diff > HiPartialDifferenceBound) 
          {
            return true;
          }
        }
        // Negating turns a surplus into a positive value; expected 10 and actual 13 give 3, which
        // is then compared with the Low bound.
        diff = - diff;
        if (PackDType == Quantity.QuantityTypes.Integer)
        {
          if (diff > LowDifferenceBound)
          {
            return true;
          }
        } 
        else
        {
          if (diff > LowPartialDifferenceBound) 
          {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Задает предельное кол-во излишка в поле кол-ва.
    /// </summary>
    private int LowDifferenceBound
    {
      get 
      {
	          // Each bound is read afresh from the document; a document without the interface
	          // gives 0.
	          IQuantityDifferenceSupport support = Document as IQuantityDifferenceSupport;
	          if (support == null) return 0;
	          return support.LowDifferenceBound;
      }
    }

    /// <summary>
    /// Задает предельное кол-во излишка в весовом поле кол-ва.
    /// </summary>
    private int LowPartialDifferenceBound
    {
      get 
      {
	          IQuantityDifferenceSupport support = Document as IQuantityDifferenceSupport;
	          if (support == null) return 0;
	          return support.LowPartialDifferenceBound;
      }
    }
      
    /// <summary>
    /// Задает предельное кол-во недостачи в поле кол-ва.
    /// </summary>
    private int HiDifferenceBound
    {
      get 
      {
	          IQuantityDifferenceSupport support = Document as IQuantityDifferenceSupport;
	          if (support == null) return 0;
	          return support.HiDifferenceBound;
      }
    }

    /// <summary>
    /// Задает предельное кол-во недостачи в весовом поле кол-ва.
    /// </summary>
    private int HiPartialDifferenceBound
    {
      get 
      {
	          IQuantityDifferenceSupport support = Document as IQuantityDifferenceSupport;
	          if (support == null) return 0;
	          return support.HiPartialDifferenceBound;
      }
    }

    /// <summary>
    /// Нужно ли проверять разницу между фактическим и ожидаемым количествами .
    /// </summary>
    private bool CheckQuantityDifference
    {
      get 
      {
	          IQuantityDifferenceSupport support = Document as IQuantityDifferenceSupport;
	          if (support == null) return false;
	          return support.CheckQuantityDifference;
      }
    }
      #endregion

      #region Проверки входных параметров конструкторов
      /// <summary>
      /// Rejects a row missing any column the constructor reads without a null check, before any
      /// field is touched.
      /// </summary>
      private static void CheckRow(DocumentDataSet.LOCALDOCITEMSRow row)
      {
          if (row.IsARTIDNull())
          {
              throw new MPException(CultureStrings.ArtIDIsNull);
          }
          if (row.IsARTCODENull())
          {
              throw new MPException(CultureStrings.ArtCodeIsNull);
          }
          if (row.IsPACKIDNull())
          {
              throw new MPException(CultureStrings.PackIDIsNull);
          }
          if (row.IsPACKDTYPENull())
          {
              throw new MPException(CultureStrings.PackDTypeIsNull);
          }
          // The mask is required only for Float packs; other types may keep the default None.
          if (row.IsQUANTMASKNull() && TypeConverter.ToQuantityTypes(row.PACKDTYPE) == Quantity.QuantityTypes.Float)
          {
              throw new MPException(CultureStrings.QuantMaskIsNull);
          }
          if (row.IsUNITIDNull())
          {
              throw new MPException(CultureStrings.UnitIDIsNull);
          }
          if (row.IsTAXGRPRATENull())
          {
              throw new MPException(CultureStrings.TaxGrpRateIsNull);
          }
      }
      #endregion
      #region Support
      private void SetPack(Pack pack)
      {
          // The modifiable check and the change notification come before the comparison, so even
          // setting the same pack marks the document changed.
          CheckModifiable();
          SetChanged();
          // If any identity value differs, old quantities and money no longer fit the new type or
          // tax basis, so quantities reset to zero in the new type and all money clears.
          if ((_PackID != pack.PackID)
              || (packDType != pack.PackDType)
              || (quantMask != pack.QuantMask)
              || (_UnitID != pack.Unit.UnitID)
              || (taxGrpRate != pack.Art.TaxGrp.TaxGrpRate))
          {
              _PackID = pack.PackID;
              quantMask = pack.QuantMask;
              packDType = pack.PackDType;
              _UnitID = pack.Unit.UnitID;
              taxGrpRate = pack.Art.TaxGrp.TaxGrpRate;
              _PackQuantity = new Quantity(0, packDType, quantMask);
              _PackExpectedQuantity = new Quantity(0, packDType, quantMask);
              _Price = new Money();
              _PriceVAT = new Money();
              _Sum = new Money();
              _SumVAT = new Money();
              _Discount = new Money();
          }
          // Descriptive data is refreshed in both cases, so names follow the pack even when the
          // amounts are kept.
          artID = pack.Art.ArtID;
          artName = pack.Art.ArtAnyName;
          packName = pack.PackName;
          artCode = pack.Art.ArtCode;
          unitName = pack.Unit.UnitName;
          _PackQuantity.UnitName = pack.Unit.UnitName;
          _Barcode = ""; //Новую упоковку нельзя вводить к старому штрихкоду
      }

      /// <summary>
      /// Переносит строку  с данными о позиции документа в объект DataRow.
      /// </summary>
      internal void SetRowData(DocumentDataSet.LOCALDOCITEMSRow row)
      {
          // Copies every field to the row; the unit name is taken from the quantity, and the rate
          // is the stored one rather than the VAT-gated TaxGrpRate.
          row.DOCID = Document.DocID;
          row.DOCITEMNUM = this.DocItemNum;
          row.ARTID = artID;
          row.ARTCODE = artCode;
          row.PACKID = _PackID;
          row.ARTNAME = artName;
          row.PACKNAME = packName;
          row.QUANTMASK = (int)quantMask;
          row.PACKDTYPE = (int)packDType;
          row.UNITID = _UnitID;
          row.UNITNAME = _PackQuantity.UnitName;
          // Written as an int, matching the uint cast when the row is loaded.
          row.TAXGRPRATE = (int)taxGrpRate.Amount;
          row.QUANTITY = _PackQuantity.Amount;
          row.PRICE = _Price.DecimalAmount;
          row.PRICEVAT = _PriceVAT.DecimalAmount;
          row.ITEMSUM = _Sum.DecimalAmount;
          row.ITEMSUMVAT = _SumVAT.DecimalAmount;
          row.BARCODE = _Barcode;
          row.DISCSUM = _Discount.DecimalAmount;
          row.EXPECTEDQUANTITY = _PackExpectedQuantity.Amount;
      }

      /// <summary>
      /// Запускает перерасчет суммы по позиции документа.
      /// </summary>
      internal void RecalculateItemSum(bool recalculateDocSum)
      {
          // Reapplies the current net price so that PriceVAT and both sums follow the current rate
          // and quantity, for instance after the document's VAT setting changes.
          try
          {
              Document.DemandModifyPermission();
              CheckModifiable();
              SetLocalPrice(_Price);
              SetChanged();
              // Passing false updates only this item and leaves the document total to the caller.
              if (recalculateDocSum)
              {
                  RecalculateSum();
              }
          }
          catch (PermissionException e)
          {
              Log.Write(e, Log.MessageType.FatalError, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItem,
                   Document.Session.CurUser.UserID));
              throw;
          }
          catch (Exception e)
          {
              Log.Write(e, MPLogInfoHolder.GetLogInfo(LogEventCodes.DocManager.GoodItemError, Document.Session.CurUser.UserID));
              throw;
          }
      }
      

    private void RecalculateSum() 
    {
      // While RaiseDocumentEvents is false none of these three helpers reaches the document, so
      // there is no recalculation, no change mark and no modifiable check.
      if (!RaiseDocumentEvents) return;
      Document.RecalculateSum();
    }

    private void SetChanged() 
    {
      if (!RaiseDocumentEvents) return;
      Document.SetChanged();
    }

    private void CheckModifiable() 
    {
      if (!RaiseDocumentEvents) return;
      Document.CheckModifiable();
    }

    /// <summary>
    /// Performs no permission or modifiable checks; its callers do those first.
    /// </summary>
    private void SetLocalPrice(Money price)
    {

      _Price = price;
      // The VAT price comes from the net price and the effective rate, and both sums are the
      // quantity times the matching price.
      _PriceVAT = price + TaxGrpRate;
      _Sum      = PackQuantity * price;
      _SumVAT   = PackQuantity * _PriceVAT;

    }
      #endregion
      
  }
}
