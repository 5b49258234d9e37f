/*
 * Enviado has no Description attribute, unlike the other two values.
 */
using System.ComponentModel;

namespace JalleTro.Library.Enum
{
    public enum DocumentoStatus
    {
        [Description("EM_ANDAMENTO")]
        EmAndamento = 1,
        [Description("FINALIZADO")]
        Finalizado = 2,
        Enviado = 3,
    }
}
