/*
 * Turns an HTML fragment into plain text by deleting tags and then decoding entities.
 */
using System.Web;
using System.Text.RegularExpressions;

namespace JalleTro.Droid.Extensions
{
    public static class StringExtensions
    {
        public static string RemoveHtmlTags(this string str)
        {
            // Tags are removed before decoding, so an encoded "&lt;b&gt;" ends up as a literal
            // "<b>" in the output. A null input throws inside Regex.Replace.
            return HttpUtility.HtmlDecode(Regex.Replace(str, "<.*?>", string.Empty));
        }
    }
}
