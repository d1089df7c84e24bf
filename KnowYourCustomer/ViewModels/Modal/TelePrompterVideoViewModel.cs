/*
 * Runs a teleprompter video recording. After a three-second countdown it starts recording to the
 * target file, steps through the module's text models on Next and Previous, and stops on Finish or
 * when an optional time limit is reached. A 0.1-second timer adds to the recorded seconds and
 * updates RecordingSecondText and Progress. The timer keeps running until _recordSeconds turns
 * negative, which FinishCommandHandler uses as the stop signal. Each forward step appends a
 * message to Messages with the time at which its text was shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;
using Common.XamarinForms.Toolkit;
using TALNEVEX.Mobile.Modules;
using TALNEVEX.Mobile.Core.Models;

namespace KnowYourCustomer.ViewModels.Modal
{
    public class TelePrompterVideoViewModel : BaseViewModel
    {
        /// <summary>
        /// Timer period in seconds, and also the amount added to _recordSeconds on each tick.
        /// </summary>
        private const double Interval = 0.1;
        private readonly string _file;
        private readonly DocumentUploadTelePrompterVideoModuleModel _model;
        private readonly ITelePrompterVideo _telePrompterVideo;
        private string _countDown;
        /// <summary>
        /// Starts before the first text, so the first forward step lands on index 0.
        /// </summary>
        private int _currentTextModelIndex = -1;
        private bool _showProgress;
        private bool _showFinish;
        private bool _showNext;
        private bool _showPrevious;
        private bool _showStart;
        private bool _showText;
        /// <summary>
        /// A negative value means not recording; the recording timer stops itself on the next tick
        /// that sees one.
        /// </summary>
        private double _recordSeconds = -Interval;
        private string _recordingSecondText;
        private double _progress;

        public TelePrompterVideoViewModel(DocumentUploadTelePrompterVideoModuleModel model, string file,
            ITelePrompterVideo telePrompterVideo, INavigation navigation) : base()
        {
            _model = model;
            _file = file;
            _telePrompterVideo = telePrompterVideo;
            // A null VideoConfig or a LimitSeconds of zero or less turns off both the progress bar
            // and the automatic stop. The timer reads VideoConfig only when this is true.
            ShowProgress = model.VideoConfig?.LimitSeconds > 0;
            StartCommand = new Command(StartCommandHandler);
            PreviousCommand = new Command(PreviousCommandHandler);
            NextCommand = new Command(NextCommandHandler);
            FinishCommand = new Command(FinishCommandHandler);
            BackCommand = new Command(async () =>
            {
                await navigation.PopModalAsync();
            });
            // Filled by ProcessText on forward steps only; Previous adds nothing.
            Messages = new List<DocumentSubmitMessageModel>();
        }

        public IList<DocumentSubmitMessageModel> Messages { get; }

        public bool ShowStart
        {
            get => _showStart;
            set
            {
                _showStart = value;
                OnPropertyChanged("ShowStart");
            }
        }

        public bool ShowNext
        {
            get => _showNext;
            set
            {
                _showNext = value;
                OnPropertyChanged("ShowNext");
            }
        }

        public bool ShowPrevious
        {
            get => _showPrevious;
            set
            {
                _showPrevious = value;
                OnPropertyChanged("ShowPrevious");
            }
        }

        public bool ShowFinish
        {
            get => _showFinish;
            set
            {
                _showFinish = value;
                OnPropertyChanged("ShowFinish");
            }
        }

        public bool ShowText
        {
            get => _showText;
            set
            {
                _showText = value;
                OnPropertyChanged("ShowText");
            }
        }

        public bool ShowProgress
        {
            get => _showProgress;
            set
            {
                _showProgress = value;
                OnPropertyChanged("ShowProgress");
            }
        }

        public string CountDown
        {
            get => _countDown;
            set
            {
                _countDown = value;
                OnPropertyChanged("CountDown");
            }
        }

        public string RecordingSecondText
        {
            get => _recordingSecondText;
            set
            {
                _recordingSecondText = value;
                OnPropertyChanged("RecordingSecondText");
            }
        }

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public ICommand StartCommand { get; }
        public ICommand PreviousCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand BackCommand { get; }

        private async void StartCommandHandler(object sender)
        {
            IsBusy = true;

            try
            {
                // Counts down 3, 2, 1 in one-second steps before recording begins.
                for (var i = 3; i > 0; i--)
                {
                    CountDown = i.ToString();
                    await Task.Delay(1000);
                }

                CountDown = null;

                _telePrompterVideo.VideoStart(_file);

                // Reset to 0 before the timer starts; if it were left negative, the first tick
                // would stop the timer.
                _recordSeconds = 0;
                RecordingSecondText = null;
                Device.StartTimer(TimeSpan.FromSeconds(Interval), () =>
                {
                    if (_recordSeconds < 0)
                        return false;
                    _recordSeconds += Interval;
                    RecordingSecondText = _recordSeconds.ToString("0.0");
                    if (ShowProgress)
                    {
                        // With a 30-second limit, 15 recorded seconds give a Progress of 0.5.
                        Progress = _recordSeconds / _model.VideoConfig.LimitSeconds;
                    }

                    if (ShowProgress && _recordSeconds >= _model.VideoConfig.LimitSeconds)
                    {
                        // Finish is queued rather than called here, and returning false ends this
                        // timer at once.
                        Device.BeginInvokeOnMainThread(() => { FinishCommandHandler(null); });
                        return false;
                    }

                    return true;
                });
                // Shows the first text right after recording begins. The IsBusy set at the top of
                // this handler is cleared by the timer that ProcessText starts.
                ProcessText();

                ShowStart = false;
            }
            catch (Exception ex)
            {
                // On failure the countdown is cleared and the Start button is restored, so the
                // user can try again.
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
                ShowStart = true;
                CountDown = null;
                IsBusy = false;
            }
        }

        private void PreviousCommandHandler(object sender)
        {
            ProcessText(true);
        }

        private void NextCommandHandler(object sender)
        {
            ProcessText();
        }

        private async void FinishCommandHandler(object sender)
        {
            IsBusy = true;

            try
            {
                // Stops the recording timer before the video itself, even if VideoStop then
                // throws.
                _recordSeconds = -Interval;

                _telePrompterVideo.VideoStop();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            IsBusy = false;
        }

        private void ProcessText(bool isPrevious = false)
        {
            IsBusy = true;
            if (isPrevious)
            {
                // Moving back never adds a message, and the Previous button is offered only while
                // the index is above 0.
                _currentTextModelIndex--;
            }
            else
            {
                _currentTextModelIndex++;
            }

            // An index past the last text hides the text instead of reading out of range. With no
            // text models at all, the first step shows nothing and offers Finish at once.
            if (_model.TextModels.Count > _currentTextModelIndex)
            {
                var textModel = _model.TextModels[_currentTextModelIndex];

                _telePrompterVideo.Process(textModel);

                ShowText = true;

                if (!isPrevious)
                {
                    // Time is 0 for the first text; otherwise it is the recorded seconds rounded
                    // to one decimal through decimal, for example 12.34 becomes 12.3.
                    Messages.Add(new DocumentSubmitMessageModel
                    {
                        Action = textModel.Action,
                        JourneyVideoMessageId = textModel.JourneyVideoMessageId,
                        Message = string.Join(string.Empty, textModel.TextItemModels.Select(y =>
                            y.Text)),
                        Time = _currentTextModelIndex == 0 ? 0 : Convert.ToDouble(Math.Round(Convert.ToDecimal(_recordSeconds), 1))
                    });
                }
            }
            else
            {
                ShowText = false;
            }

            ShowPrevious = _currentTextModelIndex > 0;
            // Finish replaces Next on the last text; for example, with 3 texts, index 2 shows
            // Finish.
            if (_currentTextModelIndex >= _model.TextModels.Count - 1)
            {
                ShowFinish = true;
                ShowNext = false;
            }
            else
            {
                ShowNext = true;
                ShowFinish = false;
            }

            // IsBusy stays true for five seconds after each change, and returning false makes this
            // timer run only once.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                IsBusy = false;

                return false;
            });
        }
    }
}
