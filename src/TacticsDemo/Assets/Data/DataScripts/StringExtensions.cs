/*
 * Shorthands that localize a key through TextDatabase and parse a string into enum T.
 */
using System;

public static class StringExtensions
{
	public static string Localize(this string key)
	{
		return TextDatabase.Localize(key);
	}

	public static T Parse<T>(this string value) where T : struct
	{
		return Enum.Parse<T>(value);
	}
}
