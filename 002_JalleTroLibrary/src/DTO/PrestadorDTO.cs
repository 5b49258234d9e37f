/*
 * Id is a string, matching Prestador.Id rather than the int PrestadorId key.
 */
namespace JalleTro.Library.DTO
{
    public class PrestadorDTO
    {
        public string Id { get; set; }
        public string RazaoSocial { get; set; }
    }
}
