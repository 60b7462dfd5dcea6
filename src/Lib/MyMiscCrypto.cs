/*
 * Makes random key strings from the platform's cryptographic generator. CreateKey returns Len
 * random bytes as uppercase hex through BytesToHexString. CreateKey1 maps Len nonzero random bytes
 * onto letters and digits.
 */
namespace Lib
{
    using System.Security.Cryptography;

    public class MyMiscCrypto
    {
        
        public static string CreateKey(int Len)
        {
            using var rngsp = new RNGCryptoServiceProvider();
            var random = new byte[Len];
            rngsp.GetBytes(random);

            return BytesToHexString(random);
        }

        public static string BytesToHexString(byte[] bytes)
        {
            // Writes two uppercase hex digits per byte, so the output is twice the byte count; 64
            // is only the starting capacity.
            var hex = new System.Text.StringBuilder(64);

            for (int i = 0; i < bytes.Length; i++)
                hex.Append(string.Format("{0:X2}", bytes[i]));

            return hex.ToString();
        }

        public static string CreateKey1(int Len)
        {
            char[] characterSet = new char[36];

            characterSet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890".ToCharArray();
            byte[] buffer = new byte[1];
            using RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            provider.GetNonZeroBytes(buffer);
            buffer = new byte[Len];
            provider.GetNonZeroBytes(buffer);

            var strb = new System.Text.StringBuilder(Len);
            foreach (byte b in buffer)
                strb.Append(characterSet[b % (characterSet.Length)]);

            return strb.ToString();
        }
    }
}
