/*
 * Bindable state for the login screen: access code, environment, optional date of birth, an extra
 * logo and help and validation flags. Every setter stores its value and raises PropertyChanged,
 * even when the value has not changed.
 */
using KnowYourCustomer.Infrastructure.AppResources.Countries;
using KnowYourCustomer.Models;
using System;

namespace KnowYourCustomer.ViewModels.Wizard
{
    public class LoginViewModel : BaseViewModel
    {
        private string _accessCode;
        private string _environment;
        private bool _requireDateOfBirth;
        private DateTime? _dateOfBirth;
        private string _additionalLogo;
        private bool _isHelpable;
        private bool _dateOfBirthInValid;

        public string AccessCode
        {
            get { return _accessCode; }
            set
            {
                _accessCode = value;
                OnPropertyChanged(nameof(AccessCode));
            }
        }

        public string Environment
        {
            get { return _environment; }
            set
            {
                _environment = value;
                OnPropertyChanged(nameof(Environment));
            }
        }

        public bool RequireDateOfBirth
        {
            get { return _requireDateOfBirth; }
            set
            {
                _requireDateOfBirth = value;
                OnPropertyChanged(nameof(RequireDateOfBirth));
            }
        }

        /// <summary>
        /// Null until a date is assigned. Nothing here ties it to RequireDateOfBirth or computes
        /// DateOfBirthInValid, so callers must keep those three consistent.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get { return _dateOfBirth; }
            set
            {
                _dateOfBirth = value;
                OnPropertyChanged(nameof(DateOfBirth));
            }
        }

        public string AdditionalLogo
        {
            get { return _additionalLogo; }
            set
            {
                _additionalLogo = value;
                OnPropertyChanged(nameof(AdditionalLogo));
            }
        }

        public bool IsHelpable
        {
            get { return _isHelpable; }
            set
            {
                _isHelpable = value;
                OnPropertyChanged(nameof(IsHelpable));
            }
        }

        public bool DateOfBirthInValid
        {
            get { return _dateOfBirthInValid; }
            set
            {
                _dateOfBirthInValid = value;
                OnPropertyChanged(nameof(DateOfBirthInValid));
            }
        }

        /// <summary>
        /// Passes no navigation, so the inherited push/pop helpers do nothing unless Navigation is
        /// assigned later.
        /// </summary>
        public LoginViewModel() : base()
        {
        }
    }
}
