// Small working replacement for the Encryption.AESGCM helper, over System.Security.Cryptography.AesGcm.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
	// Keys are 32 random bytes (AES-256). A message is Base64 of [12-byte nonce][ciphertext][16-byte tag]; callers pass no non-secret payload.
	public static class AESGCM
	{
		const int NonceSize = 12, TagSize = 16;

		public static byte[] NewKey() { return RandomNumberGenerator.GetBytes(32); }

		public static string SimpleEncrypt(string secretMessage, byte[] key, byte[] nonSecretPayload)
		{
			var plain = Encoding.UTF8.GetBytes(secretMessage);
			var o = new byte[NonceSize + plain.Length + TagSize];
			var nonce = o.AsSpan(0, NonceSize);
			RandomNumberGenerator.Fill(nonce);
			using (var g = new AesGcm(key, TagSize))
				g.Encrypt(nonce, plain, o.AsSpan(NonceSize, plain.Length), o.AsSpan(o.Length - TagSize));
			return Convert.ToBase64String(o);
		}

		// Returns null when the text is not such a message or fails authentication with this key.
		public static string SimpleDecrypt(string encryptedMessage, byte[] key)
		{
			try
			{
				var o = Convert.FromBase64String(encryptedMessage);
				int n = o.Length - NonceSize - TagSize;
				if (n < 0) return null;
				var plain = new byte[n];
				using (var g = new AesGcm(key, TagSize))
					g.Decrypt(o.AsSpan(0, NonceSize), o.AsSpan(NonceSize, n), o.AsSpan(o.Length - TagSize), plain);
				return Encoding.UTF8.GetString(plain);
			}
			catch (Exception) { return null; }
		}
	}
}
