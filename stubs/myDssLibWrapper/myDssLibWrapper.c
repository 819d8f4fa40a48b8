/*
 * Stand-in for the native key library myDssLibWrapper, on OpenSSL's libcrypto.
 *
 * Transport key: an EC P-256 key pair. The server encrypts the device's two key blobs to it:
 * it makes an ephemeral P-256 key, and the AES-256-CBC key is SHA-256 of the ECDH shared secret;
 * the data is IV (16 bytes) followed by the ciphertext of blob1 || blob2 (same length each).
 *
 * Key blob (112 bytes): salt (16) | IV (16) | AES-256-CBC(key (32) | protection flags (4)) (48) |
 * HMAC-SHA256 (32) over salt | IV | ciphertext. The encryption and MAC keys are the 64 bytes of
 * PBKDF2-HMAC-SHA256(activation code, salt | user id, 10000 iterations). A wrong activation code
 * fails the MAC and is refused.
 *
 * Error codes are the Windows ones the callers compare with (0 is success); a failing call also
 * leaves its code in errno, which the callers read as the last Win32 error.
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/crypto.h>
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <openssl/rand.h>
#include <openssl/x509.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_DATA 13
#define ERROR_INVALID_PASSWORD 86
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_INTERNAL 1359

#define BLOB_LEN 112
#define KEY_LEN 32
#define NONCE_LEN 32
#define PBKDF2_ITERATIONS 10000

static int fail(int rc)
{
    errno = rc;
    return rc;
}

typedef struct
{
    EVP_PKEY *transport;          /* transport key pair, or NULL */
    unsigned char key[KEY_LEN];   /* HMAC key of an imported blob */
} key_handle;

int getTransportKeyWrapper(key_handle **handle)
{
    if (handle == NULL)
        return fail(ERROR_INVALID_PARAMETER);
    key_handle *h = calloc(1, sizeof(key_handle));
    if (h == NULL)
        return fail(ERROR_INTERNAL);
    h->transport = EVP_EC_gen("P-256");
    if (h->transport == NULL)
    {
        free(h);
        return fail(ERROR_INTERNAL);
    }
    *handle = h;
    return ERROR_SUCCESS;
}

/* With pub_key NULL only the length is returned. */
int getPublicKeyInfoWrapper(key_handle *handle, unsigned char *pub_key, int *pub_key_len)
{
    if (handle == NULL || handle->transport == NULL || pub_key_len == NULL)
        return fail(ERROR_INVALID_PARAMETER);
    int needed = i2d_PUBKEY(handle->transport, NULL);
    if (needed <= 0)
        return fail(ERROR_INTERNAL);
    if (pub_key == NULL)
    {
        *pub_key_len = needed;
        return ERROR_SUCCESS;
    }
    if (*pub_key_len < needed)
    {
        *pub_key_len = needed;
        return fail(ERROR_MORE_DATA);
    }
    unsigned char *p = pub_key;
    *pub_key_len = i2d_PUBKEY(handle->transport, &p);
    return ERROR_SUCCESS;
}

static int derive_transport_key(EVP_PKEY *own, const unsigned char *peer_der, int peer_len, unsigned char aes_key[32])
{
    const unsigned char *p = peer_der;
    EVP_PKEY *peer = d2i_PUBKEY(NULL, &p, peer_len);
    if (peer == NULL)
        return fail(ERROR_INVALID_DATA);
    int rc = ERROR_INVALID_DATA;
    unsigned char secret[66];
    size_t secret_len = sizeof(secret);
    EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new(own, NULL);
    if (ctx != NULL && EVP_PKEY_derive_init(ctx) == 1 && EVP_PKEY_derive_set_peer(ctx, peer) == 1
        && EVP_PKEY_derive(ctx, secret, &secret_len) == 1
        && EVP_Digest(secret, secret_len, aes_key, NULL, EVP_sha256(), NULL) == 1)
        rc = ERROR_SUCCESS;
    OPENSSL_cleanse(secret, sizeof(secret));
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(peer);
    return rc;
}

static int aes_cbc(int encrypt, const unsigned char *key, const unsigned char *iv, const unsigned char *in, int in_len, unsigned char *out, int *out_len)
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int len = 0, final_len = 0, ok = ctx != NULL
        && EVP_CipherInit_ex(ctx, EVP_aes_256_cbc(), NULL, key, iv, encrypt) == 1
        && EVP_CipherUpdate(ctx, out, &len, in, in_len) == 1
        && EVP_CipherFinal_ex(ctx, out + len, &final_len) == 1;
    EVP_CIPHER_CTX_free(ctx);
    *out_len = len + final_len;
    return ok;
}

