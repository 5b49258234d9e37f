/*
 * Pairs a code with its description; ToString renders "code - description" for ArrayAdapter rows.
 */
namespace JalleTro.Droid.ViewModels
{
    public class SelectViewModel
    {
        public string ValueId { get; set; }
        
        public string Value { get; set; }

        public override string ToString()
        {
            return $"{ValueId} - {Value}";
        }
    }
}
