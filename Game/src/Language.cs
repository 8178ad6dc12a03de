using UnityEngine;

/// <summary>
/// Text lookup in the language sheets. A sheet is a tab-separated TextAsset in Resources: a header
/// row of column codes (see LanguageCode) after the key column, then one row per key.
/// </summary>
public static class Language
{
	private static LanguageCode currentLanguage = LanguageCode.EN;

	/// <summary>
	/// The text of key in the current language. A missing key gives a text holding "#!#".
	/// </summary>
	public static string Get(string key, string sheet)
	{
		return GetFromCache(currentLanguage, key, sheet);
	}

	/// <summary>
	/// The raw cell of key in the column code, whatever the current language is. An empty or
	/// absent cell gives "".
	/// </summary>
	public static string GetFromCache(LanguageCode code, string key, string sheet)
	{
		TextAsset asset = (TextAsset)Resources.Load(sheet, typeof(TextAsset));
		if (asset == null)
		{
			return "#!#" + key;
		}

		string[] rows = asset.text.Split('\n');
		int column = System.Array.IndexOf(rows[0].TrimEnd('\r').Split('\t'), code.ToString());
		for (int i = 1; i < rows.Length; i++)
		{
			string[] cells = rows[i].TrimEnd('\r').Split('\t');
			if (cells[0] == key)
			{
				return (column > 0 && column < cells.Length) ? cells[column] : "";
			}
		}
		return "#!#" + key;
	}

	public static LanguageCode CurrentLanguage()
	{
		return currentLanguage;
	}

	public static void SwitchLanguage(LanguageCode code)
	{
		currentLanguage = code;
	}
}
