/*
 * Fetches the device position once in the background and keeps it in LatestPosition for later
 * readers. Load returns immediately, and the position arrives later or stays null, so callers must
 * check it. A quick 3-second attempt is followed on failure by a coarser retry bounded by
 * LocationTimeOut, and if that also fails the error is logged and reported to the user.
 */
using System;
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace KnowYourCustomer.Helpers
{
    public class LocationCache
    {
        /// <summary>
        /// Shared instance built with the platform ILocationTracker resolved from
        /// DependencyService.
        /// </summary>
        public static LocationCache Default { get; } = new LocationCache(DependencyService.Get<ILocationTracker>());

        private const double LocationTimeOutSeconds = 30;

        public static readonly TimeSpan LocationTimeOut = TimeSpan.FromSeconds(LocationTimeOutSeconds);

        private readonly ILocationTracker _locationTracker;

        public Position LatestPosition { get; private set; }

        public LocationCache(ILocationTracker locationTracker)
        {
            _locationTracker = locationTracker;
        }

        public void Load()
        {
            // Once a position is stored it is never cleared, so later calls do nothing; a disabled
            // tracker also skips the fetch.
            if (LatestPosition != null || !_locationTracker.CheckEnabled())
            {
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    LatestPosition = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(3), null, false);
                }
                catch (Exception e)
                {
                    LogHelper.LogError(e, "GPS is weak, try to increase DesiredAccuracy (in meters)");
                    // The change stays on the shared CrossGeolocator.Current, so each failed first
                    // attempt loosens accuracy further, for example 50 to 500 and then 5000
                    // metres.
                    CrossGeolocator.Current.DesiredAccuracy *= 10;
                    try
                    {
                        LatestPosition = await CrossGeolocator.Current.GetPositionAsync(LocationTimeOut, null, false);
                    }
                    catch (Exception e2)
                    {
                        LogHelper.LogError(e2);
                        // Notification touches the UI, so it is marshalled to the main thread from
                        // this background task.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NotifyHelper.TryNotifyError("MessageErrorLocation");
                        });
                    }
                }
            });
        }
    }
}
