/*
 * Encrypts and decrypts strings with Rijndael in CBC mode using 256-bit key and block sizes,
 * taking key and IV from the ASCII bytes of shared constants, and carries the ciphertext as Base64
 * with '+' and '/' swapped for '-' and '_'. Decrypt reverses Encrypt's steps, so the cipher
 * settings in both methods must stay identical.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ResponseSystem.Model.Helpers {
	/// <summary>
	/// AES Encryption for encrypting the login password for storage (in an encrypted fashion)
	/// </summary>
	public static class AES {

		/// <summary>
		/// Encrypts the specified toEncrypt string
		/// </summary>
		/// <param name="toEncrypt">The string to encrypt</param>
		/// <returns></returns>
		public static string Encrypt(string toEncrypt) {

			RijndaelManaged rijndaelCipher = new RijndaelManaged();
			// Zero padding fills the plaintext to a multiple of 32 bytes; for example, 5 ASCII
			// bytes become one 32-byte block, which is 44 Base64 characters.
			rijndaelCipher.Padding = PaddingMode.Zeros;
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.KeySize = 256;
			rijndaelCipher.BlockSize = 256;

			byte[] pwdBytes = Encoding.ASCII.GetBytes(values.Salt);
			byte[] keyBytes = Encoding.ASCII.GetBytes(values.Key);
			ICryptoTransform transform = rijndaelCipher.CreateEncryptor(keyBytes, pwdBytes);
			MemoryStream memoryStream = new MemoryStream();

			CryptoStream cryptoStream =
			new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);

			byte[] plainText = Encoding.ASCII.GetBytes(toEncrypt);
			cryptoStream.Write(plainText, 0, plainText.Length);
			cryptoStream.FlushFinalBlock();
			// The character swap keeps the output free of '+' and '/'.
			return Convert.ToBase64String(memoryStream.ToArray()).Replace('+', '-').Replace('/', '_');
		}

		/// <summary>
		/// Decrypts the specified encrypted string
		/// </summary>
		/// <param name="encrypted">The string to decrypt</param>
		/// <returns></returns>
		public static string Decrypt(string encrypted) {
			string ret = values.Blank;
			// A null or empty input returns the blank value without touching the cipher.
			if (String.IsNullOrEmpty(encrypted))
				return ret;
			RijndaelManaged rijndaelCipher = new RijndaelManaged();
			rijndaelCipher.Padding = PaddingMode.Zeros;
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.KeySize = 256;
			rijndaelCipher.BlockSize = 256;
			byte[] pwdBytes = Encoding.ASCII.GetBytes(values.Salt);
			byte[] keyBytes = Encoding.ASCII.GetBytes(values.Key);
			ICryptoTransform transform = rijndaelCipher.CreateDecryptor(keyBytes, pwdBytes);
			encrypted = encrypted.Replace('-', '+').Replace('_', '/');
			byte[] cipherText;
			try {
				cipherText = Convert.FromBase64String(encrypted);
			}
			catch {
				// Malformed Base64 yields the blank value instead of an exception.
				return ret;
			}
			MemoryStream memoryStream = new MemoryStream(cipherText);
			CryptoStream cryptoStream =
			new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
			// Plaintext is read back into the ciphertext buffer, and the zero padding is trimmed
			// after decoding.
			cryptoStream.Read(cipherText, 0, cipherText.Length);
			string end = System.Text.Encoding.UTF8.GetString(cipherText).TrimEnd('\0');
			return end;
		}
	}
}
