/*
 * Mietstation and Stuetzpunkthaendler each add a FirmenVertreter, while ServiceStuetzpunkt adds
 * nothing. The Guid Id is the value that AddressService puts into its request paths.
 */
using System;

namespace Zalvomex.Common.Feature.Adressen
{
    /// <summary>
    /// The fields that Mietstation, ServiceStuetzpunkt and Stuetzpunkthaendler share.
    /// </summary>
    public abstract class Standort
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
        public string Telefon { get; set; }
        public string Mobil { get; set; }
    }

    public class Mietstation : Standort
    {
        public Ansprechpartner FirmenVertreter { get; set; }
    }

    public class Stuetzpunkthaendler : Standort
    {
        public Ansprechpartner FirmenVertreter { get; set; }
    }

    /// <summary>
    /// AddressService has no method for this type; ServiceStuetzpunktStore reads it from its JSON
    /// file.
    /// </summary>
    public class ServiceStuetzpunkt : Standort
    {
    }
}
