/*
 * Startup-scene behaviour that waits a second, then loads the asset bundles in a fixed order with
 * a frame's pause between each. Meanwhile it spins a loading icon. It then starts loading the next
 * scene by build index and destroys its own object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStartup : MonoBehaviour
{
	[SerializeField]
	Transform LoadingIcon;

	float angle;
	
	void Awake()
	{
		// Registered in Awake so that it is in place before the loading coroutine starts.
		XboxOneConnector.RegisterSuspensionEvent();
	}

	IEnumerator Start()
	{
		QualitySettings.vSyncCount = 1;
		yield return new WaitForSeconds(1);
		
		yield return GameAssetBundleManager.LoadAssetBundleFromMemoryAsync(AssetCategory.UI);
		yield return null;

		yield return GameAssetBundleManager.LoadAssetBundleFromMemoryAsync(AssetCategory.Data);
		yield return null;

		yield return GameAssetBundleManager.LoadAssetBundleFromMemoryAsync(AssetCategory.Sounds);
		yield return null;

		yield return GameAssetBundleManager.LoadAssetBundleFromMemoryAsync(AssetCategory.TacticsShared);
		yield return null;

		yield return GameAssetBundleManager.LoadAssetBundle(AssetCategory.Fonts);
		yield return null;

		yield return ScreenFade.LoadCarAnimation();
		yield return null;

		// Relies on the build order: the next scene must sit immediately after this one.
		SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
		Destroy(gameObject);
	}

	void Update()
	{
		// 180 degrees per second, which is one full turn every two seconds.
		angle += Time.deltaTime * 180;

		LoadingIcon.localRotation = Quaternion.Euler(0, 0, -angle);
	}
}
