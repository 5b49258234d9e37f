/*
 * Stored user with a local UsuarioId and a RemoteUsuarioId; Token and DataValidadeToken have the
 * same types as AccessTokenDTO's Token and DataValidade.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Usuario
    {
        [Key]
        public int UsuarioId { get; set; }
        public int RemoteUsuarioId { get; set; }
        public string Nome { get; set; }
        public string Funcao { get; set; }
        public string Token { get; set; }
        public DateTime DataValidadeToken { get; set; }
    }
}
