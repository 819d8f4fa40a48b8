/*
 * Declares platform-invoke entry points into a native wrapper library for transport keys, public
 * key export, key decryption and import, HMAC and nonce generation. Each function returns an int
 * and exchanges data through caller-allocated byte arrays, and SetLastError lets callers read the
 * native error through Marshal.GetLastWin32Error after a call.
 */
using System;
using System.Runtime.InteropServices;
using NortaVio.DSS.Common.Cryptography.Native;

namespace NortaVio.DSS.Tests.Rest.MDAG
{
    /// <summary>
    /// класс для подключения функций из библиотеки Wrapper
    /// </summary>
    static class MyDssNativeMethods
    {
        /// <summary>
        /// функция инициализации транспортного ключа
        /// </summary>
        /// <param name="handle_transport_key">описатель транспортного ключа</param>
        [DllImport(@"lib\myDssLibWrapper.dll", SetLastError = true)]
        public static extern int getTransportKeyWrapper(ref SafeCryptKeyHandle handle_transport_key);

        /// <summary>
        /// The length is passed by reference, so the native side reads the caller's buffer size and
        /// can write back a different value.
        /// </summary>
        [DllImport(@"lib\myDssLibWrapper.dll", SetLastError = true)]
        public static extern int getPublicKeyInfoWrapper(SafeCryptKeyHandle handle_key, byte[] pub_key, ref Int32 pub_key_len);

        /// <summary>
        /// Both output key arrays share the single by-reference length.
        /// </summary>
        [DllImport(@"lib\myDssLibWrapper.dll", SetLastError = true)]
        public static extern int decryptEncryptedKeyWrapper(SafeCryptKeyHandle handle_transport_key, byte[] server_pub_key, Int32 server_pub_key_len, byte[] double_encrypted_keys, Int32 double_encrypted_keys_len, byte[] encrypted_key_1, byte[] encrypted_key_2, ref Int32 encrypted_key_len);

        [DllImport(@"lib\myDssLibWrapper.dll", SetLastError = true)]
        public static extern int generateHMACWrapper(SafeCryptKeyHandle handle, byte[] data, Int32 data_len, Int32 HMAC_len, byte[] HMAC);

        /// <summary>
        /// The out handle is created by the marshaller and is owned by the caller.
        /// </summary>
        [DllImport(@"lib\myDssLibWrapper.dll", SetLastError = true)]
        public static extern int importEncryptedKeyWrapper(byte[] user_id, int user_id_len, byte[] encrypted_key, byte[] secure_password, int secure_password_len, out SafeCryptKeyHandle handle_key, byte[] key_protection_flags);

        /// <summary>
        /// No length is passed, so the native side receives no buffer size.
        /// </summary>
        [DllImport(@"lib\myDssLibWrapper.dll", SetLastError = true)]
        public static extern int genNonceWrapper(byte[] nonce);
    }
}
