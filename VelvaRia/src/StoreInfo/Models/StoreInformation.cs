/*
 * Converts a StoreInfoService's store information into view models: a petrol station with its
 * priced fuels, plus lists of services and concessionaires, each carrying its type title in a
 * ServiceType. The copying constructors read their sources without null checks, so a null source,
 * list or value throws out of the constructor. Fuel prices are split into display parts by string
 * position.
 */
using Real.StoreInfo;
using Real.StoreInfo.Schemas;
using Real.StoreInfo.Schemas.Search;
using System;
using System.Collections.Generic;

namespace VelvaRia.StoreInfo.Models
{
    public class StoreInformation
    {
        public List<Service> Services { get; set; }
        public List<Concessionaire> Concessionaires { get; set; }
        public Petrolstation2 Petrolstation { get; set; }

        /// <summary>
        /// Creates both lists empty so they are never null and the copying constructor, which
        /// chains here, can add to them directly.
        /// </summary>
        public StoreInformation()
        {
            Services = new List<Service>();
            Concessionaires = new List<Concessionaire>();
        }

        public StoreInformation(StoreInfoService storeInfoService) : this()
        {
            Petrolstation = new Petrolstation2(storeInfoService.StoreInformation.Petrolstation);

            foreach (var s in storeInfoService.StoreInformation.Services)
            {
                this.Services.Add(new Service(s));
            }

            foreach (var c in storeInfoService.StoreInformation.Concessionaires)
            {
                this.Concessionaires.Add(new Concessionaire(c));
            }
        }
    }

    public class Service
    {
        public Uri Image { get; set; }
        public Uri ServiceImage { get; set; }
        public string Name { get; set; }
        public string ServiceTextDesktop { get; set; }
        public ServiceType Type { get; set; }

        public Service(Real.StoreInfo.Schemas.Service service)
        {
            Image = service.Image;
            ServiceImage = service.ServiceImage;
            Name = service.Name;
            ServiceTextDesktop = service.ServiceTextDesktop;
            Type = new ServiceType(service.Type);
        }
    }

    public class Concessionaire
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public ServiceType Type { get; set; }

        public Concessionaire(Real.StoreInfo.Schemas.Concessionaire concessionaire)
        {
            Title = concessionaire.Title;
            Image = concessionaire.Image;
            Type = new ServiceType(concessionaire.Type);
        }
    }

    public class ServiceType
    {
        public string Title { get; set; }

        public ServiceType(Real.StoreInfo.Schemas.ServiceType type)
        {
            Title = type.Title;
        }
    }

    /// <summary>
    /// Display form of one fuel price, with the comma inserted and the price split into the part
    /// before the last digit and the last digit.
    /// </summary>
    public class Fuel2
    {
        public string Name { get; set; }
        public long Timestamp { get; set; }
        public string Value { get; set; }

        public string ValueWithTwoDigitsAfterComma { get; set; }
        public string ValueLastDigit { get; set; }

        public Fuel2()
        {
        }

        public Fuel2(Real.StoreInfo.Schemas.Fuel fuel)
        {
            Name = fuel.Name;
            Timestamp = fuel.Timestamp;
            // Inserts a comma after the first character, e.g. "1459" becomes "1,459".
            Value = fuel.Value.Insert(1, ",");
            // Takes the first four characters, "1,45" in the example; a source value shorter than
            // three characters throws here.
            ValueWithTwoDigitsAfterComma = Value.Substring(0, 4);
            // The final character, "9" in the example.
            ValueLastDigit = Value.Substring(Value.Length - 1, 1);
        }
    }

    public class Petrolstation2
    {
        public string Id { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public List<Fuel2> Fuel { get; set; }

        /// <summary>
        /// Creates the Fuel list so the copying constructor, which chains here, can add to it.
        /// </summary>
        public Petrolstation2()
        {
            this.Fuel = new List<Fuel2>();
        }

        public Petrolstation2(Real.StoreInfo.Schemas.Petrolstation petrolstation) : this()
        {
            Id = petrolstation.Id;
            Street = petrolstation.Street;
            City = petrolstation.City;
            Postcode = petrolstation.Postcode;

            foreach (var f in petrolstation.Fuels)
            {
                // Skips only a value that is exactly "0", so "0,00" is kept, and a null value
                // throws.
                if (!f.Value.Equals("0"))
                {
                    this.Fuel.Add(new Fuel2(f));
                }
            }
        }



    }
}
