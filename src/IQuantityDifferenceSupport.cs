namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A goods document whose items compare the actual quantity with the expected one
    /// (GoodItem.HasQuantityDifference). The "Low" bounds limit the surplus (actual minus
    /// expected), the "Hi" bounds limit the shortage (expected minus actual); the plain bounds
    /// apply to whole-unit packs, the partial bounds to other packs (in the stored amount, i.e.
    /// thousandths of a weight quantity).
    /// A difference above its bound counts; with every bound 0 any difference counts.
    /// </summary>
    public interface IQuantityDifferenceSupport
    {
        /// <summary>
        /// True when the items check the difference at all.
        /// </summary>
        bool CheckQuantityDifference { get; }

        /// <summary>
        /// Largest allowed (actual - expected) of a whole-unit quantity.
        /// </summary>
        int LowDifferenceBound { get; }

        /// <summary>
        /// Largest allowed (actual - expected) of a partial (weight) quantity.
        /// </summary>
        int LowPartialDifferenceBound { get; }

        /// <summary>
        /// Largest allowed (expected - actual) of a whole-unit quantity.
        /// </summary>
        int HiDifferenceBound { get; }

        /// <summary>
        /// Largest allowed (expected - actual) of a partial (weight) quantity.
        /// </summary>
        int HiPartialDifferenceBound { get; }
    }
}
