/*
 * PrestadorId is the local key, while the string Id matches PrestadorDTO.Id; ToString gives
 * RazaoSocial.
 */
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Prestador
    {
        [Key]
        public int PrestadorId { get; set; }
        public string Id { get; set; }
        public string RazaoSocial { get; set; }

        public override string ToString()
        {
            return this.RazaoSocial;
        }
    }
}
