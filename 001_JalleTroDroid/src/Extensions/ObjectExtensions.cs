/*
 * Unwraps a Java.Lang.Object wrapper into the .NET object it holds by reading a public property
 * named "Instance" through reflection.
 */
namespace JalleTro.Droid.Extensions
{
    using Java.Lang;

    public static class ObjectExtensions
    {
        public static T ToNet<T>(this Object obj) where T : class
        {
            if (obj == null)
            {
                return default(T);
            }
            var prop = obj.GetType().GetProperty("Instance");
            // The result is null when the type has no Instance property or the value is not a T.
            return prop?.GetValue(obj, null) as T;
        }
    }
}
