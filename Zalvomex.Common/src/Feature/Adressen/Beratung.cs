/*
 * Unlike the Standort types, whose Id is a Guid, this Id is an int.
 */
namespace Zalvomex.Common.Feature.Adressen
{
    public class Beratung
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Ansprechpartner Mitarbeiter { get; set; }
    }
}
