using System;
using System.Globalization;

namespace QuaneRen.Globals.Units
{
    /// <summary>
    /// An amount of money over a <see cref="decimal"/>; no rounding is applied.
    /// </summary>
    public struct Money
    {
        private readonly decimal amount;

        /// <summary>Creates the given amount.</summary>
        public Money(decimal amount)
        {
            this.amount = amount;
        }

        /// <summary>The amount.</summary>
        public decimal Amount { get { return amount; } }

        /// <summary>The amount (same as <see cref="Amount"/>).</summary>
        public decimal DecimalAmount { get { return amount; } }

        /// <summary>The VAT share at rate <paramref name="rate"/> inside this gross amount: x * r / (100 + r).</summary>
        public Money GetInTax(Percent rate)
        {
            return new Money(amount * rate.Amount / (100m + rate.Amount));
        }

        public static Money operator +(Money a, Money b) { return new Money(a.amount + b.amount); }

        public static Money operator -(Money a, Money b) { return new Money(a.amount - b.amount); }

        /// <summary>Adds VAT at rate <paramref name="rate"/>: x * (100 + r) / 100.</summary>
        public static Money operator +(Money a, Percent rate)
        {
            return new Money(a.amount * (100m + rate.Amount) / 100m);
        }

        /// <summary>Price per unit: the money divided by the quantity's value in units.</summary>
        public static Money operator /(Money a, Quantity q)
        {
            return new Money(a.amount / q.Value);
        }

        public override string ToString()
        {
            return amount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
