using System;
using System.Net.Http;

namespace KnowYourCustomer.Helpers
{
	public static partial class WebApiHelper
	{
		/// <summary>
		/// A reply that is not a success throws InvalidOperationException whose message ends in
		/// "--" and the reply's text, so a caller can show what the server said, e.g.
		/// "500 Internal Server Error--OutdatedVersion".
		/// </summary>
		static void ProcessResponse(HttpResponseMessage response)
		{
			if (response.IsSuccessStatusCode)
			{
				return;
			}

			// The content is already buffered by HttpClient, so reading it here does not block.
			var text = response.Content?.ReadAsStringAsync().Result;
			throw new InvalidOperationException($"{(int)response.StatusCode} {response.ReasonPhrase}--{text}");
		}
	}
}
