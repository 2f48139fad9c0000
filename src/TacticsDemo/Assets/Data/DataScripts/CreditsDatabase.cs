using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class CreditsDatabase : BaseDatabase<CreditsDatabase, CreditsData>
{
	private const string AssetName = "CreditsDatabase";
	private const string MenuName = "This is the Police/Data/Credits Database...";

	private static CreditsDatabase instance;
	public static CreditsDatabase Instance
	{
		get
		{
			if (instance == null)
			{
				instance = DataAssetManager.LoadOrCreateDataAsset<CreditsDatabase>(AssetName);
			}

			return instance;
		}
	}
}

[System.Serializable]
public class CreditsData : BaseData
{
	public CreditsFormats Format;
	public string Text;

	protected override void LoadFromJson(LitJson.JsonData data)
	{
		TryParseEnum(data, "type", out Format);
		data.TryGetValue("text", out Text);

		Text = CleanupText(Text);
	}
}