/* With encrypted_key_1 NULL only the length of one blob is returned. */
int decryptEncryptedKeyWrapper(key_handle *handle, const unsigned char *server_pub_key, int server_pub_key_len,
                               const unsigned char *double_encrypted_keys, int double_encrypted_keys_len,
                               unsigned char *encrypted_key_1, unsigned char *encrypted_key_2, int *encrypted_key_len)
{
    if (handle == NULL || handle->transport == NULL || server_pub_key == NULL || double_encrypted_keys == NULL
        || encrypted_key_len == NULL || double_encrypted_keys_len <= 16)
        return fail(ERROR_INVALID_PARAMETER);

    unsigned char aes_key[32];
    int rc = derive_transport_key(handle->transport, server_pub_key, server_pub_key_len, aes_key);
    if (rc != ERROR_SUCCESS)
        return fail(rc);

    int plain_len = 0;
    unsigned char *plain = malloc(double_encrypted_keys_len);
    if (plain == NULL)
        return fail(ERROR_INTERNAL);
    if (!aes_cbc(0, aes_key, double_encrypted_keys, double_encrypted_keys + 16, double_encrypted_keys_len - 16, plain, &plain_len)
        || plain_len % 2 != 0)
        rc = ERROR_INVALID_DATA;
    else if (encrypted_key_1 == NULL || encrypted_key_2 == NULL)
        *encrypted_key_len = plain_len / 2;
    else if (*encrypted_key_len < plain_len / 2)
    {
        *encrypted_key_len = plain_len / 2;
        rc = ERROR_MORE_DATA;
    }
    else
    {
        memcpy(encrypted_key_1, plain, plain_len / 2);
        memcpy(encrypted_key_2, plain + plain_len / 2, plain_len / 2);
        *encrypted_key_len = plain_len / 2;
    }
    OPENSSL_cleanse(plain, double_encrypted_keys_len);
    OPENSSL_cleanse(aes_key, sizeof(aes_key));
    free(plain);
    return rc == ERROR_SUCCESS ? rc : fail(rc);
}

/* HMAC-SHA256 (32 bytes) of data with the imported key; HMAC_len is not used. */
int generateHMACWrapper(key_handle *handle, const unsigned char *data, int data_len, int HMAC_len, unsigned char *HMAC_out)
{
    (void)HMAC_len;
    if (handle == NULL || handle->transport != NULL || HMAC_out == NULL || (data == NULL && data_len > 0))
        return fail(ERROR_INVALID_PARAMETER);
    unsigned int len = 0;
    return HMAC(EVP_sha256(), handle->key, KEY_LEN, data, data_len, HMAC_out, &len) != NULL ? ERROR_SUCCESS : fail(ERROR_INTERNAL);
}

/* Unwraps a 112-byte key blob with the activation code and the user (key) id. */
int importEncryptedKeyWrapper(const unsigned char *user_id, int user_id_len, const unsigned char *encrypted_key,
                              const unsigned char *secure_password, int secure_password_len,
                              key_handle **handle_key, unsigned char *key_protection_flags)
{
    if (user_id == NULL || encrypted_key == NULL || secure_password == NULL || handle_key == NULL || user_id_len < 0)
        return fail(ERROR_INVALID_PARAMETER);

    unsigned char salt[16 + 256];
    if (user_id_len > 256)
        return fail(ERROR_INVALID_PARAMETER);
    memcpy(salt, encrypted_key, 16);
    memcpy(salt + 16, user_id, user_id_len);

    unsigned char keys[64], mac[32];
    unsigned int mac_len = 0;
    if (PKCS5_PBKDF2_HMAC((const char *)secure_password, secure_password_len, salt, 16 + user_id_len,
                          PBKDF2_ITERATIONS, EVP_sha256(), sizeof(keys), keys) != 1
        || HMAC(EVP_sha256(), keys + 32, 32, encrypted_key, 80, mac, &mac_len) == NULL)
        return fail(ERROR_INTERNAL);
    if (CRYPTO_memcmp(mac, encrypted_key + 80, 32) != 0)
    {
        OPENSSL_cleanse(keys, sizeof(keys));
        return fail(ERROR_INVALID_PASSWORD);
    }

    unsigned char plain[48];
    int plain_len = 0;
    int ok = aes_cbc(0, keys, encrypted_key + 16, encrypted_key + 32, 48, plain, &plain_len) && plain_len == KEY_LEN + 4;
    OPENSSL_cleanse(keys, sizeof(keys));
    if (!ok)
        return fail(ERROR_INVALID_DATA);

    key_handle *h = calloc(1, sizeof(key_handle));
    if (h == NULL)
        return fail(ERROR_INTERNAL);
    memcpy(h->key, plain, KEY_LEN);
    if (key_protection_flags != NULL)
        memcpy(key_protection_flags, plain + KEY_LEN, 4);
    OPENSSL_cleanse(plain, sizeof(plain));
    *handle_key = h;
    return ERROR_SUCCESS;
}

int genNonceWrapper(unsigned char *nonce)
{
    if (nonce == NULL)
        return fail(ERROR_INVALID_PARAMETER);
    return RAND_bytes(nonce, NONCE_LEN) == 1 ? ERROR_SUCCESS : fail(ERROR_INTERNAL);
}

/* Releases a handle made by getTransportKeyWrapper or importEncryptedKeyWrapper. */
int releaseKeyWrapper(key_handle *handle)
{
    if (handle == NULL)
        return fail(ERROR_INVALID_PARAMETER);
    EVP_PKEY_free(handle->transport);
    OPENSSL_cleanse(handle, sizeof(key_handle));
    free(handle);
    return ERROR_SUCCESS;
}
