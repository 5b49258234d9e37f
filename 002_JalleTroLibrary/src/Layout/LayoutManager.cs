/*
 * Turns layout JSON into a Root object graph and back with Json.NET default settings, so property
 * names match case-insensitively when reading.
 */
using Newtonsoft.Json;
using JalleTro.Library.Enum;

namespace JalleTro.Library.Layout
{
    public static class LayoutManager
    {
        #region Methods

        public static Root FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Root>(json);
        }

        public static string ToJson(Root root)
        {
            return JsonConvert.SerializeObject(root);
        }

        #endregion
    }
}
