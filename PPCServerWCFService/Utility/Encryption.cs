/*
 * Encrypts a UTF-8 string with DES and returns the ciphertext as uppercase hexadecimal, using the
 * ASCII bytes of sKey as both key and IV, so sKey must give exactly 8 bytes or setting Key throws.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
    static class Encryption
    {
        public static string EncryptToHex(string pToEncrypt, string sKey)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();

            byte[] inputBytes = Encoding.UTF8.GetBytes(pToEncrypt);
            provider.Key = Encoding.ASCII.GetBytes(sKey);
            provider.IV = Encoding.ASCII.GetBytes(sKey);

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, provider.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(inputBytes, 0, inputBytes.Length);
            cryptoStream.FlushFinalBlock();

            StringBuilder result = new StringBuilder();
            foreach (byte value in memoryStream.ToArray())
            {
                // Each byte becomes two hex digits; with the provider's default padding, a 5-byte
                // input yields 8 ciphertext bytes and 16 characters.
                result.AppendFormat("{0:X2}", value);
            }
            return result.ToString();
        }
    }
}
