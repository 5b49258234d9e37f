/*
 * Pairs a numeric Id with NomeRazaoSocial; PrestadorDTO uses a string Id instead.
 */
namespace JalleTro.Library.DTO
{
    public class PrestadorOperadoraDTO
    {
        public int Id { get; set; }
        public string NomeRazaoSocial { get; set; }
    }
}
