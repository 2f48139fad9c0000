using System.Linq;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class BaseDatabase<TDatabase, TData> : ScriptableObject, ISheetDataLoader
	where TDatabase : ScriptableObject
	where TData : BaseData, new()
{
	public TData[] Items;

	public TData this[string id]
	{
		get
		{
			TData value;
			if(!TryGetValue(id, out value))
			{
				Debug.LogError("No item with the ID: '" + id + "' of type '" + typeof(TData).Name + "' exists.");
				return default(TData);
			}
			return value;
		}
	}

	Dictionary<string, TData> dic;
	public bool TryGetValue(string id, out TData value)
	{
		if(dic == null)
		{
			dic = new Dictionary<string, TData>();
			if(Items != null)
			{
				foreach(TData item in Items)
				{
					dic[item.Id] = item;
				}
			}
		}

		if(!dic.TryGetValue(id, out value))
		{
			return false;
		}

		return true;
	}

	public bool ContainsId(string id)
	{
		TData ignore;
		return TryGetValue(id, out ignore);
	}

	private List<TData> loadingList = new List<TData>();
	protected virtual void DoPostProcess() { }


	#region Delegated interface

	bool hadError;

	void ISheetDataLoader.Load(JsonData[] data)
	{
		if(loadingList == null)
			loadingList = new List<TData>();
		
		for(int i = 0; i < data.Length; i++)
		{
			TData d = new TData();
			d.Load(data[i]);

			if (!string.IsNullOrEmpty(d.Id))
			{
				TData itemOg;
				if(TryGetValue(d.Id, out itemOg))
				{
					ReflectionUtils.ShallowCopy(d, itemOg);
					loadingList.Add(itemOg);
				}
				else
				{
					loadingList.Add(d);
				}
			}
		}

		dic = null;
	}

	void ISheetDataLoader.HadError()
	{
		hadError = true;
	}

	void ISheetDataLoader.FlushData()
	{
		if(hadError)
		{
			hadError = false;
			return;
		}

		if (loadingList != null && loadingList.Count > 0)
		{
			Items = loadingList.ToArray();
		}

		loadingList = null;
	}

	void ISheetDataLoader.DiscardUnflushedData()
	{
		hadError = false;
		if (loadingList != null)
			loadingList.Clear();
		
		loadingList = null;
	}

	void ISheetDataLoader.PostProcess()
	{
		DoPostProcess();
	}

	void ISheetDataLoader.SaveData()
	{
		DataAssetManager.SaveAsset(this as TDatabase);
	}

	#endregion
}
