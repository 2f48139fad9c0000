/*
 * Loads scene 0 and checks that GameStartup exists. It then runs up to 600 frames until scene 1 is
 * active, and checks that the startup object is gone and that bundles named after five asset
 * categories are loaded.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartupTests : GameTest
{
	[Fact]
	public void StartupLoadsTheBundlesAndGoesOnToTheNextScene()
	{
		EnginePlayer.LoadScene(0);
		EnginePlayer.Step();
		GameStartup startup = Object.FindObjectOfType<GameStartup>();
		Assert.NotNull(startup);

		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 600));

		// Unity's overloaded == treats a destroyed object as null, which Assert.Null would not.
		Assert.True(startup == null);
		foreach (AssetCategory category in new[] { AssetCategory.UI, AssetCategory.Data, AssetCategory.Sounds, AssetCategory.TacticsShared, AssetCategory.Fonts })
		{
			Assert.Contains(AssetBundle.GetAllLoadedAssetBundles(), bundle => bundle.name == category.ToString());
		}
	}
}
