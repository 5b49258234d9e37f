/*
 * Key-value setting whose string Key is the primary key, so each key is stored once; ToString
 * gives Value.
 */
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Parameter
    {
        [Key]
        public string Key { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
