using System.Collections.Generic;
using UnityEngine;
using LitJson;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class EmployeeDatabase : BaseDatabase<EmployeeDatabase, EmployeeData>
{
	[Space]
	public Sprite CardNormal;
	public Sprite CardInjured;
	public Sprite CardDead;
	public Color PortraitColorInjured;
	public Color ProfessionalismColorNormal;
	public Color ProfessionalismColorInjured;
	public Color ProfessionalismColorDead;
	public Color [] EnergyColors;
	public Color [] SniperEnergyColors;
	public Gradient EnergyColor;
	public Gradient SniperEnergyColor;
	public Sprite HomeIcon;
	public Sprite DrunkIcon;
	public Sprite AlcoholicIcon;
	public Sprite SnitchIcon;
	public Sprite FiredIcon;
	public Sprite RestingIcon;
	public Sprite CuringAlcoholismIcon;
	public Sprite TrainingIcon;
	public Sprite AssaultIcon;
	public Sprite FindFramesIcon;
	public Sprite FindCluesIcon;
	public Sprite [] AssaultEntryA;
	public Sprite [] AssaultEntryB;

	private const string AssetName = "EmployeeDatabase";
	private const string MenuName = "This is the Police/Data/Employee Database...";

	private static EmployeeDatabase instance;
	public static EmployeeDatabase Instance
	{
		get
		{
			if (instance == null)
			{
				instance = DataAssetManager.LoadOrCreateDataAsset<EmployeeDatabase>(AssetName);
			}

			return instance;
		}
	}

	public Sprite GetEmployeePortrait(string id, bool isTired)
	{
		if(isTired)
			return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id + "T");

		return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id);
	}

	public Sprite GetEmployeePortraitBig(string id, bool isTired)
	{
		if(isTired)
			return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id + "BT");

		return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id + "B");
	}

	public Sprite GetEmployeePortraitShadow(string id, bool isTired)
	{
		if(isTired)
			return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id + "ST");

		return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id + "S");
	}

	public Sprite GetEmployeePortraitOutline(string id, bool isTired)
	{
		if(isTired)
			return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id + "OT");

		return GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, id + "O");
	}

	public void GetCopsForPreset(EmployeePresets preset, List<EmployeeData> list)
	{
		foreach(var c in Items)
		{
			if(c.Preset == preset)
				list.Add(c);
		}
	}
}

[System.Serializable]
public class EmployeeData : BaseData
{
	public GenderTypes Gender;
	public AgeGroups Age;
	public SkinColors SkinColor;
	public int Level;
	public List<TacticsItems> Inventory = new List<TacticsItems>();
	public List<TacticsSkills> Perks = new List<TacticsSkills>();
	public int Strength;
	public int Speed;
	public int Shooting;
	public EmployeePresets Preset;
	public int ReplacementIndex;

	protected override void LoadFromJson(JsonData data)
	{
		Gender = data["gender"].ToString().Parse<GenderTypes>();
		Age = data["age"].ToString().Parse<AgeGroups>();
		TryParseEnum(data, "skin", out SkinColor);

		data.TryGetValue("level", out Level);
		data.TryGetValue("strength", out Strength);
		data.TryGetValue("speed", out Speed);
		data.TryGetValue("shooting", out Shooting);
		data.TryGetEnum<EmployeePresets>("preset", out Preset);
		data.TryGetValue("replacement", out ReplacementIndex);

		for (int i = 1; i <= 4; i++)
		{
			string itemId;
			TacticsItems item;
			if (data.TryGetValue("inventory" + i, out itemId) && EnumExtension.TryParse(itemId, out item))
			{
				if(item != TacticsItems.None)
					Inventory.Add(item);
			}
		}

		for (int i = 1; i <= 3; i++)
		{
			string itemId;
			TacticsSkills item;
			if (data.TryGetValue("perk" + i, out itemId) && EnumExtension.TryParse(itemId, out item))
			{
				if(item != TacticsSkills.None)
					Perks.Add(item);
			}
		}
	}
}
