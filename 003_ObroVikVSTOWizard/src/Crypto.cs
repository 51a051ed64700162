using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>The symmetric algorithms Crypto encrypts with.</summary>
    internal enum SymmProvEnum
    {
        Rijndael
    }

    /// <summary>
    /// Encrypts a text with a key text into Base64, and back: the key and the initialization
    /// vector are made from the key text, so the same key text decrypts what it encrypted.
    /// </summary>
    internal class Crypto
    {
        private readonly SymmetricAlgorithm algorithm;

        public Crypto(SymmProvEnum provider)
        {
            algorithm = new RijndaelManaged();
        }

        public string Encrypting(string source, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(source);
            using (ICryptoTransform encryptor = algorithm.CreateEncryptor(GetKey(key), GetIV(key)))
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
        }

        public string Decrypting(string source, string key)
        {
            byte[] data = Convert.FromBase64String(source);
            using (ICryptoTransform decryptor = algorithm.CreateDecryptor(GetKey(key), GetIV(key)))
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
        }

        private byte[] GetKey(string key)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
        }

        private byte[] GetIV(string key)
        {
            using (MD5 md5 = MD5.Create())
                return md5.ComputeHash(Encoding.UTF8.GetBytes(key));
        }
    }
}
