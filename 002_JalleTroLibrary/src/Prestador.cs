/*
 * Holds a Prestador with its local key, a separate string Id and a RazaoSocial.
 */
namespace JalleTro.Library
{
    public class Prestador
    {
        public int PrestadorId { get; set; }
        public string Id { get; set; }
        public string RazaoSocial { get; set; }
    }
}
