/*
 * Holds the server, the endpoint template, the headers and the placeholder values that
 * WebRequestHelper reads to build one request.
 */
using System.Collections.Generic;

namespace JalleTro.Library.Web
{
    public class WebRequestConfig
    {
        public string Server { get; set; }
        public string EndPoint { get; set; }
        internal Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        internal Dictionary<string, object> Params { get; } = new Dictionary<string, object>();

        public void AddHeaderParam(string name, string value)
        {
            // Setting the same header name again overwrites the earlier value.
            Headers[name] = value;
        }

        public void AddParam(string placeholder, object value)
        {
            Params[placeholder] = value;
        }

        internal string Url
        {
            get
            {
                var endPoint = EndPoint ?? "";
                foreach (var param in Params)
                {
                    // Each placeholder is replaced everywhere it occurs by its escaped value. For
                    // example, EndPoint "users/{id}" with AddParam("{id}", "a b") gives
                    // "users/a%20b", and Url then prepends Server and a slash.
                    endPoint = endPoint.Replace(param.Key, System.Uri.EscapeDataString(System.Convert.ToString(param.Value, System.Globalization.CultureInfo.InvariantCulture)));
                }
                return Server + "/" + endPoint;
            }
        }
    }
}
