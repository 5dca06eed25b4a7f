/*
 * Holds the service and partner labels for one store in seven separate string lists. The
 * parameterless constructor leaves all seven lists empty, and the detail view model fills four of
 * them from the store info feed for stores whose name lacks "Markthalle". The location constructor
 * fills only the three Markthalle lists, using fixed German text chosen by an exact location name.
 * Callers test each list's Count to decide whether its section is available, so an empty list
 * hides a section rather than signalling an error.
 */
using System.Collections.Generic;

namespace DravaVo.Features.StoreDetail.Models
{
    public class StoreInformationServices
    {
        /// <summary>
        /// Filled only by the view model, from store info entries whose type title is "food". The
        /// location constructor never touches this list or the other three non-Markthalle lists.
        /// </summary>
        public List<string> FoodServices { get; set; }
        public List<string> OtherServices { get; set; }
        public List<string> FoodPartners { get; set; }
        public List<string> OtherPartners { get; set; }
        public List<string> MarkthalleInStore { get; set; }
        public List<string> MarkthalleServicesAndStores { get; set; }
        public List<string> MarkthalleForFamilies { get; set; }

        /// <summary>
        /// Creating every list up front keeps all seven properties non-null, so callers can read
        /// Count or call Add without null checks.
        /// </summary>
        public StoreInformationServices()
        {
            FoodServices = new List<string>();
            OtherServices = new List<string>();
            FoodPartners = new List<string>();
            OtherPartners = new List<string>();
            MarkthalleInStore = new List<string>();
            MarkthalleServicesAndStores = new List<string>();
            MarkthalleForFamilies = new List<string>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the lists exist before the Add calls below.
        /// The match is an exact, case-sensitive string comparison. Any other spelling or an
        /// unknown location leaves all lists empty, and a null location throws a
        /// NullReferenceException on the first Equals call.
        /// </summary>
        public StoreInformationServices(string location) : this()
        {
            if (location.Equals("Krefeld"))
            {
                // This branch yields 13 in-store entries, 12 service and store entries and 6
                // family entries, so all three Markthalle sections come out available.
                MarkthalleInStore.Add("Schuh-Shop");
                MarkthalleInStore.Add("Service-Center & Abholpunkt für Online-Bestellungen");
                MarkthalleInStore.Add("kostenloses WLAN");
                MarkthalleInStore.Add("Geschenkkorbservice");
                MarkthalleInStore.Add("Bankautomat");
                MarkthalleInStore.Add("Alle Gerichte aus der Marktküche vor Ort genießen oder zum Mitnehmen.");
                MarkthalleInStore.Add("Bushaltestelle");
                MarkthalleInStore.Add("E-Bike-Ladestation");
                MarkthalleInStore.Add("Fischmarkt");
                MarkthalleInStore.Add("Hausbäckerei");
                MarkthalleInStore.Add("Meistermetzger");
                MarkthalleInStore.Add("Sushi");
                MarkthalleInStore.Add("Lebensmittelshop");

                MarkthalleServicesAndStores.Add("Apotheke");
                MarkthalleServicesAndStores.Add("Foto / Optik");
                MarkthalleServicesAndStores.Add("Fotoautomaten");
                MarkthalleServicesAndStores.Add("Friseur");
                MarkthalleServicesAndStores.Add("Geldautomat");
                MarkthalleServicesAndStores.Add("Lotto / Toto");
                MarkthalleServicesAndStores.Add("Packstation");
                MarkthalleServicesAndStores.Add("Schuhreparatur / Schlüsseldienst / Gravuren");
                MarkthalleServicesAndStores.Add("Tankstelle");
                MarkthalleServicesAndStores.Add("Textil / Mode");
                MarkthalleServicesAndStores.Add("Textilreinigung");
                MarkthalleServicesAndStores.Add("Waschstraße");

                MarkthalleForFamilies.Add("familienfreundliche Parkplätze nahe am Markt");
                MarkthalleForFamilies.Add("Einkaufswagen für Kinder");
                MarkthalleForFamilies.Add("Babywickelraum");
                MarkthalleForFamilies.Add("extra Gerichte für Kinder aus unserer Marktküche");
                MarkthalleForFamilies.Add("kostenloses Vorteilsprogramm „Meine Familie“");
                MarkthalleForFamilies.Add("große Baby- & Kleinkindabteilung");
            }
            else if (location.Equals("Braunschweig"))
            {
                // This branch adds no family entries. MarkthalleForFamilies therefore stays empty,
                // and its Count of 0 turns the view model's family availability flag off, while 9
                // in-store and 16 service entries are added.
                MarkthalleInStore.Add("Service-Center & Abholpunkt für Online-Bestellungen");
                MarkthalleInStore.Add("kostenloses WLAN");
                MarkthalleInStore.Add("Geschenkkorbservice");
                MarkthalleInStore.Add("Bankautomat");
                MarkthalleInStore.Add("Alle Gerichte aus der Marktküche vor Ort genießen oder zum Mitnehmen.");
                MarkthalleInStore.Add("Fischmarkt");
                MarkthalleInStore.Add("Hausbäckerei");
                MarkthalleInStore.Add("Meistermetzger");
                MarkthalleInStore.Add("Sushi");

                MarkthalleServicesAndStores.Add("Änderungsschneiderei");
                MarkthalleServicesAndStores.Add("Apotheke");
                MarkthalleServicesAndStores.Add("ausl. Feinkost / Salate");
                MarkthalleServicesAndStores.Add("Foto / Optik");
                MarkthalleServicesAndStores.Add("Fotoautomaten");
                MarkthalleServicesAndStores.Add("Friseur");
                MarkthalleServicesAndStores.Add("Geldautomat");
                MarkthalleServicesAndStores.Add("Kosmetik / Nagelstudio");
                MarkthalleServicesAndStores.Add("Lotto / Toto mit Post");
                MarkthalleServicesAndStores.Add("Pflanzen / Blumen");
                MarkthalleServicesAndStores.Add("Reisebüro");
                MarkthalleServicesAndStores.Add("Schuhreparatur / Schlüsseldienst / Gravuren");
                MarkthalleServicesAndStores.Add("Tankstelle");
                MarkthalleServicesAndStores.Add("Textil / Mode");
                MarkthalleServicesAndStores.Add("Textilreinigung");
                MarkthalleServicesAndStores.Add("Waschstraße");
            }
            else if (location.Equals("Aschaffenburg"))
            {
                // This branch yields 7 in-store, 6 service and 5 family entries. Its family list
                // matches the first branch without the last item.
                MarkthalleInStore.Add("Service-Center & Abholpunkt für Online-Bestellungen");
                MarkthalleInStore.Add("kostenloses WLAN");
                MarkthalleInStore.Add("Geschenkkorbservice");
                MarkthalleInStore.Add("Meistermetzger");
                MarkthalleInStore.Add("XL-Parkplätze");
                MarkthalleInStore.Add("Recycling-Box");
                MarkthalleInStore.Add("Leergutannahme");

                MarkthalleServicesAndStores.Add("ausl. Feinkost / Salate");
                MarkthalleServicesAndStores.Add("Fast Food / Imbiss");
                MarkthalleServicesAndStores.Add("Friseur");
                MarkthalleServicesAndStores.Add("Geldautomat");
                MarkthalleServicesAndStores.Add("Lotto / Toto mit Post");
                MarkthalleServicesAndStores.Add("Schuhreparatur / Schlüsseldienst / Gravuren");

                MarkthalleForFamilies.Add("familienfreundliche Parkplätze nahe am Markt");
                MarkthalleForFamilies.Add("Einkaufswagen für Kinder");
                MarkthalleForFamilies.Add("Babywickelraum");
                MarkthalleForFamilies.Add("extra Gerichte für Kinder aus unserer Marktküche");
                MarkthalleForFamilies.Add("kostenloses Vorteilsprogramm „Meine Familie“");
            }
            else if (location.Equals("Balingen"))
            {
                // This branch adds 9 in-store and 5 service entries and, like the second branch,
                // leaves the family list empty.
                MarkthalleInStore.Add("Service-Punkt");
                MarkthalleInStore.Add("Gasflaschentausch");
                MarkthalleInStore.Add("Online-Bestellservice");
                MarkthalleInStore.Add("Service-Center & Abholpunkt für Online-Bestellungen");
                MarkthalleInStore.Add("kostenloses WLAN");
                MarkthalleInStore.Add("Geschenkkorbservice");
                MarkthalleInStore.Add("Bankautomat");
                MarkthalleInStore.Add("Hausbäckerei");
                MarkthalleInStore.Add("Meistermetzger");

                MarkthalleServicesAndStores.Add("ausl. Feinkost / Salate");
                MarkthalleServicesAndStores.Add("Bäcker");
                MarkthalleServicesAndStores.Add("Geldautomat");
                MarkthalleServicesAndStores.Add("Lotto / Toto mit Post");
                MarkthalleServicesAndStores.Add("Tankstelle");
            }
        }
    }
}
