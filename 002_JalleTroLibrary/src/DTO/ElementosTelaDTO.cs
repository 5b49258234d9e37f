/*
 * Pairs a TagElemento string with an int Preenchido value.
 */
namespace JalleTro.Library.DTO
{
    public class ElementosTelaDTO
    {
        public string TagElemento { get; set; }
        public int Preenchido { get; set; }
    }
}
