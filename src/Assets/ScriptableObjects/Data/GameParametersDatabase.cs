using LitJson;
using UnityEngine;

public class GameParametersDatabase : ScriptableObject, ISheetDataLoader
{
    [Space(20)]
    public int InitialMoneyInBank = 1000;
    public int InitialMoneyInBankAssistedMode = 2000;
    public int InitialMoneyInBankHardMode = 1000;

    public int InitialStreetCred = -1;
    public int InitialStreetCredAssistedMode = 2;
    public int InitialStreetCredHardMode = -2;

    public int EmployeeMaxLevel = 10;
    public int EmployeeMaxCharacteristic = 3;

    public int HealPrice = 3;

    public int InitialRebelPoints = 65;
    public int InitialRebelPointsAssistedMode = 100;
    public int InitialRebelPointsHordeMode = 50;
    public int InitialRebelPointsHardMode;

    public int ArrestRebelPoints = 3;
    public int ArrestRebelPointsHorde = 10;

    public int SilencerMaxUses = 7;

    [Space]
    public int HordeCops = 4;
    public int HordeInitialWeaponLoot;
    public int HordeInitialAmmoLoot;
    public int HordeInitialEquipmentLoot;
    public int HordeInitialRebelPointLoot;
    public int HordeWarmUpTurns = 5;

    public int HordeWaveWeaponLoot;
    public int HordeWaveAmmoLoot;
    public int HordeWaveEquipmentLoot;
    public int HordeWaveRebelPointLoot;
    public int HordeEnemySpawnTurns = 5;
    public int HordeEnemyCount = 12;
    public int HordeRevolverChance;
    public int HordeGlockChance;
    public int HordeRifleChance;
    public int HordeShotgunChance;
    public int HordeBodyArmorChance;
    public int HordeHelmetChance;
    public int HordeGrenadeChance;
    public int HordeTaserChance;
    public int HordeBigMedkitChance;
    public int HordeSmallMedkitChance;

    public int MoneyShareThreshold = 200;
    public int SniperCooldown = 3;

    [Space]
    public int KillingCiviliansStreetCred = -5;

    // Shop prices
    [Space]
    public int LockPick = 50;
    public int BodyArmor = 40;
    public int Helmet = 30;
    public int StunGrenade = 40;
    public int RevolverClip = 12;
    public int GlockClip = 15;
    public int ShotgunBullet = 5;
    public int RifleBullet = 20;
    public int Silencer = 25;
    public int RifleScope = 40;
    public int Revolver = 135;
    public int Glock = 160;
    public int Shotgun = 130;
    public int Rifle = 170;
    public int MedkitSmall = 10;
    public int MedKitBig = 50;
    public int Baton = 50;
    public int Knife = 60;
    public int Taser = 95;
    public int ExtraInventory = 50;

    // Experience
    [Space]
    public int MissionNoHarmXP = 100;
    public int SandboxNoHarmXP = 20;
    public int MissionWithInjuryXP = 80;
    public int SandboxWitInjuryXP = 20;
    public int ContractXP = 20;
    public int SaveHostageXP = 20;
    public int HeadshotXP = 15;
    public int TorsoshotXP = 15;
    public int HandshotXP = 10;
    public int LegshotXP = 10;
    public int KnifeKillXP = 20;
    public int NormalArrestXP = 5;
    public int StrongArrestXP = 10;
    public int LeaderArrestXP = 20;
    public int NormalStunXP = 5;
    public int StrongStunXP = 10;
    public int FreezeXP = 10;
    public int EvacuationXP = 10;
    public int LootSafeZoneXP = 10;
    public int LockPickDoorWindowXP = 10;
    public int OpenDoorWindowWithCodeXP = 10;
    public int HealSmallMedKitXP = 5;
    public int HealBigMedKitXP = 10;
    public int GiveAmmoXP = 5;
    public int BuddyXP = 10;

    // Shopping prices
    [Space]
    public int PriceCredMinus10;
    public int PriceCredMinus09;
    public int PriceCredMinus08;
    public int PriceCredMinus07;
    public int PriceCredMinus06;
    public int PriceCredMinus05;
    public int PriceCredMinus04;
    public int PriceCredMinus03;
    public int PriceCredMinus02;
    public int PriceCredMinus01;
    public int PriceCredZero;
    public int PriceCredPlus01;
    public int PriceCredPlus02;
    public int PriceCredPlus03;
    public int PriceCredPlus04;
    public int PriceCredPlus05;
    public int PriceCredPlus06;
    public int PriceCredPlus07;
    public int PriceCredPlus08;
    public int PriceCredPlus09;
    public int PriceCredPlus10;

    // Sounds
    [Space]
    public LoopMusicData[] MusicTracks;

    private const string AssetName = "GameParametersDatabase";
    private const string MenuName = "This is the Police/Game Parameters...";
    private static GameParametersDatabase instance;

    public static GameParametersDatabase Instance
    {
        get
        {
            if (instance == null)
            {
                instance = DataAssetManager.LoadOrCreateDataAsset<GameParametersDatabase>(AssetName);
            }
            return instance;
        }
    }

    void ISheetDataLoader.Load(JsonData[] data)
    {
#if UNITY_EDITOR
        CustomObjectJsonLoader.Load(this, data);
#endif
    }

    private static void CleanupId(ref string text)
    {
        string[] parts = text.Split(':');
        text = parts[0].Trim();
    }

    void ISheetDataLoader.HadError()
    {
    }

    void ISheetDataLoader.FlushData()
    {
    }

    void ISheetDataLoader.DiscardUnflushedData()
    {
    }

    void ISheetDataLoader.PostProcess()
    {
    }

    void ISheetDataLoader.SaveData()
    {
        DataAssetManager.SaveAsset(this);
    }
}

[System.Serializable]
public class LoopMusicData
{
    public string AssetName = "";
    public float LoopPosition;
}
