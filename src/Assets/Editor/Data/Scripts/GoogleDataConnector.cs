using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class GoogleDataConnector : ScriptableObject 
{
	public string webServiceUrl = "";
	public string spreadsheetId = "";
	public string password = "";
	public float maxWaitTime = 10f;
	[System.Serializable]
	public class SheetDataLoader
	{
		public ScriptableObject SheetLoader;
		public string[] SheetNames;
	}

	public SheetDataLoader[] Loaders;

	[Space(20)]
	[InspectorButton("Get All Data", "GetAllData")]
	public string Filter;

	public bool IsDone { get { return numNeededItems <= 0; } }

	[ReadOnly]
	public string CurrentStatus;
	private int numNeededItems;

	private System.Action doneCallback;

	private const string AssetName = "GoogleDataConnector";
	private const string MenuName = "This is the Police/Google Data Connector...";

	public void GetAllData(System.Action callback)
	{
		doneCallback = callback;
		GetAllData();
	}

	public void GetAllData()
	{
		// Reset all loaders in case we are being double loaded.
		foreach(var l in Loaders)
		{
			(l.SheetLoader as ISheetDataLoader).DiscardUnflushedData();
		}

		JobScheduler.CancelAll();

		CurrentStatus = "Stablishing Connection... ";
		numNeededItems = 0;

		List<int> filter = GetFilters();

		for(int j = 0; j < Loaders.Length; j++)
		{
			if(filter.Count > 0 && !filter.Contains(j))
			{
				continue;
			}

			var l = Loaders[j];

			if(l.SheetLoader == null)
			{
				Debug.LogError("Select the target sheet loader object for: " + l.SheetNames[0]);
				continue;
			}

			if(!(l.SheetLoader is ISheetDataLoader))
			{
				Debug.LogError("Rhe target sheet loader object doesn't implement ISheetDataLoader for: " + l.SheetNames[0]);
				continue;
			}

			if (l.SheetNames.Length == 0)
			{
				(l.SheetLoader as ISheetDataLoader).HadError();
				Debug.LogError("Enter the sheet name.");
				continue;
			}

			for(int i = 0; i < l.SheetNames.Length; i++)
			{
				if (string.IsNullOrEmpty(l.SheetNames[i]))
				{
					(l.SheetLoader as ISheetDataLoader).HadError();
					Debug.LogError("Enter the sheet name.");
					continue;
				}

				GetData(l.SheetLoader as ISheetDataLoader, l.SheetNames[i]);
			}
		}
	}

	private List<int> GetFilters()
	{
		List<int> filter = new List<int>();

		if(!Application.isEditor)
			return filter;

		foreach(string id in Filter.Split(','))
		{
			int screenNumber;
			if(int.TryParse(id, out screenNumber))
			{
				filter.Add(screenNumber);
			}
		}

		return filter;
	}

	private void GetData(ISheetDataLoader loader, string sheetName)
	{
		numNeededItems++;

		string connectionString = webServiceUrl + "?ssid=" + spreadsheetId + "&sheet=" + sheetName + "&pass=" + password + "&action=GetData";
		UnityWebRequest www = null;

		JobScheduler.Add(delegate
		{
			Debug.Log("Connecting to webservice on " + webServiceUrl + " for sheet: " + sheetName);
			www = new UnityWebRequest(connectionString, UnityWebRequest.kHttpVerbGET);
			www.downloadHandler = new DownloadHandlerBuffer();
			www.SendWebRequest();
		},
		() => { return www != null && www.isDone; },
		() =>
		{
			LoadDataFromWebRequest(loader, sheetName, www);
		}
		);
	}

	private void LoadDataFromWebRequest(ISheetDataLoader loader, string sheetName, UnityWebRequest www)
	{
		float waitTime = 0f;
		if (!www.isDone)
		{
			CurrentStatus = "Max wait time reached, connection aborted for: " + sheetName;
			numNeededItems--;
			loader.HadError();
			if (numNeededItems == 0)
				FlushData();
			CallDoneCallback();
			Debug.Log(CurrentStatus);
			return;
		}

		if (!string.IsNullOrEmpty(www.error))
		{
			CurrentStatus = www.error + ": " + sheetName;
			numNeededItems--;
			loader.HadError();
			if (numNeededItems == 0)
				FlushData();
			CallDoneCallback();
			Debug.LogError(CurrentStatus);
			return;
		}
		string jsonResult = www.downloadHandler.text;
		Debug.Log(waitTime + " : " + jsonResult);

		CurrentStatus = "Parsing data...";
		if (jsonResult == "\"Incorrect Password.\"")
		{
			CurrentStatus = "Connection error: Incorrect Password.";
			numNeededItems--;
			loader.HadError();
			if (numNeededItems == 0)
				FlushData();
			CallDoneCallback();
			Debug.LogError(CurrentStatus);
			return;
		}

		JsonData[] dataArray;
		try
		{
			dataArray = JsonMapper.ToObject<JsonData[]>(jsonResult);
		}
		catch
		{
			CurrentStatus = "Data error: could not parse retrieved data as json for sheet: " + sheetName;
			numNeededItems--;
			loader.HadError();
			if (numNeededItems == 0)
				FlushData();
			CallDoneCallback();
			Debug.LogError(CurrentStatus);
			return;
		}

		loader.Load(dataArray);

		numNeededItems--;
		if (numNeededItems == 0)
		{
			CurrentStatus = "Data Retrieved!";
			FlushData();
		}

		CallDoneCallback();
	}

	void FlushData()
	{
		List<int> filter = GetFilters();

		for(int j = 0; j < Loaders.Length; j++)
		{
			if(filter.Count > 0 && !filter.Contains(j))
			{
				continue;
			}

			(Loaders[j].SheetLoader as ISheetDataLoader).FlushData();
		}

		for(int j = 0; j < Loaders.Length; j++)
		{
			if(filter.Count > 0 && !filter.Contains(j))
			{
				continue;
			}

			var l = Loaders[j];
			(l.SheetLoader as ISheetDataLoader).PostProcess();
			(l.SheetLoader as ISheetDataLoader).SaveData();
		}
	}

	#region Cloud Saves

	private static GoogleDataConnector instance;
	public static GoogleDataConnector Instance
	{
		get
		{
			if(instance == null)
			{
				instance = DataAssetManager.LoadOrCreateDataAsset<GoogleDataConnector>(AssetName);
			}

			return instance;
		}
	}

	private void CallDoneCallback()
	{
		if (numNeededItems == 0 && doneCallback != null)
		{
			doneCallback();
			doneCallback = null;
		}
	}

	public void SaveDataOnTheCloud(string sheetName, string key, string value, System.Action<bool> callback = null)
	{
		SendData(sheetName, key, value, callback);
	}

	private void SendData(string sheetName, string key, string value, System.Action<bool> callback)
	{
		string connectionString = webServiceUrl + "?ssid=" + spreadsheetId +
								  "&sheet=" + sheetName + "&pass=" + password +
								  "&val1=" + key +
								  "&val2=" + UnityWebRequest.EscapeURL(value) +
								  "&action=SetData";
		
		var www = new UnityWebRequest(connectionString);
		www.SendWebRequest();

		ContinuationManager.Add(
			() =>
			{
				return www.isDone;
			},
			() =>
			{
				if (www.isDone && string.IsNullOrEmpty(www.error))
				{
					Debug.Log("SentData! key: " + key + ", value: " + value);

					if (callback != null)
					{
						callback(true);
					}
				}
				else
				{
					Debug.LogWarning("SentData error: " + www.error);

					if (callback != null)
					{
						callback(false);
					}
				}
			},
			float.MaxValue
			);
	}

	public void SaveDataExtraOnTheCloud(string sheetName, string key, string value1, string value2, System.Action<bool> callback = null)
	{
		SendDataExtra(sheetName, key, value1, value2, callback);
	}

	private void SendDataExtra(string sheetName, string key, string value1, string value2, System.Action<bool> callback)
	{
		string connectionString = webServiceUrl + "?ssid=" + spreadsheetId +
								  "&sheet=" + sheetName + "&pass=" + password +
								  "&val1=" + key +
								  "&val2=" + UnityWebRequest.EscapeURL(value1) +
								  "&val3=" + UnityWebRequest.EscapeURL(value2) +
								  "&action=SetDataExtra";

		var www = new UnityWebRequest(connectionString);
		www.SendWebRequest();

		ContinuationManager.Add(
			() =>
			{
				return www.isDone;
			},
			() =>
			{
				if (www.isDone && string.IsNullOrEmpty(www.error))
				{
					Debug.Log("SentData! key: " + key + ", value: " + value1);

					if (callback != null)
					{
						callback(true);
					}
				}
				else
				{
					Debug.LogWarning("SentData error: " + www.error);

					if (callback != null)
					{
						callback(false);
					}
				}
			},
			float.MaxValue
			);
	}

	#endregion
}
