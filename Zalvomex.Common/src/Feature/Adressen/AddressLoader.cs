/*
 * Loads the details of one address entry according to its entity type. It fetches the matching
 * record from an AddressService or from a local JSON store, renders it to HTML through a
 * type-specific template, and collects its non-empty phone numbers. Callers call Load and then
 * read Html, PhoneNumbers and the two navigation strings from the same instance. The per-type
 * loaders overwrite these only when they succeed. Each loader parses the string Id as the key its
 * source needs: an int for Beratung and a Guid for the other types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Zalvomex.Common.Infrastructure;


namespace Zalvomex.Common.Feature.Adressen
{
    public class AddressLoader
    {
        /// <summary>
        /// Rendered markup of the last successful load. It starts empty and keeps its previous
        /// value when a later load returns false.
        /// </summary>
        public string Html { get; set; } = "";
        /// <summary>
        /// Replaced, not appended to, on each successful load. After a load it holds only entries
        /// that are neither null nor empty.
        /// </summary>
        public IList<string> PhoneNumbers = new List<string>();

        /// <summary>
        /// Set only by the Mietstation, ServiceStuetzpunkt and Stuetzpunkthaendler loaders. A
        /// Beratung load leaves both navigation strings as they were.
        /// </summary>
        public string StreetForNavigation { get; set; } = "";
        /// <summary>
        /// Built as the postal code, a space, then the town, so Plz "12345" and Ort "Musterstadt"
        /// give "12345 Musterstadt".
        /// </summary>
        public string CityForNavigation { get; set; } = "";

        /// <summary>
        /// Returns true only when the record was found and the output properties were set. An
        /// entity type not handled by the switch leaves result false and changes nothing.
        /// </summary>
        public async Task<bool> Load(Adresse address)
        {
            //Html, PhoneNumbers
            var result = false;


            switch (address.EntityType)
            {
                case Adresse.AdressenEntityType.Beratung:
                    {
                        result = await LoadBeratung(address);
                        break;
                    }

                case Adresse.AdressenEntityType.Mietstation:
                    {
                        result = await LoadMietstation(address);
                        break;
                    }

                case Adresse.AdressenEntityType.ServiceStuetzpunkt:
                    {
                        // Only the Id is passed here, so this loader checks for a null or empty Id
                        // itself rather than for a null address.
                        result = await LoadServiceStuetzpunkt(address.Id);
                        break;
                    }

                case Adresse.AdressenEntityType.Stuetzpunkthaendler:
                    {
                        result = await LoadStuetzpunkthaendler(address);
                        break;
                    }
            }

            return result;


        }//function


        //
        // Beratung
        //
        private async Task<bool> LoadBeratung(Adresse address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            var service = new AddressService();

            int id;

            // A non-numeric Id returns false without calling the service.
            if (int.TryParse(address.Id, out id))
            {

                Beratung partner = await service.GetBeratungAsync(id);

                if (partner != null)
                {
                    var partnerTemplate = new BeratungTemplate { Model = partner };
                    Html = partnerTemplate.GenerateString();
                    PhoneNumbers = GetPhoneNumbersFromBeratung(partner);
                    return true;
                }
                

            }



            return false;
        }


        private IList<string> GetPhoneNumbersFromBeratung(Beratung partner)
        {
            // The numbers come out in the order mobile, phone, business phone, with blanks
            // removed. Reading them needs a non-null Mitarbeiter.
            var phoneNumbers = new List<string> { partner.Mitarbeiter.Mobil, partner.Mitarbeiter.Telefon, partner.Mitarbeiter.TelefonGeschaeftlich };
            return CleanList(phoneNumbers);
        }



        
        private async Task<bool> LoadMietstation(Adresse address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            var service = new AddressService();

            Guid id;

            if (Guid.TryParse(address.Id, out id))
            {
                var partner = await service.GetMietstationAsync(id);

                if (partner != null)
                {
                    var partnerTemplate = new MietstationTemplate { Model = partner };
                    Html = partnerTemplate.GenerateString();
                    PhoneNumbers = GetPhoneNumbersFromMietstation(partner);
                    StreetForNavigation = partner.Strasse;
                    CityForNavigation = $"{partner.Plz} {partner.Ort}";
                    return true;
                }
                

            }

            return false;
        }


        private IList<string> GetPhoneNumbersFromMietstation(Mietstation partner)
        {
            // The representative's numbers come before the station's own, and a number present in
            // both appears twice.
            var phoneNumbers = new List<string> { partner.FirmenVertreter.Mobil, partner.FirmenVertreter.Telefon, partner.Mobil, partner.Telefon };
            return CleanList(phoneNumbers);
        }



        //
        // Service-Stuetzpunkte
        //
        private async Task<bool> LoadServiceStuetzpunkt(string punktId)
        {
            if (String.IsNullOrEmpty(punktId))
            {
                // Also thrown for an empty string, because String.IsNullOrEmpty treats both cases
                // alike.
                throw new ArgumentNullException("punktId");
            }

            Guid ssId;

            if (Guid.TryParse(punktId, out ssId))
            {

                // The whole store file is read on every call, and the first entry whose Guid
                // matches is used.
                var store = new ServiceStuetzpunktStore("servicestuetzpunkt.json");
                var stuetzpunkte = await store.LoadAsync();

                var partner = stuetzpunkte.FirstOrDefault(ss => ss.Id == ssId);

                if (partner != null)
                {
                    var partnerTemplate = new ServiceStuetzpunktTemplate { Model = partner };
                    Html = partnerTemplate.GenerateString();
                    PhoneNumbers = GetPhoneNumbersFromServiceStuetzpunkt(partner);
                    StreetForNavigation = partner.Strasse;
                    CityForNavigation = $"{partner.Plz} {partner.Ort}";

                    return true;
                }
            }

            return false;
        }


        private IList<string> GetPhoneNumbersFromServiceStuetzpunkt(ServiceStuetzpunkt partner)
        {
            var phoneNumbers = new List<string> { partner.Mobil, partner.Telefon };
            return CleanList(phoneNumbers);
        }

        //
        // Stuetzpunkthaendler
        //
        private async Task<bool> LoadStuetzpunkthaendler(Adresse address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            var service = new AddressService();

            Guid id;

            if (Guid.TryParse(address.Id, out id))
            {
                var partner = await service.GetStuetzpunkthaendlerAsync(id);

                if (partner != null)
                {
                    var partnerTemplate = new StuetzpunkthaendlerTemplate { Model = partner };
                    Html = partnerTemplate.GenerateString();
                    PhoneNumbers = GetPhoneNumbersFromStuetzpunkthaendler(partner);
                    StreetForNavigation = partner.Strasse;
                    CityForNavigation = $"{partner.Plz} {partner.Ort}";
                    return true;
                }
                

            }

            return false;
        }


        private IList<string> GetPhoneNumbersFromStuetzpunkthaendler(Stuetzpunkthaendler partner)
        {
            var phoneNumbers = new List<string> { partner.FirmenVertreter.Mobil, partner.FirmenVertreter.Telefon, partner.Mobil, partner.Telefon };
            return CleanList(phoneNumbers);
        }


        //
        // Helper
        //

        /// <summary>
        /// Removes empty entries from the given list.
        /// </summary>
        private IList<string> CleanList(IList<string> dirty)
        {
            // Builds a new list, so the input list is not modified. A list of only blanks yields
            // an empty list.
            return dirty.Where(c => !string.IsNullOrEmpty(c)).ToList();
        }
    }
}
