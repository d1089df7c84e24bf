/*
 * Login request by access code, with a date of birth and a flag saying whether it is required. The
 * response returns account, transaction, customer, package and step ids, the mobile configuration,
 * the module to start with and a minimum photo space, or a reason for failure.
 */
using TALNEVEX.Mobile.Modules;
using System;

namespace TALNEVEX.Mobile.Core.Models
{
    public class IdentityLoginModel : BaseModel
    {
        public DateTime DateOfBirth { get; set; }

        public bool DateOfBirthRequired { get; set; }
    }

    public enum IdentityLoginResponseErrorType
    {
        AccessCodeInvalid = 0,
        BirthDateInvalid = 1,
        UnableConnectToServer = 2,
        OutdatedVersion = 3,
        Undefined = 4,
        ServiceException = 5,
    }

    public class IdentityLoginResponseModel : BaseResponseModel
    {
        public string AccountId { set; get; }
        
        public string TransactionId { set; get; }

        public int CustomerId { set; get; }

        public int PackageId { set; get; }               

        public long CaseStepId { get; set; }

        /// <summary>
        /// Nullable, so it stays null until a reason is assigned.
        /// </summary>
        public IdentityLoginResponseErrorType? LoginErrorType { set; get; }

        public MobileConfigDto MobileConfigDto { set; get; }

        public string StartModuleIdentifier { get; set; }

        public int MinSpaceInMbForPhoto { get; set; }
    }

}
