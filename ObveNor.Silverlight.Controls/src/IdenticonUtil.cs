using System;
using System.Security.Cryptography;
using System.Text;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// Turns an address into the 32-bit code an Identicon is drawn from.
    /// </summary>
    public static class IdenticonUtil
    {
        /// <summary>
        /// Mixed into every code while set.
        /// </summary>
        public static string Salt { get; set; }

        /// <summary>
        /// The first four bytes of the SHA-1 hash of the address followed by the salt.
        /// </summary>
        public static int Code(string ipAddress)
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(ipAddress + (Salt ?? string.Empty)));
                return BitConverter.ToInt32(hash, 0);
            }
        }
    }
}
