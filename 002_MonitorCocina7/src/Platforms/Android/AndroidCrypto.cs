/*
 * Encrypts and decrypts byte payloads with AES-GCM. It prefers a key held in AndroidKeyStore under
 * a fixed alias, and falls back to a random AES key stored as Base64 in the app's no-backup
 * folder. Encrypt tries the KeyStore path and, on any exception, logs it and uses the fallback
 * key. Each result starts with a 4-byte ASCII marker (KS1: or SW1:) so that Decrypt can send it
 * back to the matching key; blobs with neither marker are treated as KeyStore output. EnsureKey,
 * GetExistingKey and DeleteKeyIfPresent together keep the alias populated, regenerating the key
 * when it is missing or unreadable.
 */
using Android.OS;
using Android.Security.Keystore;
using Android.Util;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;
using System;
using System.IO;
using System.Security.Cryptography;
using MonitorCocina7.Diagnostics;

namespace MonitorCocina7.Platforms.Android
{
    internal static class AndroidCrypto
    {
        /// <summary>
        /// Changing this alias leaves existing KeyStore keys unreachable: EnsureKey would generate
        /// a new key, and blobs made under the old alias could no longer be decrypted.
        /// </summary>
        private const string Alias = "MC7_ACTIVATION_KEY_V1";
        private const string AndroidKeyStore = "AndroidKeyStore";

        /// <summary>
        /// Both markers are 4 bytes. AddHeader prepends them and HasHeader compares them byte by
        /// byte, so the two values must stay distinct.
        /// </summary>
        private static readonly byte[] KeyStoreHeader = System.Text.Encoding.ASCII.GetBytes("KS1:");
        private static readonly byte[] FallbackHeader = System.Text.Encoding.ASCII.GetBytes("SW1:");

        private const string FallbackKeyFileName = "mc7_activation_fallback.key";

        /// <summary>
        /// The 12-byte nonce and the 16-byte (128-bit) tag define the blob layout that
        /// DecryptWithFallbackKey slices; the KeyStore decrypt path reads its IV length from IvLen
        /// as well.
        /// </summary>
        private const int IvLen = 12;
        private const int GcmTagBits = 128;
        private const int GcmTagBytes = 16;

        /// <summary>
        /// Load(null) initialises the AndroidKeyStore provider before any query. An existing alias
        /// is kept as is, so the key size chosen at first generation persists.
        /// </summary>
        public static void EnsureKey()
        {
            var ks = KeyStore.GetInstance(AndroidKeyStore);
            ks.Load(null);

            if (ks.ContainsAlias(Alias))
                return;

            TryGenerateKey(256);
        }

