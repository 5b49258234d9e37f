/*
 * Holds Id, Token, Authorized, ErrorMessage and Roles together; QRContext has no DbSet for it and
 * no entity points to it.
 */
using System.Collections.Generic;

namespace JalleTro.Library.Entities
{
    public class LoginResult
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public bool Authorized { get; set; }
        public string ErrorMessage { get; set; }
        public List<string> Roles { get; set; }
    }
}
