/*
 * Encrypts and decrypts strings with RijndaelManaged, using a key and IV derived by
 * Rfc2898DeriveBytes (PBKDF2) from a fixed password literal and a fixed salt. Plaintext is UTF-8
 * encoded, written through a CryptoStream into memory and returned as Base64, and Decrypt reverses
 * each step. Because the derivation is deterministic, both directions get the same key and IV
 * without storing them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalnoTix
{
	internal static class Encryption
	{
		private static readonly byte[] salt = Encoding.ASCII.GetBytes("ENCRYPTION_SALT_PLACEHOLDER");

		public static string Encrypt(string textToEncrypt)
		{
			return Encrypt(textToEncrypt, "ENCRYPTION_PASSWORD_PLACEHOLDER");
		}

		public static string Decrypt(string extToDecrypt)
		{
			return Decrypt(extToDecrypt, "ENCRYPTION_PASSWORD_PLACEHOLDER");
		}

		private static string Encrypt(string textToEncrypt, string encryptionPassword)
		{
			RijndaelManaged algorithm = GetAlgorithm(encryptionPassword);

			// Null or empty input returns "" before any cipher work, and Decrypt does the same, so
			// an empty string round-trips.
			if (textToEncrypt == null || textToEncrypt == "")
				return "";

			byte[] encryptedBytes;
			using (ICryptoTransform encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV))
			{
				encryptedBytes = InMemoryCrypt(Encoding.UTF8.GetBytes(textToEncrypt), encryptor);
			}
			return Convert.ToBase64String(encryptedBytes);
		}

		private static string Decrypt(string encryptedText, string encryptionPassword)
		{
			RijndaelManaged algorithm = GetAlgorithm(encryptionPassword);

			if (encryptedText == null || encryptedText == "")
				return "";

			byte[] decryptedBytes;
			using (ICryptoTransform decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV))
			{
				decryptedBytes = InMemoryCrypt(Convert.FromBase64String(encryptedText), decryptor);
			}
			return Encoding.UTF8.GetString(decryptedBytes);
		}

		private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
		{
			MemoryStream memory = new MemoryStream();
			using (Stream stream = new CryptoStream(memory, transform, CryptoStreamMode.Write))
			{
				// Disposing the CryptoStream at the end of the using block writes the final padded
				// block, so memory.ToArray must come after it.
				stream.Write(data, 0, data.Length);
			}
			return memory.ToArray();
		}

		private static RijndaelManaged GetAlgorithm(string encryptionPassword)
		{
			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(encryptionPassword, salt);
			RijndaelManaged algorithm = new RijndaelManaged();
			// RijndaelManaged defaults to a 256-bit key and a 128-bit block, so 32 bytes and then
			// 16 bytes are drawn. The IV bytes follow the key bytes in the same derived stream.
			int bytesForKey = algorithm.KeySize / 8;
			int bytesForIV = algorithm.BlockSize / 8;
			algorithm.Key = key.GetBytes(bytesForKey);
			algorithm.IV = key.GetBytes(bytesForIV);
			return algorithm;
		}
	}
}
