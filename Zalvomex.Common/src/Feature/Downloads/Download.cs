using System;
using Newtonsoft.Json;

namespace Zalvomex.Common.Feature.Downloads
{
    /// <summary>
    /// One entry of the download list, stored in downloads.json: either a PDF document or an
    /// external link.
    /// </summary>
    public class Download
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
        /// Gets or sets the KategorieId.
        /// </summary>
        /// <value>The KategorieId.</value>
        public Guid KategorieId { get; set; }

        /// <summary>
        /// Gets or sets the GroesseInKb.
        /// </summary>
        /// <value>The GroesseInKb.</value>
        public int GroesseInKb { get; set; }

        /// <summary>
        /// Gets or sets the Geschuetzt.
        /// </summary>
        /// <value>The Geschuetzt.</value>
        public bool Geschuetzt { get; set; }

        /// <summary>
        /// Gets or sets the Typ.
        /// </summary>
        /// <value>The Typ.</value>
        public string Typ { get; set; }

        /// <summary>
        /// Gets or sets the DokumentId.
        /// </summary>
        /// <value>The DokumentId.</value>
        public Guid? DokumentId { get; set; }

        /// <summary>
        /// Gets or sets the Link.
        /// </summary>
        /// <value>The Link.</value>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the Aktualisierungsdatum.
        /// </summary>
        /// <value>The Aktualisierungsdatum.</value>
        public DateTime Aktualisierungsdatum { get; set; }

        /// <summary>
        /// Derived from Typ, so it is not written to the JSON store.
        /// </summary>
        [JsonIgnore]
        public bool IsDocument
        {
            // True only for the MIME type "application/pdf" in any letter case; a null Typ gives
            // false.
            get { return string.Compare(Typ, "application/pdf", StringComparison.OrdinalIgnoreCase) == 0; }
        }

        [JsonIgnore]
        public bool IsLink
        {
            // A link has no Typ but a non-empty Link. An entry with both set is neither a document
            // nor a link unless Typ is the PDF type.
            get { return String.IsNullOrEmpty(Typ) && !String.IsNullOrEmpty(Link); }
        }

        public override string ToString()
        {
            return string.Format("[Download: Id={0}, Name={1}, KategorieId={2}, GroesseInKb={3}, Geschuetzt={4}, Typ={5}, DokumentId={6}, Link={7}, Aktualisierungsdatum={8}, IsDocument={9}, IsLink={10}]", Id, Name, KategorieId, GroesseInKb, Geschuetzt, Typ, DokumentId, Link, Aktualisierungsdatum, IsDocument, IsLink);
        }

    }
}
