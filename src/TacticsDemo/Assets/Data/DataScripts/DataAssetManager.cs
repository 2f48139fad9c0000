using UnityEngine;
#if UNITY_EDITOR
using System.IO;
using UnityEditor;
#endif

public static class DataAssetManager 
{
	private const string AssetsPath = "Assets";
	private const string ResourcesPath = "AssetBundles/Data";
	private const string AssetExtension = ".asset";

	public static T LoadOrCreateDataAsset<T>(string assetName) where T : ScriptableObject
	{
		T item = GameAssetBundleManager.LoadScriptableObject<T>(AssetCategory.Data, assetName);

		if(item == null)
		{
			item = ScriptableObject.CreateInstance<T>();
		}

		return item;
	}

	public static void SaveAsset<T>(T instance) where T : ScriptableObject
	{
#if UNITY_EDITOR
		string path = AssetsPath + "/" + ResourcesPath + "/" + "Data-" + ((typeof(T).Name).Replace("atabase", "") + AssetExtension);
		if(!AssetDatabase.IsValidFolder(AssetsPath + "/" + ResourcesPath))
		{
			Directory.CreateDirectory(AssetsPath + "/" + ResourcesPath);
		}

		AssetDatabase.CreateAsset(instance, path);
		EditorUtility.SetDirty(instance);
		AssetDatabase.SaveAssets();
#endif
	}
}
