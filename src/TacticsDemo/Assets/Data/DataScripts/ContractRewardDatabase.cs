/// <summary>
/// Reward table loaded once through DataAssetManager; a contract's reward is read under the key
/// missionId_index, e.g. mission "M1" with index 2 reads "M1_2".
/// </summary>
public class ContractRewardDatabase : BaseDatabase<ContractRewardDatabase, ContractRewardData>
{
	private const string AssetName = "ContractRewardDatabase";

	private static ContractRewardDatabase instance;
	public static ContractRewardDatabase Instance
	{
		get
		{
			if (instance == null)
			{
				instance = DataAssetManager.LoadOrCreateDataAsset<ContractRewardDatabase>(AssetName);
			}

			return instance;
		}
	}

	public ContractRewardData GetRewardForContract(string missionId, int index)
	{
		return this[missionId + "_" + index];
	}
}
