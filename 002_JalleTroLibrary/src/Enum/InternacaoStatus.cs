/*
 * Values skip 3: Enviado is 4, so an int 3 has no name.
 */
namespace JalleTro.Library.Enum
{
    public enum InternacaoStatus
    {
        EmAberto = 0,
        EmAndamento = 1,
        Finalizado = 2,
        Enviado = 4
    }
}
