// Part of the DssServices stand-in: the server side of the native key library's formats
// (stubs/myDssLibWrapper/myDssLibWrapper.c says what they are), with BouncyCastle.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace DssServices
{
    public static class KeyCrypto
    {
        private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

        public static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            Random.GetBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// A 112-byte key blob: the 32-byte key and 4 zero flag bytes under the activation code and
        /// the key id.
        /// </summary>
        public static byte[] Wrap(byte[] key, string activationCode, string kid)
        {
            var salt = RandomBytes(16);
            var iv = RandomBytes(16);
            var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
            generator.Init(Encoding.UTF8.GetBytes(activationCode), salt.Concat(Encoding.UTF8.GetBytes(kid)).ToArray(), 10000);
            var keys = ((KeyParameter)generator.GenerateDerivedMacParameters(512)).GetKey();

            var ciphertext = AesEncrypt(keys.Take(32).ToArray(), iv, key.Concat(new byte[4]).ToArray());
            var head = salt.Concat(iv).Concat(ciphertext).ToArray();
            using (var hmac = new HMACSHA256(keys.Skip(32).ToArray()))
                return head.Concat(hmac.ComputeHash(head)).ToArray();
        }

        /// <summary>
        /// Encrypts data to the client's transport key (DER SubjectPublicKeyInfo, P-256): returns
        /// the ephemeral server key (DER) and IV || AES-256-CBC ciphertext under SHA-256 of the ECDH
        /// secret.
        /// </summary>
        public static Tuple<byte[], byte[]> EncryptToTransportKey(byte[] clientPublicKey, byte[] data)
        {
            ECPublicKeyParameters client;
            try
            {
                client = (ECPublicKeyParameters)PublicKeyFactory.CreateKey(clientPublicKey);
            }
            catch (Exception e)
            {
                throw new ReplyException(400, "invalid_device_params", "PublicKey: " + e.Message);
            }
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(client.Parameters, new SecureRandom()));
            AsymmetricCipherKeyPair ephemeral = generator.GenerateKeyPair();
            var agreement = new ECDHBasicAgreement();
            agreement.Init(ephemeral.Private);
            var secret = BigIntegers.AsUnsignedByteArray((client.Parameters.Curve.FieldSize + 7) / 8, agreement.CalculateAgreement(client));

            byte[] aesKey;
            using (var sha = SHA256.Create())
                aesKey = sha.ComputeHash(secret);
            var iv = RandomBytes(16);
            var serverKey = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(ephemeral.Public).GetDerEncoded();
            return Tuple.Create(serverKey, iv.Concat(AesEncrypt(aesKey, iv, data)).ToArray());
        }

        public static byte[] Hmac(byte[] key, byte[] data)
        {
            using (var hmac = new HMACSHA256(key))
                return hmac.ComputeHash(data);
        }

        private static byte[] AesEncrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = new AesManaged { Key = key, IV = iv, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (var transform = aes.CreateEncryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }
    }
}
