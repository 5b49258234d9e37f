/*
 * Wraps a single Error message string for serialization.
 */
namespace JalleTro.Library.DTO
{
    public class ErrorDTO
    {
        public string Error { get; set; }
    }
}
