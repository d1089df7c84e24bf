/*
 * Shows translated alert dialogs on the page at the top of the main page's navigation stack, for
 * errors, plain notices and yes/no questions. The dialog methods skip silently when the stack is
 * empty, take the last page, build title and body from translation keys, and await DisplayAlert,
 * so callers resume only after the dialog closes. Errors from fetching the page onward are logged
 * and swallowed, but the stack count itself is read before the try.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KnowYourCustomer.Infrastructure;
using Xamarin.Forms;

namespace KnowYourCustomer.Helpers
{
    public static class NotifyHelper
    {
        /// <summary>
        /// Messages are joined one per line; with none the body is empty.
        /// </summary>
        public static async Task TryNotifyErrorMessage(params string[] messages)
        {
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;

                try
                {
                    var page = Application.Current.MainPage.Navigation.NavigationStack[index];

                    if (page != null)
                    {
                        var msgError = string.Join(Environment.NewLine, messages);

                        await page.DisplayAlert("MessageErrorTitle".Translate()
                                                , msgError, "OK".Translate());


                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }

        }

        /// <summary>
        /// A null key or titleKey falls back to the generic error text or title. Details follow the
        /// message after a blank line, one per line; a null or empty list adds nothing, since a
        /// null Count never compares greater than zero.
        /// </summary>
        public static async Task TryNotifyError(string key = null, string titleKey = null, IList<string> details = null)
        {
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;

                try
                {
                    var page = Application.Current.MainPage.Navigation.NavigationStack[index];

                    if (page != null)
                    {
                        var msg = (key ?? "MessageError").Translate();
                        var title = (titleKey ?? "MessageErrorTitle").Translate();

                        if (details?.Count > 0)
                        {
                            msg += $"{Environment.NewLine}{Environment.NewLine}";
                            msg += string.Join(Environment.NewLine, details);
                        }

                        await page.DisplayAlert(title, msg, "OK".Translate());
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }
        }

        /// <summary>
        /// The translated key is a composite format filled from strs; if it names more placeholders
        /// than strs supplies, the FormatException is caught and logged and no alert appears.
        /// </summary>
        public static async Task TryNotifyErrorFormat(string key, params object[] strs)
        {
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;

                try
                {
                    var page = Application.Current.MainPage.Navigation.NavigationStack[index];
                    if (page != null)
                    {
                        var msg = string.Format((key ?? "MessageError").Translate(), strs);

                        await page.DisplayAlert("MessageErrorTitle".Translate()
                            , msg, "OK".Translate());
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }
        }

        public static async Task TryNotifyErrorNoCamera()
        {
            await TryNotifyError("MessageErrorNoCamera");
        }

        /// <summary>
        /// noTitle passes a null title; a null key shows the translated "OK" text as the body.
        /// </summary>
        public static async Task TryNotify(string key = null, bool noTitle = false)
        {
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;

                try
                {
                    var page = Application.Current.MainPage.Navigation.NavigationStack[index];
                    if (page != null)
                    {
                        var title = noTitle ? null : "MessageTitle".Translate();
                        var msg = (key ?? "OK").Translate();

                        await page.DisplayAlert(title, msg, "OK".Translate());
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }
        }

        /// <summary>
        /// True only when the yes button is tapped, which DisplayAlert reports as accept. An empty
        /// stack, a null page or an exception also give false, so a refusal and a failure look
        /// alike to the caller.
        /// </summary>
        public static async Task<bool> TryNotifyYesOrNo(string key = null, string yesKey = null, string noKey = null)
        {
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;

                try
                {
                    var page = Application.Current.MainPage.Navigation.NavigationStack[index];
                    if (page != null)
                    {
                        var msg = (key ?? "MessageLongTime").Translate();

                        return await page.DisplayAlert("MessageTitle".Translate()
                            , msg, (yesKey ?? "MessageYes").Translate()
                            , (noKey ?? "MessageNo").Translate());
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }

            return false;
        }
       
    }

    /// <summary>
    /// Holds an alert's title, message, cancel text and callback; nothing here shows the alert or
    /// runs the callback.
    /// </summary>
    public class MessagingCenterAlert
    {
        public static void Init()
        {
            var now = DateTime.UtcNow;
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public string Cancel { get; set; }
        public Action OnCompleted { get; set; }
    }

}
