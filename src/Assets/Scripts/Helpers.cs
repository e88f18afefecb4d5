using UnityEngine;
using System.Text;
using System.Security.Cryptography;

public static class Helpers
{
	private const int KeySize = 32;		// AES-256
	private const int BlockSize = 16;	// AES block, IV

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
	// Save data encryption : AES-256 (CBC, random IV before the cipher), Base64 text.
	// A 32-character key is the AES key itself; any other key (the device id ...)
	// is turned into one with SHA-256.

	public static string Encrypt(string plain, string key)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _aesKey(key);
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV);
			byte[] output = new byte[aes.IV.Length + cipher.Length];
			aes.IV.CopyTo(output, 0);
			cipher.CopyTo(output, aes.IV.Length);
			return System.Convert.ToBase64String(output);
		}
	}

	// Throws (FormatException, CryptographicException) on a text that is not ours or another key's.
	public static string Decrypt(string cipherText, string key)
	{
		byte[] input = System.Convert.FromBase64String(cipherText.Trim());
		using (Aes aes = Aes.Create())
		{
			aes.Key = _aesKey(key);
			byte[] iv = input[..BlockSize];
			return Encoding.UTF8.GetString(aes.DecryptCbc(input[BlockSize..], iv));
		}
	}

	private static byte[] _aesKey(string key)
	{
		byte[] raw = Encoding.UTF8.GetBytes(key);
		return (raw.Length == KeySize) ? raw : SHA256.HashData(raw);
	}
}
