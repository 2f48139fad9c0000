/*
 * Copies spreadsheet-style key/value rows onto the public fields of an object by reflection, and
 * can push chosen field values back to a cloud sheet through GoogleDataConnector. Load takes rows
 * shaped as {"key", "value"} and returns the public field names that no row supplied.
 * SendParameters takes a list of field names in the same form and uploads each field's current
 * value under its name.
 */
using System.Collections.Generic;
using LitJson;
using System.Reflection;
using UnityEngine;

public class CustomObjectJsonLoader 
{
	public static List<string> Load<T>(T result, JsonData[] data) where T : new()
	{
		System.Type instanceType = typeof(T);

		// Starts with every public field name. Each key that gets a value is removed, so whatever
		// remains at the end is a field the JSON never set.
		List<string> processedFields = new List<string>();

		foreach(FieldInfo field in instanceType.GetFields())
		{
			processedFields.Add(field.Name);
		}

		foreach (JsonData item in data)
		{
			string key;
			if(item.TryGetValue("key", out key))
			{
				key = key.Trim();
				FieldInfo field = instanceType.GetField(key);

				JsonData value;
				if (item.TryGetValue("value", out value))
				{
					if (field == null)
					{
						Debug.LogWarning("Field with name '" + key + "' not found in the object.");
						// A key with a value but no matching public field is logged and skipped. A
						// row with no "value" entry is ignored without a warning.
						continue;
					}

					processedFields.Remove(key);
					if(field.FieldType == typeof(float))
					{
						// A JSON number with a fractional part is read through double. Any other
						// number is read through long, so 3 becomes 3f.
						field.SetValue(result, value.IsDouble ? (float)(double)value : (float)(long)value);
					}

					// Only float, string, int and bool fields are assigned. A field of any other
					// type is still removed from the leftover list but keeps its old value.
					if(field.FieldType == typeof(string))
					{
						field.SetValue(result, (string)value);
					}

					if (field.FieldType == typeof(int))
					{
						field.SetValue(result, (int)value);
					}

					if (field.FieldType == typeof(bool))
					{
						field.SetValue(result, (bool)value);
					}
				}
			}
		}

		foreach(string field in processedFields)
		{
			Debug.LogWarning("Field with name '" + field + "' not found in the JSON data.");
		}

		return processedFields;
	}

	public static void SendParameters<T>(T obj, List<string> fields, string sheetName)
	{
		System.Type instanceType = typeof(T);

		for (int i = 0; i < fields.Count; i++)
		{
			string key = fields[i];
			FieldInfo field = instanceType.GetField(key);
			// Names that are not public fields of T are skipped without a log.
			if (field == null)
			{
				continue;
			}

			GoogleDataConnector.Instance.SaveDataOnTheCloud(sheetName, key,field.GetValue(obj).ToString());
		}
	}
}
