/*
 * Shows a progress overlay with a label, a progress bar, a percentage, a rotating icon and an
 * optional cancel button. Report makes the control visible, updates the bar and percentage, and
 * restarts the rotation timer if it has stopped. Cancellable shows or hides the cancel button,
 * optionally enabling it only after a per-second countdown. The rotation timer and Report share
 * the _rotating flag. The countdown timer, Cancel_Clicked and Cancellable share _timerShouldStop,
 * so a click or a later Cancellable call ends a running countdown.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;

using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProgress : ContentView
    {
        /// <summary>
        /// Raised after a click has disabled the cancel button and set the label to the canceling
        /// text.
        /// </summary>
        public event EventHandler<EventArgs> CancelClicked;

        private readonly string _text;
        private bool _timerShouldStop = false;
        /// <summary>
        /// True while the rotation timer runs, so Report does not start a second timer.
        /// </summary>
        private bool _rotating;

        public MyProgress(string text = null)
        {
            InitializeComponent();

            if (String.IsNullOrEmpty(text))
            {
                text = "SendingData".Translate();
            }

            _text = text;

            StartRotating();
        }

        /// <summary>
        /// Turns the icon while the control is shown on a page of the navigation stack. The timer
        /// stops once the control is hidden or its page is closed, so the control is not kept
        /// alive; Report starts it again when the control is shown.
        /// </summary>
        private void StartRotating()
        {
            _rotating = true;
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Each half-second tick turns the icon 60 degrees counterclockwise over 490
                    // ms, which ends just before the next tick.
                    ImageIdentityVerifyLoop.RotateTo(ImageIdentityVerifyLoop.Rotation - 60.0, 490, Easing.Linear);
                });

                // Returning false ends the timer, and Report restarts it once the control is shown
                // again.
                _rotating = IsVisible && Application.Current?.MainPage?.Navigation.NavigationStack.Contains(this.Closest<Page>()) == true;
                return _rotating;
            });
        }

        public void Report(double progress)
        {
            // A progress of zero hides and disables the cancel button and stops any running
            // countdown.
            if (NumberHelper.DoubleEquals(progress, 0.0))
            {
                Cancellable(false);
            }

            // The label is reset only when the control goes from hidden to visible.
            if(this.IsVisible == false)
            {
                LabelDefault.Text = _text;

                this.IsVisible = true;

                if (!_rotating)
                {
                    StartRotating();
                }
            }

            ProgressBarDefault.Progress = progress;

            // Progress is a fraction, so 0.5 shows as 50%.
            LabelPercentage.Text = String.Format("{0}%", (progress * 100.0).ToInt32Safe());
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            // This stops a running countdown, so it cannot enable the button again after the
            // click.
            _timerShouldStop = true;

            ButtonCancel.IsEnabled = false;

            LabelDefault.Text = "Canceling".Translate();

            if (CancelClicked != null)
            {
                CancelClicked(this, e);
            }
        }

        public void Cancellable(bool val, int delaySeconds = 0)
        {
            string cancel = "Cancel".Translate();

            ButtonCancel.Text = cancel;

            // With delaySeconds 2, the first tick shows "Cancel (1)" and the second reaches zero,
            // calls Cancellable(true) to enable the button, and ends the timer.
            if (delaySeconds > 0 && val)
            {
                _timerShouldStop = false;

                ButtonCancel.IsVisible = true;
                ButtonCancel.IsEnabled = false;

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if(_timerShouldStop)
                    {
                        return false;
                    }

                    // The captured delaySeconds keeps its decremented value between ticks.
                    bool isEnd = (--delaySeconds) <= 0;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (isEnd)
                        {
                            Cancellable(true);
                            return;
                        }
                        else
                        {
                            ButtonCancel.Text = String.Format("{0} ({1})", cancel, delaySeconds);
                        }
                    });

                    return !isEnd;
                });
            }
            else
            {
                // Without a countdown, the button state is applied at once, and any running
                // countdown stops at its next tick.
                _timerShouldStop = true;

                ButtonCancel.IsVisible = val;
                ButtonCancel.IsEnabled = val;
            }
        }
    }
}
