// The host's part of the start: the scene build list with each scene's root components, then the player loop.
using System;
using UnityEngine;

public static class Program
{
	// The scenes the game loads, in build order, and the game components at the root of each.
	public static readonly string[][] Scenes =
	{
		new[] { "Startup", "GameStartup", "ScreenFade", "InputManager" },
		new[] { "Splash", "GameSplashScreen", "CustomCursor" },
		new[] { "MainMenu", "MainMenu", "PauseMenuActivator" },
		new[] { "RiptonMap", "RiptonMap", "PauseMenuActivator" },
		new[] { "Credits", "CreditsScreen" },
		new[] { "Bank", "Battle", "BankMission", "PauseMenuActivator" },
		new[] { "PhotoStudio", "Battle", "PhotoStudioMission", "PauseMenuActivator" },
		new[] { "Railways", "Battle", "RailwayMission", "PauseMenuActivator" },
		new[] { "Estate", "Battle", "EstateMission", "PauseMenuActivator" },
		new[] { "BigRift", "Battle", "BigRiftMission", "PauseMenuActivator" },
		new[] { "Airport", "Battle", "AirportMission", "PauseMenuActivator" },
		new[] { "BookStore", "Battle", "BookStoreMission", "PauseMenuActivator" },
		new[] { "ConstructionSite", "Battle", "ConstructionSiteMission", "PauseMenuActivator" },
		new[] { "Mines", "Battle", "MinesMission", "PauseMenuActivator" },
		new[] { "Mall", "Battle", "MallMission", "PauseMenuActivator" },
		new[] { "TrailerPark", "Battle", "TrailerParkMission", "PauseMenuActivator" },
		new[] { "Casino", "Battle", "CasinoMission", "PauseMenuActivator" },
		new[] { "FinalMission", "Battle", "FinalMission", "PauseMenuActivator" },
		new[] { "PhotoStudioSnowy", "Battle", "PhotoStudioSnowyMission", "PauseMenuActivator" },
		new[] { "HordeMode", "Battle", "HordeModeMission", "PauseMenuActivator" },
	};

	// Sets the build list on the stand-in engine; a component whose class is not in the build is left out.
	public static void SetBuildList()
	{
		foreach (string[] scene in Scenes)
		{
			var roots = new System.Collections.Generic.List<Type>();
			for (int i = 1; i < scene.Length; i++)
			{
				Type type = Type.GetType(scene[i] + ", Assembly-CSharp");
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
		EnginePlayer.LoadScene(0);
		for (int frame = 0; frame < frames && !EnginePlayer.QuitRequested; frame++)
		{
			EnginePlayer.Step();
		}
		return 0;
	}
}
