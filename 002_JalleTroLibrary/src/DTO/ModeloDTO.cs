/*
 * CodigoModelo is an int here, while DocDTO holds it as long?.
 */
namespace JalleTro.Library.DTO
{
    public class ModeloDTO
    {
        public int CodigoModelo { get; set; }
        public string DescricaoModelo { get; set; }
        public string Modelo { get; set; }
    }
}
