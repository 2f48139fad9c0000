/*
 * Wraps the non-generic Enum.TryParse so that a failed parse gives default(T) and false.
 */
using System;

public static class EnumExtension
{
	public static bool TryParse<T>(string value, out T result)
	{
		object parsed;
		if (Enum.TryParse(typeof(T), value, out parsed))
		{
			result = (T)parsed;
			return true;
		}

		result = default(T);
		return false;
	}
}
