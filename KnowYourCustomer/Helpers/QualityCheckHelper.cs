/*
 * Builds a QualityCheckModel stamped with the current UTC time, the device IMEI and IMSI from the
 * platform localize service, and, when location is enabled, the latest cached position.
 */
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Infrastructure;
using Xamarin.Forms;
using TALNEVEX.Mobile.Core.Models;

namespace KnowYourCustomer.Helpers
{
    public static class QualityCheckHelper
    {
        private static readonly ILocalize Localize = DependencyService.Get<ILocalize>();

        public static async Task<QualityCheckModel> BuildDefault(bool locationEnabled)
        {
            var res = new QualityCheckModel();
            res.ProductionDateTimestamp = System.DateTime.UtcNow;

            // A failure reading the identifiers is logged and alerted but does not stop the build;
            // the model is still returned with whatever was set.
            try
            {
                res.SourceImei = Localize.GetImei();
                res.SourceImsi = Localize.GetImsi();
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            // With locationEnabled false, GeographyInfo is left unset.
            if (locationEnabled)
            {
                try
                {
                    var position = LocationCache.Default.LatestPosition;
                    // Stored as "latitude, longitude", or null when no position is cached yet. The
                    // numbers use the invariant format, so a decimal comma cannot split them.
                    res.GeographyInfo = position == null ? null : System.FormattableString.Invariant($"{position.Latitude}, {position.Longitude}");
                }
                catch (System.Exception ex)
                {
                    LogHelper.LogError(ex);
                    await NotifyHelper.TryNotifyError();
                }
            }

            return res;
        }
    }
}
