// Stand-in for PCLCrypto (not served here): the symmetric AES calls Commons makes, handed on to
// System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesEcbPkcs7
    }

    public interface ICryptographicKey
    {
    }

    public static class WinRTCrypto
    {
        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();

        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
    }

    public static class WinRTExtensions
    {
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
        /// <summary>
        /// The algorithm argument is ignored in this stub, and every provider makes AES keys in ECB
        /// mode with PKCS7 padding. PCLCrypto opens the algorithm it is asked for.
        /// </summary>
        public SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
        {
            return new SymmetricKeyAlgorithmProvider();
        }
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            return new AesEcbPkcs7Key(keyMaterial);
        }
    }

    public class CryptographicEngine
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data)
        {
            using (var aes = ((AesEcbPkcs7Key)key).CreateAes())
            using (var encryptor = aes.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data)
        {
            using (var aes = ((AesEcbPkcs7Key)key).CreateAes())
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    class AesEcbPkcs7Key : ICryptographicKey
    {
        readonly byte[] keyMaterial;

        public AesEcbPkcs7Key(byte[] keyMaterial)
        {
            this.keyMaterial = keyMaterial;
        }

        public Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = keyMaterial;
            return aes;
        }
    }
}
