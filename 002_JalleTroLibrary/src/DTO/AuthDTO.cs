/*
 * Holds Usuario, Senha and DispositivoId as strings; DispositivoId is an int in AccessTokenDTO.
 */
namespace JalleTro.Library.DTO
{
    public class AuthDTO
    {
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string DispositivoId { get; set; }
    }
}
