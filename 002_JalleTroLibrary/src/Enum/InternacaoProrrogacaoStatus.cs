/*
 * Twelve values numbered consecutively from AUTORIZADO = 0 to ALERTA = 11, so any int in that
 * range casts to a named value.
 */
namespace JalleTro.Library.Enum
{
    public enum InternacaoProrrogacaoStatus
    {
        AUTORIZADO = 0,
        EM_ANALISE = 1,
        AGUARDANDO_JUSTIFICATIVA = 2,
        AGUARDANDO_DOCUMENTACAO = 3,
        NEGADO = 4,
        AUTORIZADO_PARCIALMENTE = 5,
        CANCELADA = 6,
        EXECUTADA = 7,
        CAPTURADA = 8,
        PERICIA = 9,
        BLOQUEADA = 10,
        ALERTA = 11
    }
}
