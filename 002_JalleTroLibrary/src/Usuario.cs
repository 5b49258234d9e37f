/*
 * Holds a Usuario with a local id, a separate RemoteUsuarioId, and a Token paired with its
 * DataValidadeToken.
 */
using System;

namespace JalleTro.Library
{
    public class Usuario
    {
        public int UsuarioId { get; set; }
        public string Nome { get; set; }
        public string Funcao { get; set; }
        public int RemoteUsuarioId { get; set; }
        public string Token { get; set; }
        public DateTime DataValidadeToken { get; set; }
    }
}
