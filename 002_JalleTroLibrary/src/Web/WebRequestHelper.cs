/*
 * Sends JSON requests with HttpWebRequest to the URL a WebRequestConfig builds, writes any body as
 * JSON, and returns the response text, which Get and Post deserialize into the caller's type.
 * Every public method goes through Send, so the configured headers apply to all of them.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalleTro.Library.ContractResolvers;

namespace JalleTro.Library.Web
{
    public class WebRequestHelper
    {
        /// <summary>
        /// Used only for outgoing bodies. Responses are read with JsonConvert's default settings,
        /// so this resolver does not shape deserialization.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { ContractResolver = new FirstLetterLowercaseContractResolver() };
        private readonly WebRequestConfig _config;

        public WebRequestHelper(WebRequestConfig config)
        {
            _config = config;
        }

        public async Task<T> Get<T>()
        {
            return JsonConvert.DeserializeObject<T>(await Send("GET", null, null));
        }

        public async Task<T> Post<T>(object body)
        {
            return JsonConvert.DeserializeObject<T>(await Send("POST", body, null));
        }

        /// <summary>
        /// For callers that need the response headers: Send passes them back through the callback
        /// before returning the body, so read receives both the raw JSON and the headers.
        /// </summary>
        public async Task<T> Post<T>(object body, Func<string, WebHeaderCollection, T> read)
        {
            WebHeaderCollection headers = null;
            var json = await Send("POST", body, h => headers = h);
            return read(json, headers);
        }

        /// <summary>
        /// Put and Delete read the response but discard its text.
        /// </summary>
        public Task Put(object body)
        {
            return Send("PUT", body, null);
        }

        public Task Delete(object body)
        {
            return Send("DELETE", body, null);
        }

        // Non-2xx answers surface as WebException (ProtocolError) with the response readable.
        private async Task<string> Send(string method, object body, Action<WebHeaderCollection> onHeaders)
        {
#pragma warning disable SYSLIB0014
            var request = (HttpWebRequest)WebRequest.Create(_config.Url);
#pragma warning restore SYSLIB0014
            request.Method = method;
            request.Accept = "application/json";
            foreach (var header in _config.Headers)
            {
                request.Headers[header.Key] = header.Value;
            }
            // Headers and ContentType are set before the request stream is opened, because
            // HttpWebRequest rejects header changes once writing has started. A null body sends no
            // content at all.
            if (body != null)
            {
                request.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, _settings));
                using (var stream = await request.GetRequestStreamAsync())
                {
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
            using (var response = (HttpWebResponse)await request.GetResponseAsync())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                onHeaders?.Invoke(response.Headers);
                return await reader.ReadToEndAsync();
            }
        }
    }
}
