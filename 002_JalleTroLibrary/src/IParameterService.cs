/*
 * Defines a store that maps string keys to string values and can be emptied in one call.
 */
namespace JalleTro.Library
{
    public interface IParameterService
    {
        void DeleteAll();
        string Get(string key);
        void Set(string key, string value);
        
    }
}
