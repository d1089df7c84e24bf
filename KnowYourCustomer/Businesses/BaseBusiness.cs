/*
 * Gives derived business classes HTTP calls to a backend picked by the first character of an
 * endpoint hint, plus JSON and byte storage in a folder for the current access code. Each request
 * builds a URI from endpoint, controller, action and optional query, sends it through
 * WebApiHelper, and turns the text reply into T with Json.NET. Most wrappers log a failure, try to
 * show an error notice and return default(T); those with throwError set rethrow instead, and
 * FilePost has no handler at all. Replies from the JSON post, JSON put and file post calls pass
 * through Process. The storage calls get a file helper from the DependencyService on first use and
 * clean each key before using it as a file name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace KnowYourCustomer.Businesses
{
    public abstract class BaseBusiness
    {
        /// <summary>
        /// Holds the file helper once the FileHelper property has fetched it, so the lookup runs
        /// only once per instance.
        /// </summary>
        private IFileHelper _fileHelper;
        /// <summary>
        /// Picks a label and a configured URL from the hint's leading character. A null, empty or
        /// unmatched hint gives an empty key and the production endpoint. Example: "+x" gives
        /// ("DEV", ServiceEndpointDev) and "_x" gives ("UAT", ServiceEndpointUat).
        /// </summary>
        private static KeyValuePair<string, string> EndPointMap(string endPointHint)
        {
            var key = "";
            var value = App.MyConfig.ServiceEndpointProd;
            // This if has no braces, so the whole else-if chain below is its body.
            if (!string.IsNullOrEmpty(endPointHint))
                if (endPointHint.StartsWithIgnoreCase("*"))
                {
                    key = "LOCAL";
                    value = App.MyConfig.ServiceEndpointLocal;
                }
                else if (endPointHint.StartsWithIgnoreCase("+"))
                {
                    key = "DEV";
                    value = App.MyConfig.ServiceEndpointDev;
                }
                else if (endPointHint.StartsWithIgnoreCase("-"))
                {
                    key = "STAGE";
                    value = App.MyConfig.ServiceEndpointStage;
                }
                else if (endPointHint.StartsWithIgnoreCase("="))
                {
                    key = "DEMO";
                    value = App.MyConfig.ServiceEndpointDemo;
                }
                else if (endPointHint.StartsWithIgnoreCase("_"))
                {
                    key = "UAT";
                    value = App.MyConfig.ServiceEndpointUat;
                }
            return new KeyValuePair<string, string>(key, value);
        }

        /// <summary>
        /// Each call maps the hint again; only the label is returned.
        /// </summary>
        public static string EndPointKey(string endPointHint)
        {
            return EndPointMap(endPointHint).Key;
        }

        public static string EndPointValue(string endPointHint)
        {
            return EndPointMap(endPointHint).Value;
        }



        /// <summary>
        /// Builds "?k=v&amp;k2=v2" with keys and values URL-encoded, so {"q":"a b"} gives "?q=a+b".
        /// ConcateUri only calls this with a non-empty dictionary, so a bare "?" never comes out.
        /// </summary>
        private string ToQueryString(IDictionary<string, string> vals)
        {
            var pairs = vals.Select(x =>
                string.Format("{0}={1}", WebUtility.UrlEncode(x.Key), WebUtility.UrlEncode(x.Value)));

            return "?" + string.Join("&", pairs);
        }

        /// <summary>
        /// Produces "{endpoint}/{controller}{/action}{query}". A null or empty action adds no
        /// slash, and string.Format writes a null query as nothing. Example: hint "-", controller
        /// "User", action "Get", vals {id=5} gives "&lt;stage endpoint&gt;/User/Get?id=5".
        /// </summary>
        protected string ConcateUri(string endPointHint, string controller, string action,
            IDictionary<string, string> vals = null)
        {
            if (!string.IsNullOrEmpty(action))
                action = string.Format("/{0}", action);

            string query = null;

            if (vals != null && vals.Count > 0)
                query = ToQueryString(vals);

            return string.Format("{0}/{1}{2}{3}", EndPointValue(endPointHint), controller, action, query);
        }

        /// <summary>
        /// A null or empty reply gives default(T) without parsing. For bool targets the text is
        /// lowercased first. If parsing fails and T is string, the raw reply is returned as is, so
        /// a plain-text body still reaches string callers; other types get default(T).
        /// </summary>
        private T Deserialize<T>(string str)
        {
            if (string.IsNullOrEmpty(str)) return default(T);
            if (typeof(T) == typeof(bool)) str = str.ToLower();
            try
            {
                return JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                if (typeof(T) == typeof(string))
                    return (T) (object) str;
                return default(T);
            }
        }

        /// <summary>
        /// The vals go into the query string. Both request and parse failures are caught, so
        /// callers cannot tell a failure apart from a null or default reply.
        /// </summary>
        protected async Task<T> Get<T>(string endPointHint, string controller, string action,
            IDictionary<string, string> vals = null)
        {
            try
            {
                var res = await WebApiHelper.Get(ConcateUri(endPointHint, controller, action, vals));
                return Deserialize<T>(res);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            return default(T);
        }

        /// <summary>
        /// A controller ending in ".ashx" is sent as a handler post: the URI has no action, the
        /// action goes as a separate argument, and the reply is read as an ApiWrapper. Any other
        /// controller gets a form post, where paras is cast with 'as', so a value that is not a
        /// string dictionary is passed on as null.
        /// </summary>
        protected async Task<T> Post<T>(string endPointHint, string controller, string action, object paras,
            bool throwError = false)
        {
            try
            {
                if (controller.EndsWith(".ashx"))
                {
                    var res = await WebApiHelper.HandlerPost(ConcateUri(endPointHint, controller, null), action, paras,
                        endPointHint);
                    var wrapper = JsonConvert.DeserializeObject<ApiWrapper<T>>(res);
                    // A non-empty error from the server becomes an exception, which the catch
                    // below logs and then either rethrows or reports.
                    if (!string.IsNullOrEmpty(wrapper.error)) throw new Exception(wrapper.error);
                    return wrapper.result;
                }
                else
                {
                    var res = await WebApiHelper.Post(ConcateUri(endPointHint, controller, action),
                        paras as IDictionary<string, string>, endPointHint);
                    return Deserialize<T>(res);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                // After logging, a bare throw keeps the original stack and skips the error notice.
                if (throwError) throw;
                await NotifyHelper.TryNotifyError();
            }

            return default(T);
        }

        /// <summary>
        /// Sends vals as the request body, not as a query string.
        /// </summary>
        protected async Task<T> Put<T>(string endPointHint, string controller, string action,
            IDictionary<string, string> vals)
        {
            try
            {
                var res = await WebApiHelper.Put(ConcateUri(endPointHint, controller, action), vals, endPointHint);
                return Deserialize<T>(res);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            return default(T);
        }

        /// <summary>
        /// The vals go into the query string, as with Get.
        /// </summary>
        protected async Task<T> Delete<T>(string endPointHint, string controller, string action,
            IDictionary<string, string> vals = null)
        {
            try
            {
                var res = await WebApiHelper.Delete(ConcateUri(endPointHint, controller, action, vals), endPointHint);
                return Deserialize<T>(res);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            return default(T);
        }

        /// <summary>
        /// The birth date and long-timeout flag are only passed on to WebApiHelper.
        /// </summary>
        protected async Task<T> JsonPost<T>(string endPointHint, string controller, string action, object obj,
            bool throwError = false, string birthDate = null,bool isLongTimeout = false)
        {
            try
            {
                var res = await WebApiHelper.JsonPost(ConcateUri(endPointHint, controller, action), obj, endPointHint,
                    birthDate,isLongTimeout);
                var ret = Deserialize<T>(res);
                Process(ret);
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                if (throwError) throw;
                await NotifyHelper.TryNotifyError();
            }

            return default(T);
        }

        /// <summary>
        /// Posts to a full URL without building one. The access code is passed in the slot where
        /// other calls pass the endpoint hint.
        /// </summary>
        protected async Task<T> JsonPost<T>(string accessCode, string url, object obj, bool throwError = false,
            string birthDate = null,bool isLongTimeout = false)
        {
            try
            {
                var res = await WebApiHelper.JsonPost(url, obj, accessCode, birthDate, isLongTimeout);
                var ret = Deserialize<T>(res);
                Process(ret);
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                if (throwError) throw;
                await NotifyHelper.TryNotifyError();
            }

            return default(T);
        }

        /// <summary>
        /// Gives the raw reply bytes, or null after a logged failure.
        /// </summary>
        protected async Task<byte[]> JsonPostReturnFile(string endPointHint, string controller, string action,
            object obj)
        {
            try
            {
                return await WebApiHelper.JsonPostReturnFile(ConcateUri(endPointHint, controller, action), obj,
                    endPointHint);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            return null;
        }

        /// <summary>
        /// Same flow as JsonPost but with no option to rethrow.
        /// </summary>
        protected async Task<T> JsonPut<T>(string endPointHint, string controller, string action, object obj)
        {
            try
            {
                var res = await WebApiHelper.JsonPut(ConcateUri(endPointHint, controller, action), obj, endPointHint);
                var ret = Deserialize<T>(res);
                Process(ret);
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            return default(T);
        }

        /// <summary>
        /// Has no try/catch, so request and parse errors reach the caller. The timeout is only
        /// passed on to WebApiHelper.
        /// </summary>
        protected async Task<T> FilePost<T>(string endPointHint, string controller, string action, string filename,
            byte[] bytes, object obj, int timeout)
        {
            var res = await WebApiHelper.FilePost(ConcateUri(endPointHint, controller, action), filename, bytes, obj,
                endPointHint, timeout);
            var ret = Deserialize<T>(res);
            Process(ret);
            return ret;
        }

        private IFileHelper FileHelper
        {
            get { return _fileHelper ?? (_fileHelper = DependencyService.Get<IFileHelper>()); }
        }

        /// <summary>
        /// Reads the stored text for the key under the current access-code folder. It returns null
        /// when the text is empty or on any error, and shows no error notice.
        /// </summary>
        protected async Task<T> ModelGet<T>(string key) where T : BaseModel
        {
            try
            {
                var str = await FileHelper.ReadTextAsync(ModuleHelper.CurrentAccessCodeAsPath,
                    key.ReplaceInvalidIoCharacters());
                if (!string.IsNullOrEmpty(str))
                    return JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// Writes the model as JSON to the same path that ModelGet reads for that key, replacing
        /// what was there. Errors are not caught here.
        /// </summary>
        protected async Task ModelSave(string key, BaseModel model)
        {
            var json = JsonConvert.SerializeObject(model);
            await
                FileHelper.WriteTextAsync(ModuleHelper.CurrentAccessCodeAsPath, key.ReplaceInvalidIoCharacters(), json);
        }

        /// <summary>
        /// Uses the same folder and key cleaning as ModelSave, so it removes what was saved under
        /// that key.
        /// </summary>
        protected async Task FileDelete(string key)
        {
            await FileHelper.DeleteAsync(ModuleHelper.CurrentAccessCodeAsPath, key.ReplaceInvalidIoCharacters());
        }

        /// <summary>
        /// The path is passed as given, without the access-code folder or key cleaning.
        /// </summary>
        protected void DirectoryDelete(string relativePath)
        {
            FileHelper.DeleteDirectory(relativePath);
        }

        protected async Task FileSave(string key, byte[] bytes)
        {
            await FileHelper.WriteAsync(ModuleHelper.CurrentAccessCodeAsPath, key.ReplaceInvalidIoCharacters(), bytes);
        }

        /// <summary>
        /// Wraps the bytes read for the key in a MemoryStream, which the caller should dispose.
        /// </summary>
        protected async Task<Stream> FileGetStream(string key)
        {
            return new MemoryStream(await FileHelper.ReadAsync(ModuleHelper.CurrentAccessCodeAsPath,
                key.ReplaceInvalidIoCharacters()));
        }

        protected async Task<byte[]> FileGetArray(string key)
        {
            return await FileHelper.ReadAsync(ModuleHelper.CurrentAccessCodeAsPath, key.ReplaceInvalidIoCharacters());
        }

        /// <summary>
        /// Gives the full path for a key under the current access-code folder, using the same key
        /// cleaning as the read and write calls.
        /// </summary>
        public string FilePathGet(string key)
        {
            return FileHelper.GetFilePath(ModuleHelper.CurrentAccessCodeAsPath, key.ReplaceInvalidIoCharacters());
        }

        /// <summary>
        /// Only base response models whose Success equals false change: their ReturnCode becomes
        /// ServerError. Any other object, including null, is left as is.
        /// </summary>
        private void Process(object model)
        {
            var baseResponse = model as TALNEVEX.Mobile.Core.Models.BaseResponseModel;
            if (baseResponse != null)
                if (baseResponse.Success == false)
                    baseResponse.ReturnCode = TALNEVEX.Mobile.Core.ReturnCodes.ServerError;
        }
    }
}
