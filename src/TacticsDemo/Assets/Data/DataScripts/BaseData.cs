/*
 * Base for one sheet row read from JSON. Load reads "id" first and calls the subclass's
 * LoadFromJson only when that id is non-empty. Any exception is caught and logged with the id and
 * concrete type, so one bad row does not stop the rows after it. The static helpers parse ids,
 * index lists, enums, hex colours and typographic text for subclasses.
 */
using System;
using UnityEngine;
using LitJson;
using System.Globalization;

[System.Serializable]
public abstract class BaseData
{
	public string Id;

	protected abstract void LoadFromJson(JsonData data);

	public void Load(JsonData data)
	{
		try
		{
			Id = (string)data["id"];
			if (!string.IsNullOrEmpty(Id))
			{
				LoadFromJson(data);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			Debug.LogError(Id + ": " + GetType() + ":\n" + e);
		}
	}

	protected static string CleanupId(string id)
	{
		// Keeps only the text before the first colon, trimmed, so "A12 : label" gives "A12".
		string[] split = id.Split(':');
		return split[0].Trim();
	}

	protected static bool TryGetCleanedUpId(JsonData data, string key, out string value)
	{
		if (data.TryGetValue(key, out value))
		{
			value = CleanupId(value);
			return true;
		}

		return false;
	}

	protected static int[] ParseIndices(string text)
	{
		// Empty entries are dropped, so "1,,3" gives [1, 3]. A non-numeric entry makes int.Parse
		// throw.
		string[] data = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

		int[] indices = new int[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			indices[i] = int.Parse(data[i]);
		}

		return indices;
	}

	public static bool TryParseEnum<T>(JsonData data, string id, out T value)
	{
		JsonData d;
		if (data.TryGetValue(id, out d))
		{
			return EnumExtension.TryParse<T>((string)d, out value);
		}

		value = default(T);
		return false;
	}

	protected static bool TryParseColor(JsonData data, string id, out Color value)
	{
		string hex;
		// A missing or empty value yields white and false.
		data.TryGetValue(id, out hex);
		if(string.IsNullOrEmpty(hex))
		{
			value = Color.white;
			return false;
		}

		// Expects "#RRGGBB" and skips the first character, so "#FF8000" gives 255, 128, 0, which
		// becomes (1, 0.502, 0).
		int r = Int32.Parse(hex.Substring(1, 2), NumberStyles.HexNumber);
		int g = Int32.Parse(hex.Substring(3, 2), NumberStyles.HexNumber);
		int b = Int32.Parse(hex.Substring(5, 2), NumberStyles.HexNumber);

		value = new Color(r / 255f, g / 255f, b / 255f);

		return true;
	}

	protected static string CleanupText(string text)
	{
		// Turns curly quotes into straight ones, an em dash or "--" into an en dash, and "…" into
		// three dots.
		return text.Replace('“', '"').Replace('”', '"').Replace('‘', '\'').Replace('’', '\'').Replace('—', '–').Replace("--", "–").Replace("…", "...").Trim();
	}
}
