/*
 * Sends handled exceptions to App Center Crashes, tagged with the current access code and an
 * optional message.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace KnowYourCustomer.Helpers
{
    public static class LogHelper
    {
        public static void LogError(Exception e, string message = null)
        {
            try
            {
                var parameters = new Dictionary<string, string>()
                {
                    {"AccessCode",ModuleHelper.CurrentAccessCode}
                };
                // The Message key is added only when one is supplied, so a missing key means none
                // was given.
                if (message != null)
                {
                    parameters["Message"] = message;
                }
                Crashes.TrackError(e, parameters);
            }
            catch
            {
                // If reporting itself throws, the user is shown an error on the main thread and
                // the exception is not rethrown.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NotifyHelper.TryNotifyError("MessageErrorLogCrash");
                });
            }
        }
    }
}
