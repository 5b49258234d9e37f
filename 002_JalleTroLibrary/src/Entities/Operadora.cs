/*
 * Stored Operadora keyed by OperadoraId. ToString joins NumeroAns and Descricao, for example "123
 * - X".
 */
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Operadora
    {
        [Key]
        public int OperadoraId { get; set; }
        public string NumeroAns { get; set; }
        public string Descricao { get; set; }

        public override string ToString()
        {
            return this.NumeroAns + " - " + this.Descricao;
        }
    }
}
