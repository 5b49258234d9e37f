/*
 * Pairs a Descricao with a NumeroAns text value under its own key.
 */
namespace JalleTro.Library
{
    public class Operadora
    {
        public int OperadoraId { get; set; }
        public string Descricao { get; set; }
        public string NumeroAns { get; set; }
    }
}
