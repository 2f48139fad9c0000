/*
 * Tests the editor assembly's GoogleDataConnector against a local SheetsWebService that serves
 * tab-separated files written under SaveFolder. The constructor points the connector's shared
 * instance at the service's URL, spreadsheet id and password, and makes SaveFolder the current
 * directory. Dispose undoes both. Each test writes its sheets, gives the connector loaders that
 * pair a copied database with a sheet name, and starts an import through the button or GetAllData.
 * It then waits for the import to finish and checks the database, the log or the files written.
 */
extern alias Editor;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The editor's import of the game data from the spreadsheets, in the editor's build of the game, against the sheets
// service stand-in started here, the test's folder as the editor's project folder that stores the imported assets.
// The databases are copies of the editor build's, so the other tests keep the shipped data.
public class SheetsImportTests : GameTest, IDisposable
{
	const string SpreadsheetId = "RiptonData";
	const string Password = "ripton";

	readonly SheetsWebService service;
	readonly string startFolder = Directory.GetCurrentDirectory();

	public SheetsImportTests()
	{
		// WriteSheet writes into this folder, and File.WriteAllLines throws if the folder is
		// missing.
		Directory.CreateDirectory(Path.Combine(SaveFolder, SpreadsheetId));
		service = new SheetsWebService(SaveFolder, Password);
		// Relative paths, such as the asset file read in the game-parameters test, resolve against
		// SaveFolder from here on.
		Directory.SetCurrentDirectory(SaveFolder);
		// Instance is shared, so these settings carry over between tests, and each test sets its
		// own Loaders.
		Editor::GoogleDataConnector connector = Editor::GoogleDataConnector.Instance;
		connector.webServiceUrl = service.Url;
		connector.spreadsheetId = SpreadsheetId;
		connector.password = Password;
	}

	/// <summary>
	/// The first line is the header row and cells are tab-separated. The path is returned so a test
	/// can read back what was sent.
	/// </summary>
	string WriteSheet(string name, params string[] lines)
	{
		string file = Path.Combine(SaveFolder, SpreadsheetId, name + ".tsv");
		File.WriteAllLines(file, lines);
		return file;
	}

	static Editor::GoogleDataConnector.SheetDataLoader Loader(ScriptableObject database, string sheet) =>
		new Editor::GoogleDataConnector.SheetDataLoader { SheetLoader = database, SheetNames = new[] { sheet } };

	[Fact]
	public void TheUpdateDataButtonImportsTheSheetsIntoTheDatabases()
	{
		WriteSheet("Loot", "id\tprice", "Ring\t75", "Statue\t500");
		// A copy, so that importing into it leaves the shipped database unchanged.
		Editor::LootDatabase loot = Object.Instantiate(Editor::LootDatabase.Instance);
		Editor::GoogleDataConnector.Instance.Loaders = new[] { Loader(loot, "Loot") };
		Editor::UpdateDataButton button = Object.Instantiate(GameAssetBundleManager.LoadPrefab<Editor::UpdateDataButton>(AssetCategory.UI, "UpdateDataButton"));
		TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();

		button.UpdateData();

		// Once the label has changed, the status and the rows are expected to be in place already,
		// in the sheet's row order.
		Assert.True(Wait(() => label.text == "Downloading Assets"));
		Assert.Equal("Data Retrieved!", Editor::GoogleDataConnector.Instance.CurrentStatus);
		Assert.Equal(new[] { "Ring", "Statue" }, loot.Items.Select(item => item.Id));
		Assert.Equal(75, loot.GetSellPrice("Ring"));
		Assert.Equal(500, loot["Statue"].SellPrice);
	}

