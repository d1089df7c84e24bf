/*
 * Runs the document finish on a background thread, waiting for module photo uploads to settle and
 * then calling the document business finish. It drives a shared progress bar as it goes. The bar
 * moves from 0.15 toward 0.50 with uploaded photo bytes. A one-second timer then creeps it toward
 * 0.99 while the finish call blocks, and success sets it to 1 and deletes the wizard data. Any
 * exception thrown in the body, cancellation included, is logged and returns false, with the error
 * notice scheduled on the main thread.
 */
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using KnowYourCustomer.Views.Control;
using TALNEVEX.Mobile.Modules;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modular
{
    public partial class FinishDocumentPage : FinishDocumentPageXaml
    {
        /// <summary>
        /// Resolves to true only when the finish call returns Success; every failure inside the
        /// body is caught and turned into false.
        /// </summary>
        protected Task<bool> Finish(CancellationToken cancelToken)
        {
            return Task.Run(async () =>
            {
                using (new BackgroundTask())
                {
                    // Queued to the main thread on failure: it disables cancelling on the progress
                    // bar, then shows the error notice.
                    Action cancelFinish = async () =>
                    {
                        ContentViewCommonProgressBar?.Cancellable(false);
                        await NotifyHelper.TryNotifyError();
                    };

                    try
                    {
                        const double globalStart = 0.15;
                        const double globalRun = 0.35;

                        var photoDics = ModuleHelper.PhotoGuidDic;

                        var accessCode = ViewModel.AccessCode;

                        CommonProgressBarReport(globalStart);
                        // Awaited with the token, so a cancel during this wait also lands in the
                        // catch below.
                        await WaitBeforeFinish(cancelToken);

                        var totalSize = photoDics.Sum(x => x.Value.TotalSize);
                        var uploadedSize = 0;

                        var isEnd = false;
                        var currentProgress = globalStart;
                        // When no module is in progress and no photo bytes are tracked, the wait
                        // is skipped and the bar stays at 0.15 until the timer starts.
                        if (ModuleHelper.ModuleStatusGetInProgress().Count > 0 || totalSize > 0)
                        {
                            var counter = 0;
                            while (true)
                            {
                                // Cancellation is checked on each pass, and the one-second delay
                                // also observes the token. A cancel in either place ends up in the
                                // catch.
                                cancelToken.ThrowIfCancellationRequested();
                                foreach (var item in RequiredMyDocumentUploads)
                                {
                                    // A single required upload in Error aborts the whole finish,
                                    // rather than waiting for it.
                                    if (item.Status == CommonStatus.Error)
                                    {
                                        throw new Exception($"Error detected in final upload for {item.ViewModel.ModuleModel.ModuleIdentifier}");
                                    }
                                }
                                await Task.Delay(1000, cancelToken);
                                // While any module is still in progress, the bar is not updated
                                // and the counter does not advance.
                                if (ModuleHelper.ModuleStatusGetInProgress().Count > 0)
                                {
                                    continue;
                                }

                                // The total is taken again, as a module in progress may have
                                // added photos since the wait began.
                                totalSize = photoDics.Sum(x => x.Value.TotalSize);
                                uploadedSize = photoDics.Sum(x => x.Value.UploadedSize);
                                // Maps uploaded bytes onto the 0.15–0.50 band of the bar: with
                                // totalSize 200 and uploadedSize 100 the value is 0.15 + 0.35 *
                                // 0.5 = 0.325. A zero total, when a module was in progress but no
                                // photo is tracked, counts as all uploaded.
                                currentProgress = globalStart + (totalSize > 0 ? globalRun * uploadedSize / totalSize : globalRun);
                                CommonProgressBarReport(currentProgress);

                                if (uploadedSize >= totalSize)
                                {
                                    break;
                                }

                                // Counts only passes that reach here, about one per second. A
                                // warning is logged at 10, 20, 30 seconds and so on, but the loop
                                // keeps waiting.
                                if (++counter % 10 == 0)
                                {
                                    LogHelper.LogError(new Exception($"Warning: Final upload not finish in {counter} seconds"));
                                }
                            }
                        }

                        //for common ux
                        {
                            isEnd = false;
                            // Shares currentProgress and isEnd with this method. Starting from
                            // 0.50, it reaches 0.99 after 49 ticks and stops then, or on the first
                            // tick after isEnd is set.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                if (currentProgress < 0.99) { currentProgress += 0.01; }
                                CommonProgressBarReport(currentProgress);
                                return !isEnd && currentProgress < 0.99;
                            });
                        }

                        // Blocking on Result holds this background thread until the call
                        // completes, and the token cannot interrupt it.
                        var result = _documentBusiness.Finish(new TALNEVEX.Mobile.Core.Models.DocumentFinishModel
                        {
                            AccessCode = accessCode,
                            PackageId = ModuleHelper.CurrentPackageId,
                            MinimumDocumentCount = photoDics.Count,
                            QualityCheckModel = _qualityCheckModel,
                            IgnoreTermAndCondtion = ViewModel.IgnoreTermAndCondtion,
                        }).Result;

                        isEnd = true;
                        currentProgress = 1;

                        // A non-success code is raised as an exception so it takes the same
                        // log-and-notify path as other failures.
                        if (result.ReturnCode != TALNEVEX.Mobile.Core.ReturnCodes.Success)
                        {
                            throw new Exception();
                        }

                        // Wizard data is deleted only after a successful finish.
                        WizardBusiness.InfoDataDelete();
                        CommonProgressBarReport(1);
                        // The finish has succeeded, so a cancel in this pause no longer counts.
                        await Task.Delay(1000);

                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError(ex);

                        _cancelTokenSource = null;
                        Device.BeginInvokeOnMainThread(cancelFinish);
                        return false;
                    }
                }
            }, cancelToken);
        }
    }

    /// <summary>
    /// Non-generic base that fixes the page's model type to FinishViewModel.
    /// </summary>
    public abstract class FinishDocumentPageXaml : ModelBoundContentPage<ViewModels.Module.FinishViewModel>
    {
    }
}
