/*
 * Holds a Modelo: a description, its content as a raw Json string, and an int RemoteId.
 */
namespace JalleTro.Library
{
    public class Modelo
    {
        public int ModeloId { get; set; }
        public string Descricao { get; set; }
        public string Json { get; set; }
        public int RemoteId { get; set; }

    }
}
