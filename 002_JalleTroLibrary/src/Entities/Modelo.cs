/*
 * Stored Modelo with its content in the Json string. ToString returns Descricao, which
 * Documento.ToString embeds.
 */
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Modelo
    {
        [Key]
        public int ModeloId { get; set; }
        public int RemoteId { get; set; }
        public string Descricao { get; set; }
        public string Json { get; set; }

        public override string ToString()
        {
            return this.Descricao;
        }
    }
}
