/*
 * Platform checks based on Device.RuntimePlatform, plus small UI helpers that flip an element's
 * enabled state and reveal a per-customer container view inside a page's content.
 */
using Common.XamarinForms.Toolkit;
using Xamarin.Forms;

namespace KnowYourCustomer.Helpers
{
    public static class DeviceHelper
    {
        public static bool IsWindows()
        {
            // Substring match, so any platform name containing "win" counts as Windows.
            return Device.RuntimePlatform.IndexOfIngoreCase("win") > -1;
        }

        public static bool IsiOs()
        {
            return Device.RuntimePlatform.IndexOfIngoreCase("iOS") > -1;
        }

        public static bool IsAndroid()
        {
            return Device.RuntimePlatform.IndexOfIngoreCase("Android") > -1;
        }

        /// <summary>
        /// Senders that are not a VisualElement are ignored, and a second call restores the
        /// original state.
        /// </summary>
        public static void ToggleEnabled(object sender)
        {
            if (sender is VisualElement element)
            {
                element.IsEnabled = !element.IsEnabled;
            }
        }

        public static void InitContainer(View content)
        {
            const string suffix = "CustomerContainer";
            // A null MyConfig or identifier concatenates to just the suffix, so the lookup name
            // becomes "CustomerContainer".
            var containerName = App.MyConfig?.CustomerIdentifier + suffix;
            // Falls back to DefaultCustomerContainer; if neither view exists nothing happens, and
            // visibility is only ever set, never cleared.
            var container = content.FindByName<View>(containerName) ?? content.FindByName<View>("Default" + suffix);
            if (container != null)
            {
                container.IsVisible = true;
            }
        }
    }
}
