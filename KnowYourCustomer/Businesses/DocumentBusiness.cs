/*
 * Document-related server calls built on BaseBusiness's JsonPost and FilePost helpers, plus a
 * background file upload through CrossFileUploader. Upload stores its arguments in a static
 * UploadParameterClass, attaches three event handlers to the shared uploader, and starts the
 * transfer without awaiting it. The progress handler maps the transfer onto the first 80 points of
 * a 0–100 bar. The completion handler parses the server reply, then posts the model to a
 * server-supplied processing URL while a one-second timer creeps the bar toward 99. It finally
 * jumps to 100 and raises the success or error callback on the main thread. Because the state is
 * static, only the most recent Upload call is tracked.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.FileUploader;
using Plugin.FileUploader.Abstractions;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Models;
using TALNEVEX.Mobile.Core.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace KnowYourCustomer.Businesses
{
    public class DocumentBusiness : BaseBusiness
    {
        public async Task<DocumentCreatePackageResponseModel> CreatePackage(DocumentCreatePackageModel model)
        {
            return await JsonPost<DocumentCreatePackageResponseModel>(model.AccessCode, "document", "create-package", model, false, null, false);
        }

        public async Task<BaseResponseModel> Submit(byte[] bytes, DocumentSubmitModel model)
        {
            // Video submissions get WebApiHelper.TimeoutVideo and all others get TimeoutFile. The
            // Guid travels with the bytes as a separate argument.
            return await FilePost<BaseResponseModel>(model.AccessCode, "document", "submit", model.Guid, bytes, model, model.IsVideo ? WebApiHelper.TimeoutVideo : WebApiHelper.TimeoutFile);
        }

        public async Task<BaseResponseModel> IdentityUploadAndVerifyAndSubmit(byte[] bytes, DocumentIdentityUploadAndVerifyModel model)
        {
            return await FilePost<BaseResponseModel>(model.AccessCode, "document", "identity-upload-and-verify-and-submit", model.Guid, bytes, model, WebApiHelper.TimeoutFile);
        }

        public async Task<BaseResponseModel> Finish(DocumentFinishModel model)
        {
            return await JsonPost<BaseResponseModel>(model.AccessCode, "document", "finish", model, true, null, true);
        }

        public async Task<DocumentTelePrompterVideoGetDataResponseModel> TelePrompterVideoGetData(TALNEVEX.Mobile.Core.Models.BaseModel model)
        {
            return await JsonPost<DocumentTelePrompterVideoGetDataResponseModel>(model.AccessCode, "document", "tele-prompter-video-get-data", model, true, null, false);
        }

        /// <summary>
        /// This field is shared by every DocumentBusiness instance and read by all three event
        /// handlers. A second Upload call replaces it, so events still arriving from an earlier
        /// transfer then update the newer call's model and callbacks.
        /// </summary>
        private static UploadParameterClass _uploadParameterClass;

        public void Upload(DocumentSubmitModel model, DocumentUploadModel uploadModel, int length, string filePath
            , Action successAction
            , Action errorAction
            , Action<double> progressAction)
        {
            // UploadPart 0.8 gives the raw transfer the range 0–80 of the progress bar. For
            // example, a plugin report of 50% becomes 40. The timer in the completion handler
            // fills the rest while the server processes the file.
            _uploadParameterClass = new UploadParameterClass()
            {
                UploadPart = .8,
                Length = length,
                SuccessAction = successAction,
                ErrorAction = errorAction,
                ProgressAction = progressAction,
                UploadModel = uploadModel,
                Model = model
            };

            // Removing each handler before adding it keeps exactly one subscription per handler on
            // the shared CrossFileUploader.Current, however often Upload runs. Removing a handler
            // that was never attached does nothing.
            CrossFileUploader.Current.FileUploadProgress -= OnCurrentOnFileUploadProgress;
            CrossFileUploader.Current.FileUploadProgress += OnCurrentOnFileUploadProgress;

            CrossFileUploader.Current.FileUploadError -= OnCurrentOnFileUploadError;
            CrossFileUploader.Current.FileUploadError += OnCurrentOnFileUploadError;

            CrossFileUploader.Current.FileUploadCompleted -= OnCurrentOnFileUploadCompleted;
            CrossFileUploader.Current.FileUploadCompleted += OnCurrentOnFileUploadCompleted;

            string uri = ConcateUri(model.AccessCode, "document", "upload", null);

            // The request body carries only the file, so identification travels in headers. The
            // access code is cleaned and falls back to ModuleHelper.CurrentAccessCode when the
            // model's is null, and the whole model goes as JSON.
            var headers = new Dictionary<string, string>
                {
                    { "talnevex-access-code", ModuleHelper.TryCleanAccessCode(model.AccessCode ?? ModuleHelper.CurrentAccessCode) },
                    { "talnevex-birth-date", ModuleHelper.CurrentBirthDate },
                    { "model", JsonConvert.SerializeObject(model) }
                };

            // The returned task is not awaited, so Upload returns at once. Its outcome reaches the
            // caller only through the handlers subscribed above.
            CrossFileUploader.Current.UploadFileAsync(uri,
                new FilePathItem("file", filePath),
                headers, null, null);
        }

        /// <summary>
        /// An async void handler cannot pass exceptions to a caller; they surface on the
        /// synchronization context instead, so the outer try/catch logs everything.
        /// </summary>
        private async void OnCurrentOnFileUploadCompleted(object sender, FileUploadResponse response)
        {
            try
            {
                DocumentUploadResponseModel uploadResponseModel = null;

                try
                {
                    // A reply that is not valid JSON is logged and leaves uploadResponseModel
                    // null. That falls into the else branch below and raises ErrorAction.
                    uploadResponseModel = JsonConvert.DeserializeObject<DocumentUploadResponseModel>(response.Message);
                }
                catch
                {
                    LogHelper.LogError(new Exception($"Deserialization fails for {response.Message}"));
                }

                if (uploadResponseModel?.ReturnCode == TALNEVEX.Mobile.Core.ReturnCodes.Success)
                {
                    // This flag makes the processing post run once per Upload call, even if the
                    // completed event fires again. Each Upload call creates a fresh object, which
                    // resets the flag.
                    if (!_uploadParameterClass.UploadPartFinished)
                    {
                        _uploadParameterClass.UploadPartFinished = true;
                        // The server's temporary path for the uploaded file is copied into the
                        // model before the model is posted to the processing URL.
                        _uploadParameterClass.Model.TempFilePath = uploadResponseModel.TempFilePath;

                        BaseResponseModel result = null;

                        try
                        {
                            #region timer process
                            // Each tick adds one while Current is at most 99, and returning false
                            // stops the timer. Starting from 80, ticks reach 99 and then stop
                            // because 99 < 99 is false. A fractional start such as 80.4 ends at
                            // 99.4.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                if (_uploadParameterClass.Current <= 99)
                                {
                                    _uploadParameterClass.Current++;
                                }
                                if (_uploadParameterClass.ProgressAction != null)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        _uploadParameterClass.ProgressAction.Invoke(_uploadParameterClass.Current);
                                    });
                                }

                                return !_uploadParameterClass.IsEnd
                                       && _uploadParameterClass.Current < 99;
                            });

                            // The post waits for file tasks registered earlier with ModuleHelper.
                            // It then registers its own task, so later uploads wait on it and
                            // processing posts run one at a time.
                            await ModuleHelper.PreviousTasksWaitFinish();

                            var task = JsonPost<BaseResponseModel>(_uploadParameterClass.Model.AccessCode, uploadResponseModel.UploadProcessUrl,
                                _uploadParameterClass.Model);

                            ModuleHelper.SetPreviousFileTask(task);

                            result = await task;
                            // Setting IsEnd stops the timer at its next tick. If the post throws,
                            // this line is skipped and the timer keeps running until Current
                            // reaches 99.
                            _uploadParameterClass.IsEnd = true;

                            if (_uploadParameterClass.ProgressAction != null)
                            {
                                // Current is forced to 100 only when a progress callback exists.
                                // The half-second delay lets the full bar show before the success
                                // or error callback is queued.
                                _uploadParameterClass.Current = 100;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    _uploadParameterClass.ProgressAction.Invoke(_uploadParameterClass.Current);
                                });

                                await Task.Delay(500);
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // A failed post is only logged here. result stays null, so the check
                            // below routes to ErrorAction.
                            LogHelper.LogError(ex);
                        }

                        if (result?.ReturnCode == TALNEVEX.Mobile.Core.ReturnCodes.Success)
                        {
                            // we send all to 100 instead of sending unsent to 100
                            _uploadParameterClass.UploadModel.UploadedSize = _uploadParameterClass.Length;

                            if (_uploadParameterClass.SuccessAction != null)
                            {
                                Device.BeginInvokeOnMainThread(_uploadParameterClass.SuccessAction);
                            }
                        }
                        else
                        {
                            if (_uploadParameterClass.ErrorAction != null)
                            {
                                Device.BeginInvokeOnMainThread(_uploadParameterClass.ErrorAction);
                            }
                        }

                        result = null;
                    }
                }
                else
                {
                    if (_uploadParameterClass.ErrorAction != null)
                    {
                        Device.BeginInvokeOnMainThread(_uploadParameterClass.ErrorAction);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Progress is reported only when it rises by at least one point above Current, which
        /// throttles callbacks. Example: Length 1000, plugin 50% gives 40. If Current is 38.5,
        /// UploadedSize becomes floor(1000*40/100)=400, ProgressAction receives 40, and Current
        /// becomes 40.
        /// </summary>
        private void OnCurrentOnFileUploadProgress(object sender, FileUploadProgress progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var percentage = progress.Percentage * _uploadParameterClass.UploadPart;

                if (percentage - _uploadParameterClass.Current >= 1)
                {
                    _uploadParameterClass.UploadModel.UploadedSize = Convert.ToInt32(Math.Floor(_uploadParameterClass.Length * percentage / 100));

                    if (_uploadParameterClass.ProgressAction != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _uploadParameterClass.ProgressAction.Invoke(percentage);
                        });
                    }

                    _uploadParameterClass.Current = percentage;
                }
            });
        }

        /// <summary>
        /// Transfer failures are logged with the uploader's message, and the caller's error
        /// callback is queued on the main thread.
        /// </summary>
        private void OnCurrentOnFileUploadError(object sender, FileUploadResponse response)
        {
            LogHelper.LogError(new Exception(response.Message));

            if (_uploadParameterClass.ErrorAction != null)
            {
                Device.BeginInvokeOnMainThread(_uploadParameterClass.ErrorAction);
            }
        }

        /// <summary>
        /// Per-upload state shared by the event handlers. Length is the total size used to compute
        /// UploadedSize. Current is the 0–100 progress value written by both the progress handler
        /// and the timer.
        /// </summary>
        public class UploadParameterClass
        {
            public int Length { get; set; }
            public double Current { get; set; }
            public double UploadPart { get; set; }
            public DocumentUploadModel UploadModel { get; set; }
            public Action SuccessAction { get; set; }
            public Action ErrorAction { get; set; }
            public Action<double> ProgressAction { get; set; }
            public bool IsEnd { get; set; }
            public DocumentSubmitModel Model { get; set; }
            public bool UploadPartFinished { get; set; }
        }
    }
}
