/*
 * Holds one key and value pair; Key is the table key, so each key appears at most once.
 */
namespace JalleTro.Library
{
    public class Parameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
