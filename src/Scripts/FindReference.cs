/*
 * Static helper with one method taking an object and a prefab flag and returning a list.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindReference
{
	public static List<Object> FindReferencesTo(Object to, bool includePrefabs = false)
	{
		return null;
	}
}
