/*
 * Holds the customer's personal details for the wizard. From builds an instance from a login
 * result, and To turns it into a WizardInfoModel by a JSON round trip that matches on property
 * names. The bindable properties raise PropertyChanged on every set. The trailing auto-properties
 * carry account and session values without notification. Country and nationality pass through
 * ProcessIso, and country is then converted with CountryHelper.Alpha2ToAlpha3. Their display names
 * are looked up asynchronously after the object is built.
 */
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure.AppResources.Countries;
using KnowYourCustomer.Models;
using TALNEVEX.Mobile.Modules;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace KnowYourCustomer.ViewModels.Wizard
{
    public class DataViewModel : WizardBaseViewModel<ModuleModel>
    {
        private string _addressLine1;
        private string _addressLine2;
        private DateTime _birthday;
        private string _city;
        private string _country;
        private string _countryName;
        private string _email;
        private string _firstName;
        private string _lastName;
        private string _nationality;
        private string _nationalityName;
        private string _postcode;
        private string _stateProvince;

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged(nameof(LastName));
            }
        }
        public string AddressLine1
        {
            get { return _addressLine1; }
            set
            {
                _addressLine1 = value;
                OnPropertyChanged(nameof(AddressLine1));
            }
        }
        public string AddressLine2
        {
            get { return _addressLine2; }
            set
            {
                _addressLine2 = value;
                OnPropertyChanged(nameof(AddressLine2));
            }
        }
        public string Postcode
        {
            get { return _postcode; }
            set
            {
                _postcode = value;
                OnPropertyChanged(nameof(Postcode));
            }
        }
        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                OnPropertyChanged(nameof(City));
            }
        }
        public string StateProvince
        {
            get { return _stateProvince; }
            set
            {
                _stateProvince = value;
                OnPropertyChanged(nameof(StateProvince));
            }
        }
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                OnPropertyChanged(nameof(Country));
            }
        }
        public string CountryName
        {
            get { return _countryName; }
            set
            {
                _countryName = value;
                OnPropertyChanged(nameof(CountryName));
            }
        }
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
        public DateTime Birthday
        {
            get { return _birthday; }
            set
            {
                _birthday = value;
                OnPropertyChanged(nameof(Birthday));
            }
        }
        public string Nationality
        {
            get { return _nationality; }
            set
            {
                _nationality = value;
                OnPropertyChanged(nameof(Nationality));
            }
        }
        public string NationalityName
        {
            get { return _nationalityName; }
            set
            {
                _nationalityName = value;
                OnPropertyChanged(nameof(NationalityName));
            }
        }
        /// <summary>
        /// Plain auto-properties: filled by From and carried into To through serialisation, with no
        /// change notification to bindings.
        /// </summary>
        public string AccountId { get; set; }
        public string Cellphone { get; set; }
        public bool EditUserdata { get; set; }
        public string Gender { get; set; }
        public int CustomerId { get; set; }
        public string Language { get; set; }
        public bool RequireCc { get; set; }
        public bool ShowUserdata { get; set; }
        public string TransactionId { get; set; }

        /// <summary>
        /// Returns null when the model is missing or reports failure, so callers must check the
        /// result.
        /// </summary>
        public static async Task<DataViewModel> From(LoginDetailsModel model)
        {
            if (model == null || !model.success)
                return null;
            var res = new DataViewModel
            {
                FirstName = model.firstName,
                LastName = model.lastName,
                AddressLine1 = model.addressLine1,
                AddressLine2 = model.addressLine2,
                Postcode = model.postcode,
                City = model.city,
                StateProvince = model.province,
                Email = model.email,
                Birthday = model.birthdate_Year > 0 && model.birthdate_Month > 0 && model.birthdate_Day > 0
                                ? new DateTime(model.birthdate_Year, model.birthdate_Month, model.birthdate_Day)
                                : new DateTime(1900, 1, 1),
                Nationality = ProcessIso(model.nationalityISO),
                AccountId = model.accountID,
                Cellphone = model.cellphone,
                EditUserdata = model.editUserdata,
                Gender = model.gender,
                CustomerId = model.kYCL_Customer_ID,
                Language = model.language,
                RequireCc = model.requireCC,
                ShowUserdata = model.showUserdata,
                TransactionId = model.transactionID,
                Country = CountryHelper.Alpha2ToAlpha3(ProcessIso(model.countryISO))
            };
            // The name lookups are awaited, so they run after the initializer. GetName is applied
            // to the converted three-letter Country and to the processed Nationality, with true
            // passed only for the nationality.
            res.CountryName = await res.Country.GetName();
            res.NationalityName = await res.Nationality.GetName(true);
            return res;
        }

        /// <summary>
        /// Returns an empty string when EqualsIngoreCase matches str against the single entry
        /// "none"; any other value is returned unchanged.
        /// </summary>
        private static string ProcessIso(string str)
        {
            if (new[] { "none" }.Any(x => x.EqualsIngoreCase(str)))
                return "";
            return str;
        }

        /// <summary>
        /// Serialises this object and deserialises the JSON as a WizardInfoModel, so only values
        /// whose JSON names match its properties carry over. Any failure is logged, and an empty
        /// WizardInfoModel is returned rather than null.
        /// </summary>
        public WizardInfoModel To()
        {
            try
            {
                return JsonConvert.DeserializeObject<WizardInfoModel>(JsonConvert.SerializeObject(this));
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
            }
            return new WizardInfoModel();
        }
    }

}
