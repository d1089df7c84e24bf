/*
 * Maps base view and provider types to variant-specific implementations, so shared code can create
 * them without knowing which app variant is running. Init fills a static dictionary keyed by each
 * base type's full name, choosing the Lorvara, Zallenor or default set from App flags. Create then
 * instantiates whichever type is registered for a requested base type. Init must run before any
 * Create call; until it does, every lookup returns default.
 */
using System.Collections.Generic;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Infrastructure.LORVARA;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Control.Zallenor;
using KnowYourCustomer.Views.Control.LORVARA;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modal.Zallenor;
using KnowYourCustomer.Views.Modal.LORVARA;
using KnowYourCustomer.Views.Modular;
using KnowYourCustomer.Views.Modular.Zallenor;
using KnowYourCustomer.Views.Modular.LORVARA;

namespace KnowYourCustomer.Helpers
{
    public static class TypeHelper
    {
        /// <summary>
        /// Filled only by Init, read by Create, and never cleared.
        /// </summary>
        private static readonly IDictionary<string, System.Type> TypeDictionary = new Dictionary<string, System.Type>();

        /// <summary>
        /// Uses Dictionary.Add, so a second call throws ArgumentException on the first duplicate
        /// key; it has to run exactly once at startup.
        /// </summary>
        public static void Init()
        {
            // Keys are the base types' full names, matching typeof(T).FullName in Create, so T
            // must be the base type itself and not a derived one.
            var helpPage = typeof(HelpPageXaml).FullName;
            var thankYouPage = typeof(ThankYouPageXaml).FullName;
            var loginPage = typeof(LoginPageXaml).FullName;
            var myDocumentUpload = typeof(MyDocumentUploadXaml).FullName;
            var myProgressHeaderWithNav = typeof(MyProgressHeaderWithNavXaml).FullName;
            var myAgreeSwitch = typeof(MyAgreeSwitchXaml).FullName;
            var geolocationTagging = typeof(GeolocationTaggingControlXaml).FullName;
            var signUpFinishModalPage = typeof(SignUpFinishModalPageXaml).FullName;
            var permissionProvider = typeof(PermissionProvider).FullName;
            // The Lorvara branch registers no GeolocationTaggingControlXaml entry, so Create
            // returns null for it and callers must handle that.
            if (App.IsLorvara)
            {
                TypeDictionary.Add(helpPage, typeof(LorvaraHelpPage));
                TypeDictionary.Add(thankYouPage, typeof(LorvaraThankYouPage));
                TypeDictionary.Add(loginPage, typeof(LorvaraLoginPage));
                TypeDictionary.Add(myDocumentUpload, typeof(LorvaraDocumentUpload));
                TypeDictionary.Add(myProgressHeaderWithNav, typeof(LorvaraProgressHeaderWithNav));
                TypeDictionary.Add(myAgreeSwitch, typeof(LorvaraAgreeSwitch));
                TypeDictionary.Add(signUpFinishModalPage, typeof(SignUpFinishModalPage));
                TypeDictionary.Add(permissionProvider, typeof(LorvaraPermissionProvider));
            }
            else if (App.IsZallenor)
            {
                TypeDictionary.Add(helpPage, typeof(ZallenorHelpPage));
                TypeDictionary.Add(thankYouPage, typeof(ZallenorThankYouPage));
                TypeDictionary.Add(loginPage, typeof(ZallenorLoginPage));
                TypeDictionary.Add(myDocumentUpload, typeof(ZallenorDocumentUpload));
                TypeDictionary.Add(myProgressHeaderWithNav, typeof(ZallenorProgressHeaderWithNav));
                TypeDictionary.Add(myAgreeSwitch, typeof(MyAgreeSwitch));
                TypeDictionary.Add(geolocationTagging, typeof(GeolocationTaggingControl));
                TypeDictionary.Add(signUpFinishModalPage, typeof(ZallenorSignUpFinishModalPage));
                TypeDictionary.Add(permissionProvider, typeof(Infrastructure.PermissionProvider));
            }
            else
            {
                TypeDictionary.Add(helpPage, typeof(HelpPage));
                TypeDictionary.Add(thankYouPage, typeof(ThankYouPage));
                TypeDictionary.Add(loginPage, typeof(LoginPage));
                TypeDictionary.Add(myDocumentUpload, typeof(MyDocumentUpload));
                TypeDictionary.Add(myProgressHeaderWithNav, typeof(MyProgressHeaderWithNav));
                TypeDictionary.Add(myAgreeSwitch, typeof(MyAgreeSwitch));
                TypeDictionary.Add(geolocationTagging, typeof(GeolocationTaggingControl));
                TypeDictionary.Add(signUpFinishModalPage, typeof(SignUpFinishModalPage));
                TypeDictionary.Add(permissionProvider, typeof(Infrastructure.PermissionProvider));
            }
        }

        /// <summary>
        /// Example: in the default variant, Create&lt;LoginPageXaml&gt;(arg) looks up
        /// LoginPageXaml's full name, finds LoginPage and constructs it with arg. An unregistered T
        /// yields default, which is null for reference types.
        /// </summary>
        public static T Create<T>(params object[] objs)
        {
            var key = typeof(T).FullName;
            if (!TypeDictionary.ContainsKey(key))
            {
                return default(T);
            }
            // Activator picks a constructor matching objs; no match throws MissingMethodException,
            // and a registered type not assignable to T throws InvalidCastException.
            return (T)System.Activator.CreateInstance(TypeDictionary[key], objs);
        }
    }
}
