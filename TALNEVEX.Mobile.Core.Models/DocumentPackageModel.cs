/*
 * Request and response for creating a document package. The request carries the applicant's
 * personal, address, contact and identity-document details, with the birth date split into year,
 * month and day parts that ToBirthdate reassembles. The response returns the new package id.
 */
using TALNEVEX.Mobile.Modules;
using System;

namespace TALNEVEX.Mobile.Core.Models
{
    public class DocumentCreatePackageModel : BaseModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Birthdate_Year { get; set; }
        public int Birthdate_Month { get; set; }
        public int Birthdate_Day { get; set; }
        public string Gender { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string CountryISO { get; set; }
        public string Cellphone { get; set; }
        public string Email { get; set; }
        public string NationalityISO { get; set; }
        /// <summary>
        /// The new modifier hides BaseModel.Language, so code that holds this object as a BaseModel
        /// reads and writes a separate property from this one.
        /// </summary>
        public new string Language { get; set; }
        public string AccountID { get; set; }
        public string TransactionID { get; set; }
        public int KYCL_Customer_ID { get; set; }
        public string IDcardNumber { get; set; }
        public string PassportNumber { get; set; }

        public DateTime ToBirthdate()
        {
            try
            {
                return new DateTime(Birthdate_Year, Birthdate_Month, Birthdate_Day);
            }
            catch
            {
                // Any invalid combination makes the constructor throw and lands here, returning 1
                // January 1900. Examples are month 13, 30 February, or the all-zero default of
                // unset parts.
                return new DateTime(1900, 1, 1);
            }

        }
    }

    public class DocumentCreatePackageResponseModel : BaseResponseModel
    {
        public int PackageId { set; get; }
    }
}
