/*
 * Extends the document submission request with the person's first name, last name and date of
 * birth.
 */
using TALNEVEX.Mobile.Modules;
using System;

namespace TALNEVEX.Mobile.Core.Models
{
    public class DocumentIdentityUploadAndVerifyModel : DocumentSubmitModel
    {
        public string FirstName { set; get; }

        public string LastName { set; get; }

        public DateTime DateOfBirth { set; get; }
    }
}
