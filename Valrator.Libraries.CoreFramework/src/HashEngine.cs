using System;
using System.Security.Cryptography;
using System.Linq;

namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// Password hashing with PBKDF2, random salts and passwords, and hex SHA-256 digests. All
    /// members are static.
    /// </summary>
    public class HashEngine
    {
        /// <summary>
        /// This method hashes a password using the passphrase (salt)
        /// </summary>
        /// <param name="password">The password to hash</param>
        /// <param name="salt">
        /// The salt used to hash the password
        /// </param>
        /// <returns>A Base64 string of the hashed password</returns>
        public static string HashPassword(string password, string salt)
        {
            if (String.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            // The salt must be valid Base64, since it is decoded below. Anything else throws
            // FormatException.
            if (String.IsNullOrEmpty(salt))
            {
                throw new ArgumentNullException("salt");
            }

            byte[] hashedPwd = null;

            //Salt is Base64 String so convert to byte array 
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 10000))
            {
                //Uses RFC2898 where length of derived key is 20 bytes (160 bits) so limit is (2^31 − 1) * 20
                hashedPwd = pbkdf2.GetBytes(20);
            }

            // The 20 derived bytes always encode to a 28-character Base64 string.
            return Convert.ToBase64String(hashedPwd);


        }

        /// <summary>
        /// Creates the salt using a strong cryptographically random number generator
        /// </summary>
        public static string CreateSalt()
        {
            // 32 random bytes encode to a 44-character Base64 string. HashPassword can decode that
            // as its salt.
            var data = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                // No byte is ever zero here, so each byte has 255 possible values rather than 256.
                rng.GetNonZeroBytes(data);

            }

            return Convert.ToBase64String(data);
        }

       
        /// <summary>
        /// Creates a random password of length 8
        /// </summary>
        public static string CreateRandomPassword()
        {
            return CreateRandomPassword(8);
        }

        /// <summary>
        /// Creates a random password of the provided lenght
        /// </summary>
        public static string CreateRandomPassword(int length)
        {
            string validChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        

            // A negative length throws when the array is created. A length of zero gives an empty
            // string.
            char[] chars = new char[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                var randomBytes = new byte[4];
                for (int i = 0; i < chars.Length; i++)
                {
                    rng.GetBytes(randomBytes);
                    // The 4 random bytes are read as a uint and reduced modulo the 62 valid
                    // characters. For example, 1000 % 62 = 8 picks 'I'.
                    chars[i] = validChars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)validChars.Length)];
                }
            }
            return new string(chars);
        }

        public static string HashSha256(string text)
        {

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            

            using (SHA256 hash = new SHA256Managed())
            {
               

                // The array, offset and count overload hashes the whole UTF-8 encoding of the
                // text. An empty string hashes as zero bytes.
                byte[] bytes = hash.ComputeHash(
                    System.Text.Encoding.UTF8.GetBytes(text),0, System.Text.Encoding.UTF8.GetByteCount(text));

                // Each byte becomes two lowercase hex digits, so the result is always 64
                // characters.
                return string.Join("", bytes.Select(b => b.ToString("x2")));
            }
        }
    }
}
