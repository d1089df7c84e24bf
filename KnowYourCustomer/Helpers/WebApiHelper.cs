/*
 * Sends requests to a web API through static helpers that all get the shared platform HTTP client
 * from Client, set it up for the current caller and timeout, send one request and return the body
 * as a string or as bytes. Every helper except Get passes the response to ProcessResponse before
 * reading the body. Client gets the global instance and calls Init on it each time, so the
 * settings from the latest call stay on that one shared client.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;
using Common.XamarinForms.Platform;

namespace KnowYourCustomer.Helpers
{
	public static partial class WebApiHelper
	{
		#region client


		/// <summary>
		/// Timeouts in seconds, passed to Init as timeoutSeconds.
		/// </summary>
		public const int TimeoutNormal = 45;
		public const int TimeoutFile = 360;
		public const int TimeoutVideo = 600;
		/// <summary>
		/// A null accessCode falls back to ModuleHelper.CurrentAccessCode before TryCleanAccessCode
		/// runs, and a null birthDate falls back to ModuleHelper.CurrentBirthDate.
		/// </summary>
		static IDefaultHttpClient Client(string accessCode, string birthDate = null, bool notJson = false, int timeoutSeconds = TimeoutNormal)
		{
			var client = DependencyService.Get<IDefaultHttpClient>(DependencyFetchTarget.GlobalInstance);
			client.Init(ModuleHelper.TryCleanAccessCode(accessCode ?? ModuleHelper.CurrentAccessCode), birthDate ?? ModuleHelper.CurrentBirthDate, App.MyConfig.CustomerIdentifier, notJson, timeoutSeconds);
			return client;
		}
		#endregion



		#region Json RPC

		public async static Task<string> HandlerPost(string uri, string method, object paras, string accessCode)
		{
			// Builds the JSON-RPC envelope with a random id from 0 to 99999. A non-enumerable
			// paras is wrapped in a one-element array, so 5 is sent as [5]. A string is itself
			// IEnumerable, so it is sent as it stands.
			var request = JsonConvert.SerializeObject(new { id = new Random().Next(100000), method = method, paras = paras is System.Collections.IEnumerable ? paras : new object[] { paras } });
			var content = new StringContent(request);
			// The method name also goes in the X-JSON-RPC header.
			content.Headers.Add("X-JSON-RPC", method);
			var response = await Client(accessCode).PostAsync(uri, content);
			ProcessResponse(response);
			return await response.Content.ReadAsStringAsync();
		}

		#endregion



		#region 非Json RPC

		public async static Task<string> Get(string uri, string accessCode = null)
		{
			// Returns the body directly, without a call to ProcessResponse.
			return await Client(accessCode).GetStringAsync(uri);
		}

		public async static Task<string> Post(string uri, IDictionary<string, string> vals, string accessCode)
		{
			// Sends vals form-url-encoded as key=value pairs.
			var content = new FormUrlEncodedContent(vals);
			var response = await Client(accessCode).PostAsync(uri, content);
			ProcessResponse(response);
			return await response.Content.ReadAsStringAsync();
		}

		public async static Task<string> Put(string uri, IDictionary<string, string> vals, string accessCode)
		{
			var content = new FormUrlEncodedContent(vals);
			var response = await Client(accessCode).PutAsync(uri, content);
			ProcessResponse(response);
			return await response.Content.ReadAsStringAsync();
		}

		public async static Task<string> Delete(string uri, string accessCode)
		{
			var response = await Client(accessCode).DeleteAsync(uri);
			ProcessResponse(response);
			return await response.Content.ReadAsStringAsync();
		}
		#endregion

		#region Json 

		public async static Task<string> JsonPost(string uri, object obj, string accessCode, string birthDate, bool isLongTimeout)
		{
			var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
			// isLongTimeout picks 360 seconds instead of 45.
			var response = await Client(accessCode, birthDate, false, isLongTimeout ? TimeoutFile : TimeoutNormal).PostAsync(uri, content);
			ProcessResponse(response);
			return await response.Content.ReadAsStringAsync();
		}

		public async static Task<byte[]> JsonPostReturnFile(string uri, object obj, string accessCode)
		{
			var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
			// Passes notJson as true because the body is read back as raw bytes.
			var response = await Client(accessCode, null, true).PostAsync(uri, content);
			ProcessResponse(response);
			return await response.Content.ReadAsByteArrayAsync();
		}

		public async static Task<string> JsonPut(string uri, object obj, string accessCode)
		{
			var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
			var response = await Client(accessCode).PutAsync(uri, content);
			ProcessResponse(response);
			return await response.Content.ReadAsStringAsync();
		}
		#endregion



		#region File Upload

		public async static Task<string> FilePost(string uri, string fileName, byte[] bytes, object obj, string accessCode, int timeoutSeconds)
		{
			// A new GUID is used as the multipart boundary on each call.
			var multipartContent = new MultipartFormDataContent(Guid.NewGuid().ToString());
			var data = new ByteArrayContent(bytes);
			// The bytes go in the form field "file" under the caller's fileName.
			multipartContent.Add(data, "file", fileName);
			if (obj != null)
			{
				var json = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
				// The optional JSON model is sent as a second part, "model", named model.json.
				multipartContent.Add(json, "model", "model.json");
			}
			// Uses the caller's timeout, such as TimeoutVideo for 600 seconds.
			var response = await Client(accessCode, null, false, timeoutSeconds).PostAsync(uri, multipartContent);
			ProcessResponse(response);
			return await response.Content.ReadAsStringAsync();
		}



		#endregion
	}
}