        /// <summary>
        /// The key is AES-GCM with no padding and randomized encryption required; for that reason
        /// the encrypt path lets the cipher choose the IV and never passes one.
        /// </summary>
        private static void TryGenerateKey(int keySize)
        {
            var generator = KeyGenerator.GetInstance("AES", AndroidKeyStore);
            var builder = new KeyGenParameterSpec.Builder(
                    Alias,
                    KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes(KeyProperties.BlockModeGcm)
                .SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
                .SetKeySize(keySize)
                .SetRandomizedEncryptionRequired(true)
                .SetUserAuthenticationRequired(false);

            try
            {
                generator.Init(builder.Build());
                generator.GenerateKey();
            }
            catch (Exception) when (keySize == 256)
            {
                // Only the 256-bit attempt is retried, because of the when filter. Any entry left
                // under the alias is removed first, and the retry asks for 128 bits by reusing
                // GcmTagBits, whose value is 128. A failure during the retry propagates to the
                // caller.
                DeleteKeyIfPresent();
                LocalLog.Info("AndroidCrypto", "AndroidKeyStore rechazó AES-256. Reintentando con AES-128.");

                generator = KeyGenerator.GetInstance("AES", AndroidKeyStore);
                builder = new KeyGenParameterSpec.Builder(
                        Alias,
                        KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                    .SetBlockModes(KeyProperties.BlockModeGcm)
                    .SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
                    .SetKeySize(GcmTagBits)
                    .SetRandomizedEncryptionRequired(true)
                    .SetUserAuthenticationRequired(false);

                generator.Init(builder.Build());
                generator.GenerateKey();
            }
        }

        /// <summary>
        /// Swallows every error, so callers cannot tell whether the delete happened; GetExistingKey
        /// checks by looking the key up again afterwards.
        /// </summary>
        private static void DeleteKeyIfPresent()
        {
            try
            {
                var ks = KeyStore.GetInstance(AndroidKeyStore);
                ks.Load(null);

                if (ks.ContainsAlias(Alias))
                    ks.DeleteEntry(Alias);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the key for the alias. If the lookup yields null, it deletes the entry,
        /// regenerates the key and looks up once more; a second null throws
        /// InvalidOperationException, which Encrypt turns into the fallback path.
        /// </summary>
        private static IKey GetExistingKey()
        {
            EnsureKey();

            var ks = KeyStore.GetInstance(AndroidKeyStore);
            ks.Load(null);

            var key = ks.GetKey(Alias, null);
            if (key is not null)
                return key;

            DeleteKeyIfPresent();
            EnsureKey();

            var ks2 = KeyStore.GetInstance(AndroidKeyStore);
            ks2.Load(null);

            key = ks2.GetKey(Alias, null);
            return key ?? throw new InvalidOperationException("No se pudo obtener la clave de AndroidKeyStore.");
        }

        /// <summary>
        /// Output is the marker followed by the payload. For KeyStore the payload is the IV
        /// followed by the ciphertext with the cipher's tag at its end; for the fallback it is IV,
        /// ciphertext, then tag. Example: a 10-byte input on the fallback path gives 4 + 12 + 10 +
        /// 16 = 42 bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] plain)
        {
            if (plain is null)
                throw new ArgumentNullException(nameof(plain));

            try
            {
                var payload = EncryptWithKeyStore(plain);

                // Prefijo de 4 bytes ASCII para diferenciar "KS1" de "SW1"
                LocalLog.Info("AndroidCrypto", "Activación cifrada con AndroidKeyStore.");
                return AddHeader(KeyStoreHeader, payload);
            }
            catch (Exception ex)
            {
                // Any KeyStore failure, including key generation, is logged and switches this
                // payload to the fallback key, so one device can hold blobs of both kinds.
                LocalLog.Error(
                    "AndroidCrypto",
                    ex,
                    "AndroidKeyStore no disponible. Se usa fallback AES local para la activación.");

                var payload = EncryptWithFallbackKey(plain);

                LocalLog.Info("AndroidCrypto", "Activación cifrada con fallback AES local.");
                return AddHeader(FallbackHeader, payload);
            }
        }

        private static byte[] EncryptWithKeyStore(byte[] plain)
        {
            var key = GetExistingKey();

            var cipher = Cipher.GetInstance("AES/GCM/NoPadding");
            cipher.Init(Javax.Crypto.CipherMode.EncryptMode, key);

            // The IV comes from the initialised cipher and is stored in front of the ciphertext;
            // DecryptWithKeyStore reads back exactly IvLen bytes, so this layout assumes a 12-byte
            // IV.
            var iv = cipher.GetIV();
            var ct = cipher.DoFinal(plain);

            var blob = new byte[iv.Length + ct.Length];
            Buffer.BlockCopy(iv, 0, blob, 0, iv.Length);
            Buffer.BlockCopy(ct, 0, blob, iv.Length, ct.Length);

            return blob;
        }

        private static byte[] EncryptWithFallbackKey(byte[] plain)
        {
            var keyBytes = GetOrCreateFallbackKey();
            // A fresh random nonce is drawn on every call and stored inside the blob, so no nonce
            // state is kept between calls.
            var iv = RandomNumberGenerator.GetBytes(IvLen);

            var cipherText = new byte[plain.Length];
            var tag = new byte[GcmTagBytes];

            using var aesGcm = new AesGcm(keyBytes, GcmTagBytes);
            aesGcm.Encrypt(iv, plain, cipherText, tag);

            var blob = new byte[iv.Length + cipherText.Length + tag.Length];
            Buffer.BlockCopy(iv, 0, blob, 0, iv.Length);
            Buffer.BlockCopy(cipherText, 0, blob, iv.Length, cipherText.Length);
            Buffer.BlockCopy(tag, 0, blob, iv.Length + cipherText.Length, tag.Length);

            return blob;
        }

        public static byte[] Decrypt(byte[] blob)
        {
            if (blob is null)
                throw new ArgumentNullException(nameof(blob));

            // Rejects null input, and anything no longer than the 12-byte IV, before looking at
            // the markers; blobs that pass this check but are still malformed fail later inside
            // the decrypt routines.
            if (blob.Length <= IvLen)
                throw new ArgumentException("Blob inválido.", nameof(blob));

            // Detectar formato: KS1 o SW1
            if (HasHeader(blob, KeyStoreHeader))
            {
                var payload = Slice(blob, KeyStoreHeader.Length);
                return DecryptWithKeyStore(payload);
            }

            if (HasHeader(blob, FallbackHeader))
            {
                var payload = Slice(blob, FallbackHeader.Length);
                return DecryptWithFallbackKey(payload);
            }

            // Compatibilidad: blob antiguo sin prefijo (se asume KeyStore)
            return DecryptWithKeyStore(blob);
        }

        /// <summary>
        /// Expects the IV, then the ciphertext with the 16-byte tag at its end, as
        /// EncryptWithKeyStore produces. The GCMParameterSpec gives the tag length, and a wrong key
        /// or altered bytes make DoFinal throw instead of returning data.
        /// </summary>
        private static byte[] DecryptWithKeyStore(byte[] blob)
        {
            var key = GetExistingKey();

            var iv = new byte[IvLen];
            Buffer.BlockCopy(blob, 0, iv, 0, IvLen);

            var ct = new byte[blob.Length - IvLen];
            Buffer.BlockCopy(blob, IvLen, ct, 0, ct.Length);

            var cipher = Cipher.GetInstance("AES/GCM/NoPadding");
            var spec = new GCMParameterSpec(GcmTagBits, iv);
            cipher.Init(Javax.Crypto.CipherMode.DecryptMode, key, spec);

            return cipher.DoFinal(ct);
        }

        private static byte[] DecryptWithFallbackKey(byte[] blob)
        {
            // Requires more than 28 bytes, that is nonce plus tag plus at least one ciphertext
            // byte; an empty plaintext encrypted on this path is exactly 28 bytes and is rejected
            // here.
            if (blob.Length <= IvLen + GcmTagBytes)
                throw new ArgumentException("Blob fallback inválido.", nameof(blob));

            var keyBytes = GetOrCreateFallbackKey();

            var iv = new byte[IvLen];
            var tag = new byte[GcmTagBytes];
            var cipherText = new byte[blob.Length - IvLen - GcmTagBytes];

            Buffer.BlockCopy(blob, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(blob, IvLen, cipherText, 0, cipherText.Length);
            Buffer.BlockCopy(blob, IvLen + cipherText.Length, tag, 0, tag.Length);

            var plain = new byte[cipherText.Length];

            using var aesGcm = new AesGcm(keyBytes, GcmTagBytes);
            // AesGcm.Decrypt throws on a tag mismatch, so a key file that was removed and then
            // regenerated surfaces here as an exception.
            aesGcm.Decrypt(iv, cipherText, tag, plain);

            return plain;
        }

        /// <summary>
        /// Reuses the stored key only if it decodes to 16, 24 or 32 bytes. When the file is absent,
        /// or the length is wrong, a new 32-byte key overwrites it, after which earlier SW1 blobs
        /// cannot be decrypted. Text that is not valid Base64 throws from FromBase64String instead
        /// of causing a new key.
        /// </summary>
        private static byte[] GetOrCreateFallbackKey()
        {
            var noBackupPath = global::Android.App.Application.Context.NoBackupFilesDir?.AbsolutePath;
            if (noBackupPath is null)
                throw new InvalidOperationException("NoBackupFilesDir no está disponible.");

            var path = Path.Combine(noBackupPath, FallbackKeyFileName);

            if (File.Exists(path))
            {
                var txt = File.ReadAllText(path).Trim();
                var bytes = Convert.FromBase64String(txt);

                if (bytes.Length == 32 || bytes.Length == 24 || bytes.Length == 16)
                    return bytes;
            }

            var key = RandomNumberGenerator.GetBytes(32);
            File.WriteAllText(path, Convert.ToBase64String(key));
            return key;
        }

        private static byte[] AddHeader(byte[] header, byte[] payload)
        {
            var output = new byte[header.Length + payload.Length];
            Buffer.BlockCopy(header, 0, output, 0, header.Length);
            Buffer.BlockCopy(payload, 0, output, header.Length, payload.Length);
            return output;
        }

        /// <summary>
        /// Returns false, rather than throwing, for blobs shorter than the marker.
        /// </summary>
        private static bool HasHeader(byte[] blob, byte[] header)
        {
            if (blob.Length < header.Length)
                return false;

            for (int i = 0; i < header.Length; i++)
            {
                if (blob[i] != header[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies everything from offset to the end; Decrypt's length check ensures that blobs
        /// reaching here are longer than the 4-byte markers.
        /// </summary>
        private static byte[] Slice(byte[] source, int offset)
        {
            var result = new byte[source.Length - offset];
            Buffer.BlockCopy(source, offset, result, 0, result.Length);
            return result;
        }

        // Helpers Base64
        public static string EncryptToBase64(byte[] plain)
            => Base64.EncodeToString(Encrypt(plain), Base64Flags.NoWrap);

        /// <summary>
        /// Uses Android's Base64 with NoWrap, matching EncryptToBase64, so the strings carry no
        /// line breaks; Decrypt's checks and exceptions apply to the decoded bytes.
        /// </summary>
        public static byte[] DecryptFromBase64(string base64)
            => Decrypt(Base64.Decode(base64, Base64Flags.NoWrap));
    }
}
