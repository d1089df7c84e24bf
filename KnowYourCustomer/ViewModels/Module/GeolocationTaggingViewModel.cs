/*
 * Handles the home-location step. CommandImHome checks that location services are on and
 * permission is granted, reads one position, and sends it with the access code and customer
 * identifier through ModuleHelper.ProcessUpdateDeviceAddress. CommandVerifyLater moves on or
 * returns to the app root. Moving on always goes through ProcessNextAsync: it closes the modal
 * page or advances the wizard, then runs SuccessAction. Each handler keeps IsBusy true while it
 * runs.
 */
using Common.XamarinForms.Platform;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Models;
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace KnowYourCustomer.ViewModels.Module
{
	public class GeolocationTaggingViewModel : WizardBaseViewModel<GeolocationTaggingModuleModel>
	{
		private readonly WizardBusiness _wizardBusiness = new WizardBusiness ();
		private readonly IdentityBusiness _identityBusiness = new IdentityBusiness ();
		private bool _showLocating;

		public GeolocationTaggingViewModel ()
		{
			CommandImHome = new Command (async sender => await CommandImHomeHandler ( sender ));
			CommandVerifyLater = new Command (CommandVerifyLaterHandler);
		}

		public ICommand CommandImHome
		{
			get;
		}

		public ICommand CommandVerifyLater
		{
			get;
		}

		private static readonly ILocationTracker LocationTracker = DependencyService.Get<ILocationTracker> ();

		public bool ShowLocating
		{
			get { return _showLocating; }
			set
			{
				_showLocating = value;
				OnPropertyChanged (nameof (ShowLocating));
			}
		}

		public bool IsModal
		{
			set;
			get;
		}

		public Action SuccessAction
		{
			set;
			get;
		}

		private async Task CommandImHomeHandler (object sender)
		{
			IsBusy = true;
			try
			{
				// Location services off: a skippable module asks first, and either opens settings
				// and reruns the whole handler or moves on. A non-skippable module opens settings
				// and reruns without asking, repeating until the service is on.
				if ( !LocationTracker.CheckEnabled () )
				{
					if ( ModuleModel.IsSkipable )
					{
						if ( await NotifyHelper.TryNotifyYesOrNo ( "MessageConfirmLocationSetting" ) )
						{
							await PermissionHelper.OpenLocationSetting ( "MessagePermissionLocationEnabledHomeLocation" );
							await CommandImHomeHandler ( sender );
							return;
						}
						await ProcessNextAsync ();
						return;
					}
					await PermissionHelper.OpenLocationSetting ( "MessagePermissionLocationEnabledHomeLocation" );
					await CommandImHomeHandler ( sender );
					return;
				}
				var permissions = CrossPermissions.Current;
				bool isGranted = true;
				// Permission is requested only when the current status is not Granted. The request
				// counts as refused only if some returned status is neither Granted nor Unknown,
				// so Unknown passes.
				if ( (await permissions.CheckPermissionStatusAsync ( Permission.Location )) != PermissionStatus.Granted &&
				     (await permissions.RequestPermissionsAsync ( Permission.Location ))
				     .Any ( x => x.Value != PermissionStatus.Granted && x.Value != PermissionStatus.Unknown ) )
				{
					isGranted = false;
				}
				if ( !isGranted )
				{
					if ( await NotifyHelper.TryNotifyYesOrNo ( "MessageConfirmPermissionSetting" ) )
					{
						await PermissionHelper.OpenAppPermissionSetting ( "MessagePermissionApproveLocation" );
						await CommandImHomeHandler ( sender );
						return;
					}
					// Declining the settings prompt on a non-skippable module simply returns and
					// leaves the user on this step.
					if ( ModuleModel.IsSkipable )
					{
						await ProcessNextAsync ();
					}
					return;
				}

				// ShowLocating stays true until navigation finishes. If the position read, the
				// update or the navigation throws, the catch clears it and sets CommonStatus to
				// Error, overriding any Success already set.
				ShowLocating = true;
				var position = await CrossGeolocator.Current.GetPositionAsync ( LocationCache.LocationTimeOut );
				await ModuleHelper.ProcessUpdateDeviceAddress ( _identityBusiness,
				                                                new IdentityUpdateDeviceAddressModel
				                                                {
					                                                AccessCode = ModuleHelper.CurrentAccessCode ,
					                                                CustomerIdentifier = App.MyConfig.CustomerIdentifier ,
					                                                DeviceLat = Convert.ToDecimal ( position.Latitude ) ,
					                                                DeviceLng = Convert.ToDecimal ( position.Longitude )
				                                                } );
				CommonStatus = CommonStatus.Success;

				await ProcessNextAsync ();
				ShowLocating = false;
			}
			catch ( Exception ex )
			{
				await NotifyHelper.TryNotifyError ( "MessageErrorLocationHomeLocation" );
				LogHelper.LogError ( ex );
				ShowLocating = false;
				CommonStatus = CommonStatus.Error;
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// async void handler, so every exception must be handled inside: the catch logs it and
		/// shows the default error message.
		/// </summary>
		private async void CommandVerifyLaterHandler ( object sender )
		{
			IsBusy = true;
			try
			{
				// Skippable and modal cases both move on; only a non-skippable, non-modal step
				// sends the user back to the root.
				if ( ModuleModel.IsSkipable )
				{
					await ProcessNextAsync ();
				}
				else if ( IsModal )
				{
					await ProcessNextAsync ();
				}
				else
				{
					App.GoToRoot ( goBackOnBack:true );
				}
			}
			catch ( Exception ex )
			{
				await NotifyHelper.TryNotifyError ();
				LogHelper.LogError ( ex );
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// In the modal case Navigation.PopModalAsync is called directly rather than through the
		/// base helper, so Navigation must be set. SuccessAction runs after either route, and not
		/// at all if navigation throws.
		/// </summary>
		private async Task ProcessNextAsync ()
		{
			if ( IsModal )
			{
				await Navigation.PopModalAsync ();
			}
			else
			{
				await ModuleHelper.Next ( _wizardBusiness, ModuleModel.ModuleIdentifier);
			}
			SuccessAction?.Invoke ();
		}
	}


}
