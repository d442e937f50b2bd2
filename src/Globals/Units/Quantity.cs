using System;
using System.Globalization;
using QuaneRen.MP2003.Documents;

namespace QuaneRen.Globals.Units
{
    /// <summary>
    /// A pack quantity. <see cref="Amount"/> is stored in the smallest unit: whole pieces for
    /// <see cref="QuantityTypes.Integer"/>, thousandths for <see cref="QuantityTypes.Float"/>.
    /// <see cref="PartialTypes"/> is only the number of digits shown after the point.
    /// </summary>
    public struct Quantity
    {
        /// <summary>How a quantity is counted.</summary>
        public enum QuantityTypes
        {
            Integer = 1,
            Float = 2
        }

        /// <summary>Digits shown after the point.</summary>
        public enum PartialTypes
        {
            None = 0,
            One = 1,
            Two = 2,
            Three = 3
        }

        private const decimal FloatScale = 1000m;

        private readonly int amount;
        private readonly QuantityTypes quantityType;
        private readonly PartialTypes partialType;

        /// <summary>Creates a quantity from the stored amount (pieces or thousandths).</summary>
        public Quantity(int amount, QuantityTypes quantityType, PartialTypes partialType)
        {
            this.amount = amount;
            this.quantityType = quantityType;
            this.partialType = partialType;
            UnitName = null;
        }

        /// <summary>Creates a quantity from a value in units (rounded to the stored amount).</summary>
        public Quantity(decimal valueInUnits, QuantityTypes quantityType, PartialTypes partialType)
            : this(ToAmount(valueInUnits, quantityType), quantityType, partialType)
        {
        }

        /// <summary>The stored amount: pieces for Integer, thousandths for Float.</summary>
        public int Amount { get { return amount; } }

        /// <summary>Name of the unit (display only).</summary>
        public string UnitName { get; set; }

        /// <summary>True when the amount is 0.</summary>
        public bool IsEmpty { get { return amount == 0; } }

        /// <summary>The value in units.</summary>
        internal decimal Value
        {
            get { return quantityType == QuantityTypes.Float ? amount / FloatScale : amount; }
        }

        /// <summary>True when both quantities have the same type and mask.</summary>
        public bool IsSimilar(Quantity other)
        {
            return quantityType == other.quantityType && partialType == other.partialType;
        }

        public static Quantity operator +(Quantity a, Quantity b)
        {
            CheckSimilar(a, b);
            return new Quantity(checked(a.amount + b.amount), a.quantityType, a.partialType) { UnitName = a.UnitName };
        }

        public static Quantity operator -(Quantity a, Quantity b)
        {
            CheckSimilar(a, b);
            return new Quantity(checked(a.amount - b.amount), a.quantityType, a.partialType) { UnitName = a.UnitName };
        }

        /// <summary>Scales the stored amount by <paramref name="n"/>.</summary>
        public static Quantity operator *(Quantity q, int n)
        {
            return new Quantity(checked(q.amount * n), q.quantityType, q.partialType) { UnitName = q.UnitName };
        }

        /// <summary>The value in units times the price.</summary>
        public static Money operator *(Quantity q, Money price)
        {
            return new Money(q.Value * price.Amount);
        }

        /// <summary>The value in units, with as many digits after the point as the mask gives.</summary>
        public override string ToString()
        {
            if (quantityType == QuantityTypes.Float)
                return Value.ToString("F" + (int)partialType, CultureInfo.InvariantCulture);
            return amount.ToString(CultureInfo.InvariantCulture);
        }

        private static int ToAmount(decimal valueInUnits, QuantityTypes quantityType)
        {
            decimal scaled = quantityType == QuantityTypes.Float ? valueInUnits * FloatScale : valueInUnits;
            return decimal.ToInt32(Math.Round(scaled, MidpointRounding.AwayFromZero));
        }

        private static void CheckSimilar(Quantity a, Quantity b)
        {
            if (!a.IsSimilar(b))
                throw new ArgumentException(CultureStrings.InvalidQuantityType);
        }
    }
}
