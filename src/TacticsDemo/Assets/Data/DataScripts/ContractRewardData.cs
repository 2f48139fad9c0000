/*
 * Reads a contract's rewards from the columns item1..item5 with count1..count5, plus "money". A
 * reward is added only when its item name parses as TacticsItems and its count is above zero. Rows
 * are appended to Items without clearing it first.
 */
using System.Collections.Generic;
using LitJson;

[System.Serializable]
public class ContractRewardData : BaseData
{
	public List<ContractReward> Items = new List<ContractReward>();
	public int Money;

	protected override void LoadFromJson(JsonData data)
	{
		for(int i = 1; i <= 5; i++)
		{
			TacticsItems item;
			if(TryParseEnum(data, "item" + i, out item))
			{
				int count;
				data.TryGetValue("count" + i, out count);
				if (count > 0)
				{
					ContractReward r = new ContractReward
					{
						Item = item,
						Count = count
					};

					Items.Add(r);
				}
			}
		}

		data.TryGetValue("money", out Money);
	}
}

[System.Serializable]
public class ContractReward
{
	public TacticsItems Item;
	public int Count;

	public string Title
	{
		get
		{
			string title = Item.GetName();
			// A count of 3 gives the item name followed by "<b> x3</b>". A count of 1 shows the
			// name alone.
			if (Count > 1)
			{
				title += "<b> x" + Count + "</b>";
			}

			return title;
		}
	}
}
