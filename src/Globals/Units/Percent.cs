using System;

namespace QuaneRen.Globals.Units
{
    /// <summary>
    /// A whole percent rate (e.g. a VAT rate of 20).
    /// </summary>
    public struct Percent
    {
        private readonly uint amount;

        /// <summary>Creates a rate of <paramref name="amount"/> percent.</summary>
        public Percent(uint amount)
        {
            this.amount = amount;
        }

        /// <summary>The rate in whole percent.</summary>
        public uint Amount { get { return amount; } }

        public static bool operator ==(Percent a, Percent b) { return a.amount == b.amount; }

        public static bool operator !=(Percent a, Percent b) { return a.amount != b.amount; }

        public override bool Equals(object obj)
        {
            return (obj is Percent) && ((Percent)obj).amount == amount;
        }

        public override int GetHashCode()
        {
            return amount.GetHashCode();
        }
    }
}
