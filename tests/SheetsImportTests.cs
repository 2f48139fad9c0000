using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The editor's import of the game data from the spreadsheets, against the sheets service stand-in started here.
// The databases are copies of the game's, so the other tests keep the shipped data.
public class SheetsImportTests : GameTest, IDisposable
{
	const string SpreadsheetId = "RiptonData";
	const string Password = "ripton";

	readonly SheetsWebService service;

	public SheetsImportTests()
	{
		Directory.CreateDirectory(Path.Combine(SaveFolder, SpreadsheetId));
		service = new SheetsWebService(SaveFolder, Password);
		GoogleDataConnector connector = GoogleDataConnector.Instance;
		connector.webServiceUrl = service.Url;
		connector.spreadsheetId = SpreadsheetId;
		connector.password = Password;
	}

	string WriteSheet(string name, params string[] lines)
	{
		string file = Path.Combine(SaveFolder, SpreadsheetId, name + ".tsv");
		File.WriteAllLines(file, lines);
		return file;
	}

	static GoogleDataConnector.SheetDataLoader Loader(ScriptableObject database, string sheet) =>
		new GoogleDataConnector.SheetDataLoader { SheetLoader = database, SheetNames = new[] { sheet } };

	[Fact]
	public void TheUpdateDataButtonImportsTheSheetsIntoTheDatabases()
	{
		WriteSheet("Loot", "id\tprice", "Ring\t75", "Statue\t500");
		LootDatabase loot = Object.Instantiate(LootDatabase.Instance);
		GoogleDataConnector.Instance.Loaders = new[] { Loader(loot, "Loot") };
		UpdateDataButton button = Object.Instantiate(GameAssetBundleManager.LoadPrefab<UpdateDataButton>(AssetCategory.UI, "UpdateDataButton"));
		TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();

		button.UpdateData();

		Assert.True(Wait(() => label.text == "Downloading Assets"));
		Assert.Equal("Data Retrieved!", GoogleDataConnector.Instance.CurrentStatus);
		Assert.Equal(new[] { "Ring", "Statue" }, loot.Items.Select(item => item.Id));
		Assert.Equal(75, loot.GetSellPrice("Ring"));
		Assert.Equal(500, loot["Statue"].SellPrice);
	}

	[Fact]
	public void ABadRowIsReportedAndASheetThatFailsLeavesItsDatabaseAsItWas()
	{
		WriteSheet("Story", "id\tSpeaker", "S02_0001\tJack", "S02\tCop");
		StorySceneDatabase story = Object.Instantiate(StorySceneDatabase.Instance);
		LootDatabase loot = Object.Instantiate(LootDatabase.Instance);
		GoogleDataConnector connector = GoogleDataConnector.Instance;
		connector.Loaders = new[] { Loader(loot, "NoSuchSheet"), Loader(story, "Story") };
		bool done = false;
		string log = LogOf(() =>
		{
			connector.GetAllData(() => done = true);
			Assert.True(Wait(() => done));
		});

		Assert.Contains("Error: S02: StorySceneData", log);
		Assert.Equal(StorySceneCharacters.Jack, story["S02_0001"].Speaker);
		Assert.Equal(1, story["S02_0001"].TextIndex);
		Assert.Contains("Error: HTTP/1.1 404 Not Found: NoSuchSheet", log);
		Assert.Equal(60, loot.GetSellPrice("Ring"));
	}

	[Fact]
	public void GameParametersReadTheirRowsAndSendBackTheOnesTheSheetLacks()
	{
		string sheet = WriteSheet("GameParameters", "key\tvalue", "HealPrice\t5");
		GameParametersDatabase parameters = Object.Instantiate(GameParametersDatabase.Instance);

		List<string> missing = CustomObjectJsonLoader.Load(parameters, JsonMapper.ToObject<JsonData[]>("[{\"key\":\" HealPrice \",\"value\":5}]"));
		CustomObjectJsonLoader.SendParameters(parameters, missing, "GameParameters");

		Assert.Equal(5, parameters.HealPrice);
		Assert.DoesNotContain("HealPrice", missing);
		Assert.True(Wait(() => File.ReadAllLines(sheet).Length == 2 + missing.Count
			&& Object.FindObjectsOfType<MonoBehaviour>().All(behaviour => behaviour.GetType().Name != "ContinuationManager")));
		Assert.Contains("SilencerMaxUses\t7", File.ReadAllLines(sheet));
	}

	public new void Dispose()
	{
		service.Dispose();
		base.Dispose();
	}
}
