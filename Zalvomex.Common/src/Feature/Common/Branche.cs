namespace Zalvomex.Common.Feature.Common
{
    /// <summary>
    /// Plain data object with an int Id. Nothing here sorts by SortOrder, so callers must.
    /// </summary>
    public class Branche
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        /// <value>The Name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the SortOrder.
        /// </summary>
        /// <value>The SortOrder.</value>
        public int SortOrder { get; set; }
    }
}