	[Fact]
	public void TheUpdateDataButtonGoesBackToIdleAndImportsAgainOnTheNextPress()
	{
		WriteSheet("Loot", "id\tprice", "Ring\t75");
		Editor::LootDatabase loot = Object.Instantiate(Editor::LootDatabase.Instance);
		Editor::GoogleDataConnector.Instance.Loaders = new[] { Loader(loot, "Loot") };
		Editor::UpdateDataButton button = Object.Instantiate(GameAssetBundleManager.LoadPrefab<Editor::UpdateDataButton>(AssetCategory.UI, "UpdateDataButton"));
		TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
		button.UpdateData();
		Assert.True(Wait(() => loot.GetSellPrice("Ring") == 75));

		// The second press comes only after the label is back at Update Data. The price 80 then
		// shows that the file is read again.
		Assert.True(Wait(() => label.text == "Update Data"));
		WriteSheet("Loot", "id\tprice", "Ring\t80");
		button.UpdateData();

		Assert.True(Wait(() => loot.GetSellPrice("Ring") == 80));
	}

	[Fact]
	public void ABadRowIsReportedAndASheetThatFailsLeavesItsDatabaseAsItWas()
	{
		WriteSheet("Story", "id\tSpeaker", "S02_0001\tJack", "S02\tCop");
		Editor::StorySceneDatabase story = Object.Instantiate(Editor::StorySceneDatabase.Instance);
		Editor::LootDatabase loot = Object.Instantiate(Editor::LootDatabase.Instance);
		Editor::GoogleDataConnector connector = Editor::GoogleDataConnector.Instance;
		// The failing sheet comes first, to show that its error doesn't stop the Story loader
		// after it.
		connector.Loaders = new[] { Loader(loot, "NoSuchSheet"), Loader(story, "Story") };
		bool done = false;
		string log = LogOf(() =>
		{
			connector.GetAllData(() => done = true);
			Assert.True(Wait(() => done));
		});

		// The "S02" row is reported, while the valid row before it is still imported.
		Assert.Contains("Error: S02: StorySceneData", log);
		Assert.Equal(Editor::StorySceneCharacters.Jack, story["S02_0001"].Speaker);
		Assert.Equal(1, story["S02_0001"].TextIndex);
		Assert.Contains("Error: HTTP/1.1 404 Not Found: NoSuchSheet", log);
		// The copy's existing Ring price, left unchanged because its sheet failed.
		Assert.Equal(60, loot.GetSellPrice("Ring"));
	}

	[Fact]
	public void GameParametersAreImportedAndStoredAndOnesTheSheetLacksSentBack()
	{
		// The spaces around the key check that " HealPrice " still maps to HealPrice.
		string sheet = WriteSheet("GameParameters", "key\tvalue", " HealPrice \t5");
		Editor::GameParametersDatabase parameters = Object.Instantiate(Editor::GameParametersDatabase.Instance);
		Editor::GoogleDataConnector.Instance.Loaders = new[] { Loader(parameters, "GameParameters") };
		bool done = false;

		Editor::GoogleDataConnector.Instance.GetAllData(() => done = true);

		Assert.True(Wait(() => done));
		Assert.Equal(5, parameters.HealPrice);
		Assert.Equal(5, (int)JObject.Parse(File.ReadAllText("Assets/AssetBundles/Data/Data-GameParametersD.asset"))["HealPrice"]);
		// SilencerMaxUses is missing from the sheet, so sending it appends a row: three lines
		// counting the header and HealPrice.
		Editor::CustomObjectJsonLoader.SendParameters(parameters, new List<string> { "SilencerMaxUses" }, "GameParameters");
		// Also waits until no ContinuationManager is left, so the send has finished before the
		// test ends.
		Assert.True(Wait(() => File.ReadAllLines(sheet).Length == 3
			&& Object.FindObjectsOfType<MonoBehaviour>().All(behaviour => behaviour.GetType().Name != "ContinuationManager")));
		Assert.Contains("SilencerMaxUses\t7", File.ReadAllLines(sheet));
	}

	public new void Dispose()
	{
		service.Dispose();
		Directory.SetCurrentDirectory(startFolder);
		base.Dispose();
	}
}
