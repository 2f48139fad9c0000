/*
 * Copies every instance field, public or private, from src to dst, walking up src's base types;
 * dst must be of src's type or SetValue throws.
 */
using System;
using System.Reflection;

public static class ReflectionUtils
{
	public static void ShallowCopy(object src, object dst)
	{
		for (Type type = src.GetType(); type != null; type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				field.SetValue(dst, field.GetValue(src));
			}
		}
	}
}
