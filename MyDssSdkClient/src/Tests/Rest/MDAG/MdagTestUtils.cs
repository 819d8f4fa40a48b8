/*
 * Test helpers: hex and random extensions, the HMAC that signs requests and confirmed operations,
 * and the Base64 JSON value for the upload header. ComputeHmac imports the encrypted key blob
 * through the native library, using the activation code as key, and computes an HMAC over the
 * concatenated message parts.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using NortaVio.DSS.Common.Cryptography.Native;

namespace NortaVio.DSS.Tests.Rest.MDAG
{
    public static class Extensions
    {
        public static byte[] GetBytesFromHex(this string hex)
        {
            // Reads two hex digits at each even index, so 0A1F gives 0x0A, 0x1F. An odd length
            // throws on the last digit.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        public static string ToHexString(this byte[] bytes)
        {
            // Uppercase with no separators, so 0x0A, 0x1F gives 0A1F, the inverse of
            // GetBytesFromHex.
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public static bool NextBool(this Random random)
        {
            return random.Next() % 2 == 0;
        }

        /// <summary>
        /// Returns twice lengthInBytes hex characters.
        /// </summary>
        public static string NextHex(this Random random, int lengthInBytes)
        {
            byte[] arr = new byte[lengthInBytes];

            random.NextBytes(arr);

            return arr.ToHexString();
        }
    }

    public static class MdagTestUtils
    {
        public static string ComputeHmac(byte[] keyBlob, string activationCode, string keyId, string deviceFingerprint, string content, byte[] nonce, long? unixTimestamp, int myDssTimeStep)
        {
            // The message is keyId, fingerprint, content, nonce and time step joined as raw bytes
            // with no separators, and absent parts add nothing. With a time of 125 and a step of
            // 60, the last part is the text 2.
            var _keyId = Encoding.UTF8.GetBytes(keyId);
            byte[] _deviceFingerprint = !string.IsNullOrEmpty(deviceFingerprint) ? Encoding.UTF8.GetBytes(deviceFingerprint) : new byte[0];
            byte[] _content = !string.IsNullOrEmpty(content) ? Encoding.UTF8.GetBytes(content) : new byte[0];
            byte[] _timestep = unixTimestamp.HasValue ? Encoding.UTF8.GetBytes((unixTimestamp.Value / myDssTimeStep).ToString()) : new byte[0];

            var message = _keyId.Concat(_deviceFingerprint).Concat(_content)
                .Concat(nonce).Concat(_timestep).ToArray();

            byte[] key = Encoding.UTF8.GetBytes(activationCode);
            byte[] keyProtectionFlags =new byte[4];
            // The activation code's UTF-8 bytes are passed as the import key alongside keyId;
            // keyProtectionFlags is a zeroed four-byte buffer.
            int dwRes = MyDssNativeMethods.importEncryptedKeyWrapper(_keyId, _keyId.Length, keyBlob, key, key.Length, out var hClientKey, keyProtectionFlags);
            if (dwRes != NativeConstants.ERROR_SUCCESS)
                throw new Win32Exception();

            // Fixed 32-byte output, so the Base64 result is always 44 characters.
            byte[] hmac = new byte[32];
            using (hClientKey)
            {
                dwRes = MyDssNativeMethods.generateHMACWrapper(hClientKey, message, message.Length, 0, hmac);
                if (dwRes != NativeConstants.ERROR_SUCCESS)
                    throw new Win32Exception();

            }
            return Convert.ToBase64String(hmac);
        }

        public static string ComputeMdagUpload(object docInfoObj)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(docInfoObj)));
        }
    }
}
