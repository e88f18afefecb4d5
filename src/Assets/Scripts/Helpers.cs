using UnityEngine;
using System.Text;
using System.Security.Cryptography;

public static class Helpers
{
	private const int KeySize = 32;		// AES-256
	private const int BlockSize = 16;	// AES block, IV
	private const int MacSize = 32;		// HMAC-SHA256

	// ------------------------------------------------------------------
	// Objects

	public static Component GetComponentByName(string gameObjectName, System.Type type)
	{
		GameObject obj = GameObject.Find(gameObjectName);
		if (!obj)
		{
			return null;
		}
		return obj.GetComponent(type);
	}

	public static GameObject GetGameObjByName(string gameObjectName)
	{
		return GameObject.Find(gameObjectName);
	}

	// A direct child first, then the children's children.
	public static GameObject GetGameObjectInChild(GameObject parent, string childName)
	{
		if (!parent)
		{
			return null;
		}

		Transform child = parent.transform.Find(childName);
		if (child)
		{
			return child.gameObject;
		}

		for (int i = 0; i < parent.transform.childCount; i++)
		{
			GameObject found = GetGameObjectInChild(parent.transform.GetChild(i).gameObject, childName);
			if (found)
			{
				return found;
			}
		}

		return null;
	}

	// false when the material is missing (or the object has no renderer)
	public static bool SetMaterial(GameObject obj, string resourcePath)
	{
		if (!obj)
		{
			return false;
		}

		Material mat = Resources.Load(resourcePath, typeof(Material)) as Material;
		if (!mat)
		{
			return false;
		}

		Renderer rend = obj.renderer;
		if (!rend)
		{
			return false;
		}

		rend.material = mat;
		return true;
	}

	// ------------------------------------------------------------------
	// Values

	public static bool StringContains(string s, string part)
	{
		if (null == s || null == part)
		{
			return false;
		}
		return s.IndexOf(part, System.StringComparison.Ordinal) >= 0;
	}

	// max exclusive
	public static int RandomInt(int min, int max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	public static string GetDeviceID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	// ------------------------------------------------------------------
	// Save data encryption : AES-256 (CBC, random IV) with an HMAC-SHA256 over IV and
	// cipher, Base64 text. A 32-character key is the AES key itself; any other key
	// (the device id ...) is turned into one with SHA-256.

	public static string Encrypt(string plain, string key)
	{
		if (null == plain)
		{
			throw new System.ArgumentNullException("plain");
		}

		byte[] aesKey = _aesKey(key);
		byte[] data = Encoding.UTF8.GetBytes(plain);

		byte[] iv;
		byte[] cipher;
		using (Aes aes = Aes.Create())
		{
			aes.Key = aesKey;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.GenerateIV();
			iv = aes.IV;

			using (ICryptoTransform enc = aes.CreateEncryptor())
			{
				cipher = enc.TransformFinalBlock(data, 0, data.Length);
			}
		}

		byte[] output = new byte[BlockSize + cipher.Length + MacSize];
		System.Buffer.BlockCopy(iv, 0, output, 0, BlockSize);
		System.Buffer.BlockCopy(cipher, 0, output, BlockSize, cipher.Length);

		byte[] mac = _mac(aesKey, output, BlockSize + cipher.Length);
		System.Buffer.BlockCopy(mac, 0, output, BlockSize + cipher.Length, MacSize);

		return System.Convert.ToBase64String(output);
	}

	// Throws (FormatException, CryptographicException) on text that is not ours or another key's.
	public static string Decrypt(string cipherText, string key)
	{
		if (null == cipherText)
		{
			throw new System.ArgumentNullException("cipherText");
		}

		byte[] aesKey = _aesKey(key);
		byte[] input = System.Convert.FromBase64String(cipherText.Trim());

		int cipherLength = input.Length - BlockSize - MacSize;
		if (cipherLength < BlockSize || 0 != (cipherLength % BlockSize))
		{
			throw new CryptographicException("Helpers.Decrypt : not an encrypted text.");
		}

		byte[] mac = _mac(aesKey, input, BlockSize + cipherLength);
		byte[] storedMac = new byte[MacSize];
		System.Buffer.BlockCopy(input, BlockSize + cipherLength, storedMac, 0, MacSize);
		if (!CryptographicOperations.FixedTimeEquals(mac, storedMac))
		{
			throw new CryptographicException("Helpers.Decrypt : wrong key or damaged text.");
		}

		byte[] iv = new byte[BlockSize];
		System.Buffer.BlockCopy(input, 0, iv, 0, BlockSize);

		byte[] data;
		using (Aes aes = Aes.Create())
		{
			aes.Key = aesKey;
			aes.IV = iv;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;

			using (ICryptoTransform dec = aes.CreateDecryptor())
			{
				data = dec.TransformFinalBlock(input, BlockSize, cipherLength);
			}
		}

		return Encoding.UTF8.GetString(data);
	}

	private static byte[] _aesKey(string key)
	{
		if (null == key)
		{
			throw new System.ArgumentNullException("key");
		}

		byte[] raw = Encoding.UTF8.GetBytes(key);
		if (raw.Length == KeySize)
		{
			return raw;
		}

		using (SHA256 sha = SHA256.Create())
		{
			return sha.ComputeHash(raw);
		}
	}

	// the MAC key is derived from the AES key, so the two are never the same bytes
	private static byte[] _mac(byte[] aesKey, byte[] buffer, int count)
	{
		byte[] macKey;
		using (SHA256 sha = SHA256.Create())
		{
			byte[] label = Encoding.UTF8.GetBytes("Helpers.MAC");
			byte[] seed = new byte[label.Length + aesKey.Length];
			System.Buffer.BlockCopy(label, 0, seed, 0, label.Length);
			System.Buffer.BlockCopy(aesKey, 0, seed, label.Length, aesKey.Length);
			macKey = sha.ComputeHash(seed);
		}

		using (HMACSHA256 hmac = new HMACSHA256(macKey))
		{
			return hmac.ComputeHash(buffer, 0, count);
		}
	}
}
