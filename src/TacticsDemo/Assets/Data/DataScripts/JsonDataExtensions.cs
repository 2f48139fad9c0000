/*
 * Reads typed values out of JSON objects. TryGetValue hands back the wrapped node itself when T
 * matches; otherwise it unwraps the scalar and converts it with the invariant culture. TryGetEnum
 * reads a string and parses it as an enum.
 */
using System;
using System.Globalization;
using LitJson;

public static class JsonDataExtensions
{
	public static bool TryGetValue<T>(this JsonData data, string key, out T value)
	{
		value = default(T);
		JsonData d = data.ContainsKey(key) ? data[key] : null;
		if (d == null)
		{
			return false;
		}

		// Matches when T is JsonData or an interface it implements, e.g. reading a nested object.
		if (d is T)
		{
			value = (T)(object)d;
			return true;
		}

		object raw;
		if (d.IsString)
			raw = (string)d;
		else if (d.IsInt)
			raw = (int)d;
		else if (d.IsLong)
			raw = (long)d;
		else if (d.IsDouble)
			raw = (double)d;
		else if (d.IsBoolean)
			raw = (bool)d;
		else
			return false;

		try
		{
			// Only FormatException is caught, so "abc" read as int gives false, but 300 read as
			// byte throws OverflowException.
			value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
			return true;
		}
		catch (FormatException)
		{
			return false;
		}
	}

	public static bool TryGetEnum<T>(this JsonData data, string key, out T value)
	{
		string text;
		value = default(T);
		return data.TryGetValue(key, out text) && EnumExtension.TryParse(text, out value);
	}
}
