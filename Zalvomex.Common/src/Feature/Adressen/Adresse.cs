namespace Zalvomex.Common.Feature.Adressen
{
    /// <summary>
    /// Reference to one address: its Id as text and the type that says where it is loaded from.
    /// </summary>
    public class Adresse
    {
        public enum AdressenEntityType
        {
            Beratung,
            Mietstation,
            ServiceStuetzpunkt,
            Stuetzpunkthaendler
        }

        public string Id { get; set; }

        public AdressenEntityType EntityType { get; set; }
    }
}
