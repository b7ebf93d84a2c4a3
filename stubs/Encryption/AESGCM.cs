// Small working replacement for the Encryption.AESGCM helper, over System.Security.Cryptography.AesGcm.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
	// Keys are 32 random bytes (AES-256). A message is Base64 of [nonSecretPayload][12-byte nonce][ciphertext][16-byte tag].
	public static class AESGCM
	{
		const int NonceSize = 12, TagSize = 16;

		public static byte[] NewKey() { return RandomNumberGenerator.GetBytes(32); }

		public static string SimpleEncrypt(string secretMessage, byte[] key, byte[] nonSecretPayload = null)
		{
			var p = nonSecretPayload ?? Array.Empty<byte>();
			var plain = Encoding.UTF8.GetBytes(secretMessage);
			var o = new byte[p.Length + NonceSize + plain.Length + TagSize];
			p.CopyTo(o, 0);
			var nonce = o.AsSpan(p.Length, NonceSize);
			RandomNumberGenerator.Fill(nonce);
			using (var g = new AesGcm(key, TagSize))
				g.Encrypt(nonce, plain, o.AsSpan(p.Length + NonceSize, plain.Length), o.AsSpan(o.Length - TagSize), p);
			return Convert.ToBase64String(o);
		}

		// Returns null when the text is not such a message or fails authentication with this key.
		public static string SimpleDecrypt(string encryptedMessage, byte[] key, int nonSecretPayloadLength = 0)
		{
			try
			{
				var o = Convert.FromBase64String(encryptedMessage);
				int n = o.Length - nonSecretPayloadLength - NonceSize - TagSize;
				if (n < 0) return null;
				var plain = new byte[n];
				using (var g = new AesGcm(key, TagSize))
					g.Decrypt(o.AsSpan(nonSecretPayloadLength, NonceSize), o.AsSpan(nonSecretPayloadLength + NonceSize, n), o.AsSpan(o.Length - TagSize), plain, o.AsSpan(0, nonSecretPayloadLength));
				return Encoding.UTF8.GetString(plain);
			}
			catch (Exception) { return null; }
		}
	}
}
