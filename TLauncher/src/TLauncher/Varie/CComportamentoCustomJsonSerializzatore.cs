/*
 * Adds opt-in encryption and conditional omission of string properties to Newtonsoft.Json
 * serialization. The contract resolver turns the passphrase into a 32-byte AES key once in its
 * constructor and shares it with every value provider it creates. A string property marked with
 * JsonEncryptAttribute is written as Base64 of a random 16-byte IV followed by the AES ciphertext.
 * On reading, the same layout is decoded. For CCliente, the token properties are written only when
 * MantieniAccesso is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TLauncher.GestioneUtenti;

namespace TLauncher.Varie
{
    /// <summary>
    /// Marker with no data; CreateProperties acts on it only for properties whose type is string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonEncryptAttribute : Attribute
    {
    }

    public class CComportamentoCustomJsonSerializzatore : DefaultContractResolver
    {
        private readonly byte[] encryptionKeyBytes;

        /// <summary>
        /// Throws on null or empty. Any other passphrase is hashed with SHA-256, so the key is
        /// always 32 bytes (AES-256), whatever the passphrase length.
        /// </summary>
        public CComportamentoCustomJsonSerializzatore(string encryptionKey)
        {
            if (string.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentNullException(nameof(encryptionKey));
            }

            using (SHA256 sha256 = SHA256.Create())
            {
                this.encryptionKeyBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
            }
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            IList<JsonProperty> props = base.CreateProperties(type, memberSerialization);

            // Only string properties are examined, so the attribute on a property of any other
            // type has no effect.
            foreach (JsonProperty prop in props.Where(p => p.PropertyType == typeof(string)))
            {
                // Looks up the CLR property by UnderlyingName, the member name, not the JSON name,
                // so it still matches when the JSON name is renamed.
                PropertyInfo propInfo = type.GetProperty(prop.UnderlyingName);
                if (propInfo != null && propInfo.GetCustomAttribute<JsonEncryptAttribute>(true) != null)
                {
                    prop.ValueProvider = new EncryptedStringValueProvider(propInfo, this.encryptionKeyBytes);
                }

                // Logica generalizzata per access_token e refresh_token
                if (prop.DeclaringType == typeof(CCliente))
                {
                    // Compares the JSON PropertyName, unlike the reflection lookup above, so these
                    // names must match the serialized names exactly.
                    if (prop.PropertyName == "access_token" || prop.PropertyName == "refresh_token")
                    {
                        // With MantieniAccesso false, the two tokens are left out of the output
                        // entirely. This applies whether or not they are also encrypted.
                        prop.ShouldSerialize = instance => ((CCliente)instance).MantieniAccesso;
                    }
                }
            }
            return props;
        }

        private class EncryptedStringValueProvider : IValueProvider
        {
            private readonly PropertyInfo targetProperty;
            private readonly byte[] encryptionKey;

            public EncryptedStringValueProvider(PropertyInfo targetProperty, byte[] encryptionKey)
            {
                this.targetProperty = targetProperty;
                this.encryptionKey = encryptionKey;
            }

            /// <summary>
            /// Null or empty strings pass through unencrypted. Example: "abcde" gives 5 UTF-8
            /// bytes, which PKCS7 pads to one 16-byte block. With the 16-byte IV that is 32 bytes,
            /// or 44 Base64 characters.
            /// </summary>
            public object GetValue(object target)
            {
                string value = (string)targetProperty.GetValue(target);
                if (string.IsNullOrEmpty(value))
                {
                    return value;
                }

                using (MemoryStream msInput = new MemoryStream(Encoding.UTF8.GetBytes(value), false))
                using (MemoryStream msOutput = new MemoryStream())
                {
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = this.encryptionKey;
                        // Aes.Create generates a fresh random IV, so the same text encrypts
                        // differently on each write. Writing the IV first lets SetValue recover
                        // it.
                        byte[] iv = aes.IV;
                        msOutput.Write(iv, 0, iv.Length);
                        msOutput.Flush();

                        using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, iv))
                        using (CryptoStream cs = new CryptoStream(msOutput, encryptor, CryptoStreamMode.Write))
                        {
                            msInput.CopyTo(cs);
                        }
                        // Read only after the CryptoStream is disposed, because its disposal
                        // writes the final padded block.
                        return Convert.ToBase64String(msOutput.ToArray());
                    }
                }
            }

            /// <summary>
            /// Reverses GetValue: decodes Base64, takes the first 16 bytes as the IV, and decrypts
            /// the rest with the shared key.
            /// </summary>
            public void SetValue(object target, object value)
            {
                string encryptedValue = value as string;
                if (string.IsNullOrEmpty(encryptedValue))
                {
                    targetProperty.SetValue(target, encryptedValue);
                    return;
                }

                try
                {
                    using (MemoryStream msInput = new MemoryStream(Convert.FromBase64String(encryptedValue), false))
                    using (MemoryStream msOutput = new MemoryStream())
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = this.encryptionKey;
                        byte[] iv = new byte[16];
                        // Fewer than 16 bytes means no complete IV. The exception raised here is
                        // caught below like any other decryption failure.
                        if (msInput.Read(iv, 0, iv.Length) < iv.Length)
                        {
                            throw new CryptographicException("IV is missing or invalid.");
                        }
                        aes.IV = iv;
                        using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                        using (CryptoStream cs = new CryptoStream(msInput, decryptor, CryptoStreamMode.Read))
                        {
                            cs.CopyTo(msOutput);
                        }
                        string plainText = Encoding.UTF8.GetString(msOutput.ToArray());
                        targetProperty.SetValue(target, plainText);
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
                {
                    // Input that is not Base64, lacks an IV, or fails decryption is stored
                    // unchanged rather than failing deserialization.
                    targetProperty.SetValue(target, encryptedValue);
                }
            }
        }
    }
}
