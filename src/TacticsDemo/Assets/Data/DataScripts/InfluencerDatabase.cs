#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;
using LitJson;

public class InfluencerDatabase : BaseDatabase<InfluencerDatabase, InfluencerData>
{
	public static string InfluencerId { get; set; }

	public string GetReplacementId(string copId)
	{
		if(InfluencerId == null)
			return copId;
		
		InfluencerData influencer;
		TryGetValue(InfluencerId, out influencer);

		if (influencer == null)
			return copId;

		EmployeeData copData = EmployeeDatabase.Instance[copId];
		if (copData.ReplacementIndex == 0)
			return copId;

		string replacementCopId = influencer.ReplacementIds[copData.ReplacementIndex - 1];
		if (string.IsNullOrWhiteSpace(replacementCopId))
			return copId;

		EmployeeData replacementData = EmployeeDatabase.Instance[replacementCopId];

		replacementData.Inventory = copData.Inventory;
		replacementData.Level = copData.Level;
		replacementData.Perks = copData.Perks;
		replacementData.Shooting = copData.Shooting;
		replacementData.Speed = copData.Speed;
		replacementData.Strength = copData.Strength;

		return replacementCopId;
	}

	private const string AssetName = "InfluencerDatabase";
	private const string MenuName = "This is the Police/Data/Influencer Database...";

	private static InfluencerDatabase instance;
	public static InfluencerDatabase Instance
	{
		get
		{
			if (instance == null)
			{
				instance = DataAssetManager.LoadOrCreateDataAsset<InfluencerDatabase>(AssetName);
			}

			return instance;
		}
	}

	public InfluencerData GetByPassword(string password)
	{
		foreach(var i in Items)
		{
			if (i.Password == password)
				return i;
		}

		return null;
	}

}

[System.Serializable]
public class InfluencerData : BaseData
{
	public string Password;
	public string[] ReplacementIds;

	protected override void LoadFromJson(LitJson.JsonData data)
	{
		data.TryGetValue("pass", out Password);

		ReplacementIds = new string[7];
		for (int i = 1; i <= ReplacementIds.Length; i++)
		{
			string id;
			data.TryGetValue("cop" + i, out id);
			if(!string.IsNullOrWhiteSpace(id))
			{
				ReplacementIds[i-1] = id;
			}
		}
	}
}
