/*
 * Data holders for the document and module workflow, plus one model with behaviour.
 * WizardInfoModel collects a customer's personal data and a list of captured document file names
 * keyed by type. DocumentSave and DocumentGet maintain that list with case-insensitive keys, and
 * To copies the personal data into a DocumentCreatePackageModel together with a quality-check
 * result. BaseDataObject gives each instance a fresh GUID id, and Item adds change-notifying text
 * fields on top of it. The other classes are property bags whose constructors create empty
 * collections, so callers can add to them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KnowYourCustomer.Helpers;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using Xamarin.Forms;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;

namespace KnowYourCustomer.Models
{
    public class BaseDataObject : ObservableObject
    {
        public BaseDataObject()
        {
            // Each new instance gets a distinct GUID string as its Id, but the public setter still
            // lets a caller overwrite it.
            Id = System.Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public string AzureVersion { get; set; }
    }

    public abstract class BaseModel
    {
    }

    public class DocumentUploadModel
    {
        /// <summary>
        /// e.g. Id, AddressProof, Selfie.
        /// </summary>
        public string Type { get; set; }
        public string Guid { get; set; }
        public int UploadedSize { get; set; }
        public int TotalSize { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }

    public class Item : BaseDataObject
    {
        private string text = string.Empty;
        private string description = string.Empty;

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }
    }

    public class ModuleSharedInfoModel
    {
        public ModuleSharedInfoModel()
        {
            // Both dictionaries start empty rather than null, though the public setters can still
            // replace them.
            DocumentFieldsDic = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<FormDataFieldModel>>();
            CasePropertiesDic = new Dictionary<string, string>();
        }

        public IDictionary<string, IList<FormDataFieldModel>> DocumentFieldsDic { get; set; }
        public IDictionary<string, string> CasePropertiesDic { get; set; }
    }
    
    public class ModuleStatusModel
    {
        public ModuleStatusType StatusType { get; set; }
        public string Message { get; set; }
    }

    public class WizardInfoModel : BaseModel
    {
        public WizardInfoModel()
        {
            // Documents is a list of pairs rather than a dictionary. It keeps one entry per type
            // only as long as every write goes through DocumentSave, which removes a
            // case-insensitive match before adding.
            Documents = new List<KeyValuePair<string, string>>();
            DocumentStatuses = new Dictionary<string, string>();
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string StateProvince { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public DateTime Birthday { get; set; }
        public string Nationality { get; set; }
        public string AccountId { get; set; }
        public string Cellphone { get; set; }
        public bool EditUserdata { get; set; }
        public string Gender { get; set; }
        public int CustomerId { get; set; }
        public string Language { get; set; }
        public bool RequireCc { get; set; }
        public bool ShowUserdata { get; set; }
        public string TransactionId { get; set; }

        public string SelfiePhoto { get; set; }
        public string IdPhoto { get; set; }
        public string AddressProofPhoto { get; set; }

        public IList<KeyValuePair<string, string>> Documents { get; set; }
        
        public IDictionary<string, string> DocumentStatuses { get; set; }

        public string DocumentGet(string type)
        {
            // FirstOrDefault on a list of KeyValuePair structs yields a pair with a null key and
            // value when nothing matches. So a missing type and a stored empty file name both end
            // in null.
            var entry = Documents
                .FirstOrDefault(x => x.Key.EqualsIngoreCase(type));
            if (!string.IsNullOrEmpty(entry.Value))
            {
                return entry.Value;
            }

            return null;
        }

        public void DocumentSave(string type, string fileName)
        {
            // A null or empty type or file name is ignored, and the list is left unchanged.
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(fileName))
                return;

            var entry = Documents
                .FirstOrDefault(x => x.Key.EqualsIngoreCase(type));
            // A default pair has a null key, so this is true only when a match was found. For
            // example, with ("Id", "a.jpg") stored, DocumentSave("ID", "b.jpg") removes that pair
            // and appends ("ID", "b.jpg"), so the entry moves to the end and takes the new key's
            // casing.
            if (!string.IsNullOrEmpty(entry.Key))
            {
                Documents.Remove(entry);
            }

            Documents.Add(new KeyValuePair<string, string>(type, fileName));
        }

        public DocumentCreatePackageModel To(QualityCheckModel qualityCheckModel)
        {
            // Most text fields turn null into an empty string, but AccountID, Cellphone,
            // CountryISO, Province and TransactionID pass through unchanged and may be null.
            // Birthday is split into its parts, so an unset Birthday gives year 1, month 1, day 1.
            return new DocumentCreatePackageModel
            {
                AccountID = AccountId,
                AddressLine1 = AddressLine1 ?? string.Empty,
                AddressLine2 = AddressLine2 ?? string.Empty,
                Birthdate_Year = Birthday.Year,
                Birthdate_Month = Birthday.Month,
                Birthdate_Day = Birthday.Day,
                Cellphone = Cellphone,
                City = City ?? string.Empty,
                CountryISO = Country,
                Email = Email ?? string.Empty,
                FirstName = FirstName ?? string.Empty,
                Gender = Gender ?? string.Empty,
                KYCL_Customer_ID = CustomerId,
                Language = Language ?? string.Empty,
                LastName = LastName ?? string.Empty,
                NationalityISO = Nationality ?? string.Empty,
                Postcode = Postcode ?? string.Empty,
                Province = StateProvince,
                TransactionID = TransactionId,
                // Used to combine with documents for submit of quality check result.
                QualityCheckModel = qualityCheckModel
            };
        }
    }
}
