/*
 * Describes missions and their contracts, loaded from sheet JSON. MissionDatabase is a lazily
 * loaded singleton that can also be indexed by map location through the location's enum name. Each
 * MissionData parses its row in LoadFromJson: it derives the location from its id, counts the main
 * objectives and builds up to five MissionContractData entries. Its text properties build
 * localization keys from the id on every read, and several splice in the name of a kidnapped
 * employee taken from the live game state. Contract backgrounds cycle through three seasonal
 * variants chosen by mission id.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class MissionDatabase : BaseDatabase<MissionDatabase, MissionData>
{
    private const string AssetName = "MissionDatabase";
    private const string MenuName = "This is the Police/Data/Mission Database...";
    private static MissionDatabase instance;

    /// <summary>
    /// The lookup uses the enum name as the item id, so RiptonMapLocations.Airport looks up the
    /// entry "Airport".
    /// </summary>
    public MissionData this[RiptonMapLocations index]
    {
        get { return this[index.ToString()]; }
    }

    protected override void DoPostProcess()
    {
        base.DoPostProcess();
    }

    public static MissionDatabase Instance
    {
        get
        {
            if (instance == null)
            {
                instance = DataAssetManager.LoadOrCreateDataAsset<MissionDatabase>(AssetName);
            }
            return instance;
        }
    }
}

[System.Serializable]
public class MissionData : BaseData
{
    public RiptonMapLocations Location;

    public int MaxCops;

    public string Title
    {
        get { return TextDatabase.Localize(this.Id + "_TITLE"); }
    }
    public string LocationText
    {
        get { return TextDatabase.Localize(this.Id + "_LOCATION"); }
    }

    /// <summary>
    /// Maps locations to positions in the kidnapped list: BigRift and Airport take the first
    /// kidnapped employee, and BookStore and ConstructionSite take the second if there is one.
    /// Every other location, and an empty list, give null.
    /// </summary>
    public Employee KidnappedCop
    {
        get
        {
            if (GameManager.State.Employees.KidnappedEmployees.Count == 0)
            {
                return null;
            }

            if (this.Location == RiptonMapLocations.BigRift || this.Location == RiptonMapLocations.Airport)
            {
                return GameManager.State.Employees.KidnappedEmployees[0];
            }
            else if (this.Location == RiptonMapLocations.BookStore || this.Location == RiptonMapLocations.ConstructionSite)
            {
                return GameManager.State.Employees.KidnappedEmployees.Count > 1 ? GameManager.State.Employees.KidnappedEmployees[1] : null;
            }

            return null;
        }
    }

    public string LocationDescriptionText
    {
        get
        {
            string p0 = TextDatabase.Localize(this.Id + "_LOCATIONDESC");
            if (this.KidnappedCop != null)
            {
                // The employee's name fills the {0} slot in the localized text, wrapped in size
                // and font rich-text tags.
                p0 = string.Format(p0, "<size=24><font=\"Roboto-Black SDF\">" + this.KidnappedCop.FullName + "</font></size>");
            }

            return p0;
        }
    }

    public string ShortDescription
    {
        get { return TextDatabase.Localize(this.Id + "_DESCSHORT"); }
    }

    public string LongDescription
    {
        get
        {
            string p0 = TextDatabase.Localize(this.Id + "_DESCLONG");
            if (this.KidnappedCop != null)
            {
                p0 = string.Format(p0, "<size=24><font=\"Roboto-Black SDF\">" + this.KidnappedCop.FullName + "</font></size>");
            }
            return p0;
        }
    }

    public string Objective1
    {
        get { return TextDatabase.Localize(this.Id + "_OBJECTIVE1"); }
    }
    public string Objective2
    {
        get
        {
            string p0 = TextDatabase.Localize(this.Id + "_OBJECTIVE2");
            // On Hard, a "_OBJECTIVE2_HARD" text replaces the normal one only when its
            // localization is non-empty, so missions without a hard variant keep the normal text.
            if (GameManager.State.Difficulty == GameDifficulties.Hard)
            {
                string hard = this.Id + "_OBJECTIVE2" + "_HARD";
                string str = TextDatabase.Localize(hard);

                if (!string.IsNullOrEmpty(str))
                {
                    p0 = str;
                }
            }

            if (this.KidnappedCop != null)
            {
                // This is the same name substitution as in the descriptions, but this tag also
                // sets a shadow material.
                p0 = string.Format(p0, "<size=24><font=\"Roboto-Black SDF\" material=\"Roboto-Black SDF Shadow\">" + this.KidnappedCop.FullName + "</font></size>");
            }

            return p0;
        }
    }

    public int MainObjectiveCount;

    public string Optional
    {
        get { return TextDatabase.Localize(this.Id + "_OPTIONAL"); }
    }

    public bool HasOptionalObjective;

    public Sprite Map
    {
        get { return GameAssetBundleManager.Load<Sprite>(AssetCategory.Tactics, this.Id + "_MAP"); }
    }

    public List<MissionContractData> Contracts = new List<MissionContractData>();

    protected override void LoadFromJson(JsonData data)
    {
        // The row id is parsed as the enum name, so ids must match RiptonMapLocations names for
        // Location and the location indexer to line up.
        EnumExtension.TryParse(this.Id, out this.Location);
        data.TryGetValue("max_cops", out this.MaxCops);

        string secondObjective;
        // A present, non-empty "objective2" cell makes the count 2; a missing or empty one gives
        // 1.
        if (data.TryGetValue("objective2", out secondObjective) && !string.IsNullOrEmpty(secondObjective))
        {
            this.MainObjectiveCount = 2;
        }
        else
        {
            this.MainObjectiveCount = 1;
        }

        string optionalSceneId;
        if (data.TryGetValue("optional", out optionalSceneId) && !string.IsNullOrEmpty(optionalSceneId))
        {
            this.HasOptionalObjective = true;
        }
        else
        {
            this.HasOptionalObjective = false;
        }

        // The list is cleared first so that reloading the same asset does not append duplicate
        // contracts.
        this.Contracts.Clear();
        // Contracts are read from columns with suffixes 1 to 5, and the loop stops at the first
        // inactive one. For example, if name1 and name2 are filled and name3 is empty, only two
        // contracts are kept even when name4 is filled.
        for (int i = 1; i <= 5; i++)
        {
            MissionContractData contractData = new MissionContractData(data, this.Id, i);
            if (!contractData.IsActive)
            {
                break;
            }

            this.Contracts.Add(contractData);
        }
    }
}

[System.Serializable]
public class MissionContractData
{
    public string MissionId;
    public int Index;
    public int MaxCops;

    public TacticsItems Item;
    public MissionRewards Reward;
    public int Cred;
    public int CredFail;
    public bool IsActive;

    public Sprite Portrait
    {
        // The asset key is the mission id plus "Contract" plus the index, so "Mall" with index 2
        // loads "MallContract2".
        get { return GameAssetBundleManager.Load<Sprite>(AssetCategory.Tactics, this.MissionId + "Contract" + this.Index); }
    }
    public string Name
    {
        get { return TextDatabase.Localize(this.MissionId + "_NAME" + this.Index); }
    }
    public string Job
    {
        get { return TextDatabase.Localize(this.MissionId + "_JOB" + this.Index); }
    }
    public Sprite Background
    {
        get { return this.GetContractBackground(this.MissionId); }
    }
    public string ShortDescription
    {
        get { return TextDatabase.Localize(this.MissionId + "_DESCSHORT" + this.Index); }
    }
    public string LongDescription
    {
        get { return TextDatabase.Localize(this.MissionId + "_DESCLONG" + this.Index); }
    }
    public string Goal
    {
        get { return TextDatabase.Localize(this.MissionId + "_GOAL" + this.Index); }
    }
    public string GoalShort
    {
        get { return TextDatabase.Localize(this.MissionId + "_GOALSHORT" + this.Index); }
    }
    public string RewardDescription
    {
        get { return TextDatabase.Localize(this.MissionId + "_REWARD" + this.Index); }
    }

    public int StreetCredToSucceed
    {
        get { return this.Cred; }
    }
    public int StreetCredToFail
    {
        get
        {
            // On Easy the fail threshold is CredFail as read from the sheet, and Hard lowers it by
            // one (CredFail 3 gives 2). Any other difficulty returns a fixed -1 regardless of the
            // data.
            switch (GameManager.State.Difficulty)
            {
                case GameDifficulties.Easy:
                    return this.CredFail;
                case GameDifficulties.Hard:
                    return this.CredFail - 1;
            }
            return -1;
        }
    }

    public MissionContractData(JsonData data, string missionId, int index)
    {
        this.MissionId = missionId;
        this.Index = index;

        string name = null;
        data.TryGetValue("name" + index, out name);

        // A contract counts as active only when its "name{index}" cell is non-empty; the other
        // fields are read either way.
        this.IsActive = !string.IsNullOrEmpty(name);

        data.TryGetValue("cops" + index, out this.MaxCops);
        BaseData.TryParseEnum<TacticsItems>(data, "item" + index, out this.Item);
        BaseData.TryParseEnum<MissionRewards>(data, "reward" + index, out this.Reward);

        data.TryGetValue("cred" + index, out this.Cred);
        data.TryGetValue("credfail" + index, out this.CredFail);
    }

    private Sprite GetContractBackground(string missionId)
    {
        switch (missionId)
        {
            case "Railways":
            case "Estate":
            case "BigRift":
            case "BookStore":
            case "Airport":
                // (Index - 1) % 3 + 1 gives 1, 2, 3, 1, 2 for indexes 1 to 5, so index 4 reuses
                // variant 1 and index 5 reuses variant 2.
                int variant = (this.Index - 1) % 3 + 1;
                return GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "Autumn" + variant);
            case "ConstructionSite":
            case "Mines":
            case "Mall":
                int variant2 = (this.Index - 1) % 3 + 1;
                return GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "AutumnWithSnow" + variant2);
            case "TrailerPark":
                int variant3 = (this.Index - 1) % 3 + 1;
                return GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "Winter" + variant3);
            default:
                // Mission ids that are not listed get no background.
                return null;
        }
    }
}
