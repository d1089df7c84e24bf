/*
 * Flat record of customer and session data in lower-case public fields. The birthdate is split
 * into separate day, month and year integers, and flags such as success, requireCC, editUserdata
 * and showUserdata sit beside the address and contact fields.
 */
namespace KnowYourCustomer.Models
{
    public class LoginDetailsModel
    {
        public string accountID;
        public string addressLine1;
        public string addressLine2;
        public int birthdate_Day;
        public int birthdate_Month;
        public int birthdate_Year;
        public string cellphone;
        public string city;
        public string countryISO;
        public bool editUserdata;
        public string email;
        public string firstName;
        public string gender;
        public int kYCL_Customer_ID;
        public string language;
        public string lastName;
        public string nationalityISO;
        public string postcode;
        public string province;
        public bool requireCC;
        public bool showUserdata;
        public bool success;
        public string transactionID;
    }
}
