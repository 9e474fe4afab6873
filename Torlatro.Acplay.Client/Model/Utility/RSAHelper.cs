using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace Torlatro.Acplay.Client.Model.Utility
{
    /// <summary>
    /// Reads text that the server signed with its private key: each segment is Base64, and opening it with the
    /// public key (an RSAKeyValue XML) gives PKCS#1 type-1 padded UTF-8.
    /// </summary>
    public static class RSAHelper
    {
        public static string DecryptString(string segment, string publicKey)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(publicKey);
            var key = rsa.ExportParameters(false);
            var block = BigInteger.ModPow(ToUnsigned(Convert.FromBase64String(segment)), ToUnsigned(key.Exponent), ToUnsigned(key.Modulus))
                .ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            // The block is 01 FF .. FF 00 text once its leading zero is gone.
            if (block.Length == 0 || block[0] != 1)
                throw new CryptographicException("Bad padding");
            int start = Array.IndexOf(block, (byte)0) + 1;
            return Encoding.UTF8.GetString(block, start, block.Length - start);
        }

        private static BigInteger ToUnsigned(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }
    }
}
