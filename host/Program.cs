// The host's part of the start: the scene build list with each scene's root components, then the player loop.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
	// The scenes the game loads, in build order, and the game components at the root of each.
	public static readonly string[][] Scenes =
	{
		new[] { "Startup", "GameStartup", "ScreenFade", "DebugOverlay" },
		new[] { "Splash", "GameSplashScreen" },
		new[] { "MainMenu", "MainMenu", "PauseMenuActivator", "MapWindowManager" },
		new[] { "RiptonMap", "RiptonMap", "PauseMenuActivator", "MapWindowManager" },
		new[] { "Credits", "CreditsScreen" },
		new[] { "Bank", "Battle", "BankMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "PhotoStudio", "Battle", "PhotoStudioMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "Railways", "Battle", "RailwayMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "Estate", "Battle", "EstateMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "BigRift", "Battle", "BigRiftMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "Airport", "Battle", "AirportMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "BookStore", "Battle", "BookStoreMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "ConstructionSite", "Battle", "ConstructionSiteMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "Mines", "Battle", "MinesMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "Mall", "Battle", "MallMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "TrailerPark", "Battle", "TrailerParkMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "Casino", "Battle", "CasinoMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "FinalMission", "Battle", "FinalMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "PhotoStudioSnowy", "Battle", "PhotoStudioSnowyMission", "PauseMenuActivator", "MapWindowManager" },
		new[] { "HordeMode", "Battle", "HordeModeMission", "PauseMenuActivator", "MapWindowManager" },
	};

	// The platform's online services, registered once at the start, as the platform would.
	public static readonly PlatformServices Platform = new PlatformServices();

	static Program()
	{
		AchievementsManager.RegisterService(Platform);
		LeaderboardsManager.RegisterService(Platform);
		PresenceManager.RegisterPresenceService(Platform);
	}

	// The components every scene holds at its root.
	public static readonly string[] EveryScene = { "InputManager", "CustomCursor", "VibrationManager" };

	// Sets the build list on the stand-in engine; a component whose class is not in the build is left out.
	public static void SetBuildList()
	{
		foreach (string[] scene in Scenes)
		{
			var roots = new System.Collections.Generic.List<Type>();
			foreach (string component in scene.Skip(1).Concat(EveryScene))
			{
				Type type = Type.GetType(component + ", Assembly-CSharp");
				if (type != null)
				{
					roots.Add(type);
				}
			}
			EnginePlayer.AddScene(scene[0], roots.ToArray());
		}
	}

	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
		SetBuildList();
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Scene " + scene.buildIndex + ": " + scene.name);
		EnginePlayer.LoadScene(0);
		for (int frame = 0; frame < frames && !EnginePlayer.QuitRequested; frame++)
		{
			EnginePlayer.Step();
		}
		return 0;
	}
}
