namespace Real.MELBENO.Schemas.Generated
{
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.71.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Anonymous5 : System.ComponentModel.INotifyPropertyChanged
    {
        private int _id;
        private string _addressAddition;
        private bool _address_validated;
        private System.DateTime _birthday;
        private string _company;
        private string _country;
        private string _familyName;
        private string _fax;
        private Gender2 _gender;
        private string _givenName;
        private string _mobile;
        private string _phone;
        private string _postalCode;
        private string _streetName;
        private string _streetNumber;
        private string _title;
        private string _town;
        
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                if ((_id != value))
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("addressAddition", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string AddressAddition
        {
            get
            {
                return _addressAddition;
            }
            set
            {
                if ((_addressAddition != value))
                {
                    _addressAddition = value;
                    RaisePropertyChanged("AddressAddition");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("address_validated", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Address_validated
        {
            get
            {
                return _address_validated;
            }
            set
            {
                if ((_address_validated != value))
                {
                    _address_validated = value;
                    RaisePropertyChanged("Address_validated");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("birthday", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime Birthday
        {
            get
            {
                return _birthday;
            }
            set
            {
                if ((_birthday != value))
                {
                    _birthday = value;
                    RaisePropertyChanged("Birthday");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("company", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string Company
        {
            get
            {
                return _company;
            }
            set
            {
                if ((_company != value))
                {
                    _company = value;
                    RaisePropertyChanged("Company");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("country", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                if ((_country != value))
                {
                    _country = value;
                    RaisePropertyChanged("Country");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("familyName", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string FamilyName
        {
            get
            {
                return _familyName;
            }
            set
            {
                if ((_familyName != value))
                {
                    _familyName = value;
                    RaisePropertyChanged("FamilyName");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("fax", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Fax
        {
            get
            {
                return _fax;
            }
            set
            {
                if ((_fax != value))
                {
                    _fax = value;
                    RaisePropertyChanged("Fax");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("gender", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Gender2 Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                if ((_gender != value))
                {
                    _gender = value;
                    RaisePropertyChanged("Gender");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("givenName", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string GivenName
        {
            get
            {
                return _givenName;
            }
            set
            {
                if ((_givenName != value))
                {
                    _givenName = value;
                    RaisePropertyChanged("GivenName");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("mobile", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string Mobile
        {
            get
            {
                return _mobile;
            }
            set
            {
                if ((_mobile != value))
                {
                    _mobile = value;
                    RaisePropertyChanged("Mobile");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("phone", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                if ((_phone != value))
                {
                    _phone = value;
                    RaisePropertyChanged("Phone");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("postalCode", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string PostalCode
        {
            get
            {
                return _postalCode;
            }
            set
            {
                if ((_postalCode != value))
                {
                    _postalCode = value;
                    RaisePropertyChanged("PostalCode");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("streetName", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string StreetName
        {
            get
            {
                return _streetName;
            }
            set
            {
                if ((_streetName != value))
                {
                    _streetName = value;
                    RaisePropertyChanged("StreetName");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("streetNumber", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string StreetNumber
        {
            get
            {
                return _streetNumber;
            }
            set
            {
                if ((_streetNumber != value))
                {
                    _streetNumber = value;
                    RaisePropertyChanged("StreetNumber");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("title", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if ((_title != value))
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("town", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string Town
        {
            get
            {
                return _town;
            }
            set
            {
                if ((_town != value))
                {
                    _town = value;
                    RaisePropertyChanged("Town");
                }
            }
        }
        
        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static Anonymous5 FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Anonymous5>(data);
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
