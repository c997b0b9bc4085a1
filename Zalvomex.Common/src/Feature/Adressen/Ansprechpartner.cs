namespace Zalvomex.Common.Feature.Adressen
{
    /// <summary>
    /// Contact person: the Mitarbeiter of a Beratung, the FirmenVertreter of a location.
    /// </summary>
    public class Ansprechpartner
    {
        public string Name { get; set; }
        public string Mobil { get; set; }
        public string Telefon { get; set; }
        public string TelefonGeschaeftlich { get; set; }
    }
}
