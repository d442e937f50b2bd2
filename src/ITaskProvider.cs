namespace QuaneRen.MP2003.Documents.Domain
{
    /// <summary>
    /// A goods document that hands out tasks (e.g. an expenditure): tasks are created for it and
    /// their results are imported back into it.
    /// </summary>
    public interface ITaskProvider
    {
        /// <summary>
        /// The document the tasks belong to.
        /// </summary>
        GoodDocument Document { get; }
    }
}
