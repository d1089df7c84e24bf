/*
 * Wraps a block of work in a background-task registration. The constructor asks the ILocalize
 * service for a task id, and Dispose passes that id back, so a using block holds the registration
 * for exactly as long as the block runs.
 */
using System;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Helpers;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure
{
    /// <summary>
    /// Usage:
    /// using (new BackgroundTask())
    /// {
    ///     await DoProcessLongBackgroundTask();
    /// }
    /// </summary>
    public class BackgroundTask : IDisposable
    {
        private static readonly ILocalize Localize = DependencyService.Get<ILocalize>();

        private readonly long _taskId;

        public BackgroundTask()
        {
            try
            {
                // If this throws, the error is only logged and _taskId keeps its default of 0,
                // which Dispose still passes on.
                _taskId = Localize.StartBackground();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        public void Dispose()
        {
            try
            {
                Localize.EndBackground(_taskId);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
    }
}
