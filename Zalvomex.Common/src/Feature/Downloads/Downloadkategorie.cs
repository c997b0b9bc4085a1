using System;
using Newtonsoft.Json;

namespace Zalvomex.Common.Feature.Downloads
{
    /// <summary>
    /// Stored in categories.json. ReadCategories orders by SortOrder, and IsUpToDate compares only
    /// Id.
    /// </summary>
    public class Downloadkategorie
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public Guid Id { get; set; }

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


        public override string ToString()
        {
            return string.Format("[Downloadkategorie: Id={0}, Name={1}]", Id, Name);
        }
    }
}
