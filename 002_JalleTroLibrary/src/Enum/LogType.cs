/*
 * Alert is 0, so a LogResult whose LogType is never set counts as Alert.
 */
namespace JalleTro.Library.Enum
{
    public enum LogType
    {
        Alert = 0,
        Error = 1
    }
}
