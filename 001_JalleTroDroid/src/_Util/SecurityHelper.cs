/*
 * Hashes a string as UTF-8 with MD5 and returns the 16-byte digest as 32 lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace JalleTro.Droid._Util
{
    public class SecurityHelper
    {
        public static string GerarHash(string valor)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashData = md5.ComputeHash(Encoding.UTF8.GetBytes(valor));

                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < hashData.Length; i++)
                {
                    // "x2" pads each byte to two digits, so 0x0A becomes "0a" and the length stays
                    // fixed.
                    sBuilder.Append(hashData[i].ToString("x2"));
                }
    
                return sBuilder.ToString();
            }
        }
    }
}
