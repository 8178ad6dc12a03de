/*
 * Creates one shared instance on first use and passes each save, load or delete straight to
 * PlayerPrefs by key. Reads return the given default when the key is absent.
 */
using UnityEngine;

// The save store. Every saved value is kept in PlayerPrefs under its key.
public class Crypt
{
	private static Crypt instance;

	public static Crypt Instance
	{
		get
		{
			// The instance is built on first access, so no scene object or setup call is needed.
			if (instance == null)
			{
				instance = new Crypt();
			}

			return instance;
		}
	}

	public void setInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public int getInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public void setString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public string getString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public void deleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}
}
