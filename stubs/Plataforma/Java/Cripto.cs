// Sustituto de AndroidKeyStore y de Java/Javax Crypto en el dispositivo (Android.Security.Keystore,
// Java.IO, Java.Security, Javax.Crypto): AES-GCM real con System.Security.Cryptography; las claves
// se guardan por alias en la subcarpeta "KeyStore" del dispositivo, así que lo cifrado antes de un
// reinicio se descifra después.
using System.Security.Cryptography;
using Plataforma;

namespace Java.IO
{
    public class File
    {
        public File(string pathname) => AbsolutePath = System.IO.Path.GetFullPath(pathname);

        public File(File? parent, string child)
            : this(parent is null ? child : System.IO.Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }

        public bool Mkdirs()
        {
            if (Directory.Exists(AbsolutePath)) return false;
            Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2
    }

    public static class KeyProperties
    {
        public const string BlockModeGcm = "GCM";
        public const string EncryptionPaddingNone = "NoPadding";
    }

    public class KeyGenParameterSpec
    {
        private KeyGenParameterSpec(string alias, int keySize)
        {
            KeystoreAlias = alias;
            KeySize = keySize;
        }

        public string KeystoreAlias { get; }
        public int KeySize { get; }

        public class Builder
        {
            private readonly string _alias;
            private int _keySize = 256;

            /// <summary>
            /// Purposes are ignored here, as are the block modes, paddings and both requirement
            /// flags below. Android enforces them, refusing for instance a caller-chosen IV when
            /// encrypting; here nothing is refused.
            /// </summary>
            public Builder(string keystoreAlias, KeyStorePurpose purposes) => _alias = keystoreAlias;

            public Builder SetBlockModes(params string[] blockModes) => this;
            public Builder SetEncryptionPaddings(params string[] paddings) => this;
            public Builder SetRandomizedEncryptionRequired(bool required) => this;
            public Builder SetUserAuthenticationRequired(bool required) => this;

            public Builder SetKeySize(int keySize)
            {
                _keySize = keySize;
                return this;
            }

            public KeyGenParameterSpec Build() => new(_alias, _keySize);
        }
    }
}

namespace Java.Security
{
    public interface IKey
    {
    }

    /// <summary>Almacén "AndroidKeyStore": un archivo por alias en la carpeta del dispositivo.</summary>
    public class KeyStore
    {
        private KeyStore() { }

        internal static string Carpeta => Dispositivo.Subcarpeta("KeyStore");

        internal static string RutaAlias(string alias) => System.IO.Path.Combine(Carpeta, alias + ".key");

        public static KeyStore GetInstance(string type)
            => type == "AndroidKeyStore" ? new KeyStore() : throw new KeyStoreException($"{type} not found");

        public void Load(object? param) { }

        public bool ContainsAlias(string alias) => System.IO.File.Exists(RutaAlias(alias));

        public IKey? GetKey(string alias, char[]? password)
            => ContainsAlias(alias) ? new Javax.Crypto.ClaveAes(Convert.FromBase64String(System.IO.File.ReadAllText(RutaAlias(alias)))) : null;

        public void DeleteEntry(string alias) => System.IO.File.Delete(RutaAlias(alias));
    }

    public class KeyStoreException : Exception
    {
        public KeyStoreException(string message) : base(message) { }
    }
}

namespace Javax.Crypto
{
    using Android.Security.Keystore;
    using Java.Security;
    using Javax.Crypto.Spec;

    public interface ISecretKey : IKey
    {
    }

    internal sealed class ClaveAes : ISecretKey
    {
        public ClaveAes(byte[] bytes) => Bytes = bytes;

        public byte[] Bytes { get; }
    }

    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2
    }

    public class KeyGenerator
    {
        private KeyGenParameterSpec? _spec;

        private KeyGenerator() { }

        public static KeyGenerator GetInstance(string algorithm, string provider)
            => algorithm == "AES" && provider == "AndroidKeyStore"
                ? new KeyGenerator()
                : throw new NoSuchAlgorithmException($"{algorithm}/{provider}");

        public void Init(KeyGenParameterSpec spec)
        {
            if (spec.KeySize is not (128 or 192 or 256))
                throw new InvalidOperationException($"Tamaño de clave AES no válido: {spec.KeySize}");
            _spec = spec;
        }

        public ISecretKey GenerateKey()
        {
            if (_spec is null) throw new InvalidOperationException("KeyGenerator sin inicializar.");
            var bytes = RandomNumberGenerator.GetBytes(_spec.KeySize / 8);
            System.IO.File.WriteAllText(KeyStore.RutaAlias(_spec.KeystoreAlias), Convert.ToBase64String(bytes));
            return new ClaveAes(bytes);
        }
    }

    public class NoSuchAlgorithmException : Exception
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }

    public class AEADBadTagException : Exception
    {
        public AEADBadTagException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>"AES/GCM/NoPadding": la salida cifrada lleva la etiqueta de 16 bytes al final, como en Java.</summary>
    public class Cipher
    {
        private const int TagBytes = 16;

        private CipherMode _modo;
        private byte[]? _clave;
        private byte[]? _iv;

        private Cipher() { }

        public static Cipher GetInstance(string transformation)
            => transformation == "AES/GCM/NoPadding"
                ? new Cipher()
                : throw new NoSuchAlgorithmException(transformation);

        public void Init(CipherMode opmode, IKey? key)
        {
            if (opmode == CipherMode.DecryptMode)
                throw new InvalidOperationException("GCM necesita el IV para descifrar.");
            Init(opmode, key, new GCMParameterSpec(TagBytes * 8, RandomNumberGenerator.GetBytes(12)));
        }

        public void Init(CipherMode opmode, IKey? key, GCMParameterSpec spec)
        {
            _modo = opmode;
            _clave = (key as ClaveAes)?.Bytes ?? throw new InvalidOperationException("Clave no válida.");
            // TLen is ignored: the tag is always 16 bytes here, while Java uses the length the
            // spec gives.
            _iv = spec.GetIV();
        }

        public byte[]? GetIV() => _iv?.ToArray();

        public byte[] DoFinal(byte[] input)
        {
            if (_clave is null || _iv is null) throw new InvalidOperationException("Cipher sin inicializar.");

            // AesGcm only takes a 12-byte IV, so another IV length throws here, where Java accepts
            // it.
            using var aes = new AesGcm(_clave, TagBytes);
            if (_modo == CipherMode.EncryptMode)
            {
                var salida = new byte[input.Length + TagBytes];
                aes.Encrypt(_iv, input, salida.AsSpan(0, input.Length), salida.AsSpan(input.Length));
                return salida;
            }

            if (input.Length < TagBytes) throw new ArgumentException("Datos cifrados demasiado cortos.");
            var plano = new byte[input.Length - TagBytes];
            try
            {
                aes.Decrypt(_iv, input.AsSpan(0, plano.Length), input.AsSpan(plano.Length), plano);
            }
            catch (AuthenticationTagMismatchException ex)
            {
                throw new AEADBadTagException("mac check in GCM failed", ex);
            }
            return plano;
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class GCMParameterSpec
    {
        private readonly byte[] _iv;

        public GCMParameterSpec(int tLen, byte[] src)
        {
            TLen = tLen;
            _iv = src.ToArray();
        }

        public int TLen { get; }

        public byte[] GetIV() => _iv.ToArray();
    }
}
