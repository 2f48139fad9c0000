using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The scene's part of a mission, which the first commit doesn't hold: one small level built in code with the game's
// own classes, put into the mission scene's Battle as the scene loads (before Battle.Start runs).
//
//   y 9  # # # # # # # # # # # #      # not passable
//   y 8  # . . . . . . . . E . #      room 1: x 1-5, y 5-8, lit; room 2: x 6-10, y 5-8, its light switch at S
//   y 7  # . . . . . : . . . . #      : the opening between the rooms (x 6, y 7)
//   y 6  # . E . . . . . E . . #      E enemies: (2,6) patrols to (4,6) and (4,8), group 1; (8,6) and (9,8) group 2
//   y 5  # . . . . . . . . . S #
//        ------D---------W-----       walls along the south of the rooms; D closed door (3,5), W closed window (8,5)
//   y 3  T . . . . . = = . . . F      = low walls on the south edges of (6,3) and (7,3): half cover
//   y 2  . . . . . . . . . C . .      C civilian; T one locked in a car trunk; F camera feed showing room 2
//   y 1  . . 0 1 2 3 4 5 . . . ^      cop slots 0-5 (Default group); ^ hidden trap
//   y 0  . . . . . . . . . . . .
//        x 0 1 2 3 4 5 6 7 8 9 10 11
public static class SmallLevel
{
	// The level's size: 12×10, or larger for a mission's part that stands on cells of the mission's own level (the
	// cells beyond the 12×10 part plain open ground).
	public static int Width { get; private set; }
	public static int Height { get; private set; }

	public static readonly Vector2Int[] CopSlots = { new Vector2Int(2, 1), new Vector2Int(3, 1), new Vector2Int(4, 1), new Vector2Int(5, 1), new Vector2Int(6, 1), new Vector2Int(7, 1) };
	public static readonly Vector2Int[] Enemies = { new Vector2Int(2, 6), new Vector2Int(8, 6), new Vector2Int(9, 8) };
	public static readonly Vector2Int[] Patrol = { new Vector2Int(2, 6), new Vector2Int(4, 6), new Vector2Int(4, 8) };
	public static readonly Vector2Int Civilian = new Vector2Int(9, 2);
	public static readonly Vector2Int LightSwitch = new Vector2Int(10, 5);
	public static readonly Vector2Int Door = new Vector2Int(3, 5);
	public static readonly Vector2Int Window = new Vector2Int(8, 5);
	// A one-use switch in room 1 behind an electronic lock, which turns the vault on.
	public static readonly Vector2Int Switch = new Vector2Int(1, 8);
	public const string SwitchPassword = "2468";
	// The safe zone cell in room 1's corner, where bodies and loot are evacuated.
	public static readonly Vector2Int SafeZone = new Vector2Int(1, 5);
	// A bomb to defuse and a kneeling hostage to save, in room 1.
	public static readonly Vector2Int Bomb = new Vector2Int(1, 6);
	public static readonly Vector2Int Hostage = new Vector2Int(5, 8);
	// A drawer in room 1 holding a watch and a lock pick.
	public static readonly Vector2Int Loot = new Vector2Int(3, 8);
	// A camera feed outside that shows room 2, and a civilian locked in a car trunk.
	public static readonly Vector2Int CameraFeed = new Vector2Int(11, 3);
	public static readonly Vector2Int CoveredCivilian = new Vector2Int(0, 3);
	// A trap hidden outside.
	public static readonly Vector2Int Trap = new Vector2Int(11, 1);
	// The level's sun, a directional light, and its rotation.
	public static readonly Vector3 SunRotation = new Vector3(50f, 330f, 0f);
	public const int LitRoom = 1;
	public const int DarkRoom = 2;

	// The edge on the south side of a cell.
	public static int SouthEdge(int x, int y) => (y * Width + x) * 2 + (int)EdgeDirection.S;

	public static int WestEdge(int x, int y) => (y * Width + x) * 2 + (int)EdgeDirection.W;

	public static int DoorEdge => SouthEdge(Door.x, Door.y);

	public static int WindowEdge => SouthEdge(Window.x, Window.y);

	/// <summary>
	/// Room 1 covers x 1-5 and room 2 covers x 6-10, both for y 5-8; every other cell is 0. So
	/// (6,7) gives 2, (5,8) gives 1 and (0,3) gives 0.
	/// </summary>
	public static int RoomOf(int x, int y) => y < 5 || y > 8 || x < 1 || x > 10 ? 0 : x <= 5 ? LitRoom : DarkRoom;

	// Puts the level into the next mission scene that loads, with the mission's own part where one is given.
	public static void PutIntoNextMission(System.Action<Battle> mission = null, int width = 12, int height = 10) => IntoNextMission(battle =>
	{
		// Build runs first, because the mission hooks change the StartData it makes, such as
		// EnemyDataList indexes.
		Build(battle);
		mission?.Invoke(battle);
	}, width, height);

	// Fills the Battle of the next mission scene that loads, the level built at the size given.
	private static void IntoNextMission(System.Action<Battle> fill, int width = 12, int height = 10)
	{
		// The size is fixed when the hook is put in, not when the scene loads; a second call
		// before the load replaces it for both.
		Width = width;
		Height = height;
		// Declared as null first so that the lambda can name itself and unsubscribe.
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = null;
		loaded = (scene, mode) =>
		{
			Battle battle = Object.FindObjectOfType<Battle>();
			// A scene without a Battle, such as the main menu loaded on the way to the mission,
			// leaves the handler in place for the next load.
			if (battle == null)
			{
				return;
			}
			// The handler is removed before fill runs, so the level goes into one scene only, even
			// when fill throws or loads a scene itself.
			SceneManager.sceneLoaded -= loaded;
			fill(battle);
		};
		// Unity raises sceneLoaded after the loaded objects' Awake and OnEnable but before their
		// Start, so fill changes the Battle before its Start reads it.
		SceneManager.sceneLoaded += loaded;
	}

	// Horde mode's part of the level: the cells where its loot appears and where its enemies come in (all within 15
	// cells of a cop slot, too close for an enemy to come in).
	public static readonly Vector2Int[] HordeLoot = { new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(2, 0), new Vector2Int(3, 0), new Vector2Int(10, 0), new Vector2Int(11, 0), new Vector2Int(10, 2), new Vector2Int(11, 2) };
	public static readonly Vector2Int[] HordeSpawns = { new Vector2Int(1, 8), new Vector2Int(10, 8) };

	// Puts the level, with horde mode's part, into the next mission scene that loads.
	public static void PutIntoNextHordeMission() => IntoNextMission(battle =>
	{
		Build(battle);
		foreach (Vector2Int cell in HordeLoot)
		{
			// The mesh is parented and the fields are set before activation, so the loot's Awake
			// sees its renderers and textures.
			var mesh = new GameObject("Mesh").AddComponent<MeshRenderer>();
			TacticsHordeLoot loot = SceneObject<TacticsHordeLoot>("HordeLoot", battle, l =>
			{
				mesh.transform.SetParent(l.transform, false);
				Set(l, "Renderers", new List<Renderer> { mesh });
				Set(l, "LootTextures", new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) });
			});
			// The position is set after activation, in world space, from the cell.
			loot.transform.position = CellData.GetCellWorldPos3D(cell.x, cell.y);
			battle.StartData.HordeLootDataList.Add(new TacticsHordeLootData { X = cell.x, Y = cell.y, Mesh = loot });
		}
		foreach (Vector2Int cell in HordeSpawns)
		{
			battle.StartData.EnemySpawnPoints.Add(new EnemySpawnPointData { X = cell.x, Y = cell.y });
		}
	});

	// A new game from the main menu (hard), its first mission with this level, through the bank's intro until the
	// first player turn begins.
	public static Battle StartNewGame()
	{
		// The level goes in before the new game starts, so it is ready when the bank's scene
		// loads.
		PutIntoNextMission();
		WaitMainMenu().NewGame();
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<DifficultyChoiceWindow>.AnyIsOpen && BaseWindowSingleton<DifficultyChoiceWindow>.Instance.CompletelyOpen, 60));
		BaseWindowSingleton<DifficultyChoiceWindow>.Instance.StartHardMode();
		return PlayBankIntro();
	}

	// The briefing's launch of the bank (TacticsState.StartMission, then the mission's scene) with the first cops of
	// a new game's roster (and the mission's own part where one is given), through the bank's intro until the first
	// player turn begins.
	public static Battle LaunchBank(int cops, System.Action<Battle> mission = null)
	{
		Launch(RiptonMapLocations.Bank, cops, mission);
		return PlayBankIntro();
	}

	// The briefing's launch of the mission with the first cops of a new game's roster, the level of the size given: its
	// scene loads in the frames that follow.
	public static void Launch(RiptonMapLocations location, int cops, System.Action<Battle> mission = null, int width = 12, int height = 10) => Launch(location, cops, () => PutIntoNextMission(mission, width, height));

	// The same launch, the level put into the mission's scene by the given hook.
	public static void Launch(RiptonMapLocations location, int cops, System.Action putIntoNextMission)
	{
		// The hook goes in before scene 0 loads. The main menu has no Battle, so the level waits
		// for the mission's scene.
		putIntoNextMission();
		WaitMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		GameManager.State.Tactics.InitializeMission(location);
		// Takes employees 0 to cops-1 of the new roster. A count above the roster's size throws.
		for (int i = 0; i < cops; i++)
		{
			GameManager.State.Tactics.AddCop(GameManager.State.Employees.Employees[i], Contracts.Default);
		}
		GameManager.State.Tactics.StartMission();
		GameLevelManager.LoadLevel(location.GetSceneName());
	}

	private static MainMenu WaitMainMenu()
	{
		EnginePlayer.LoadScene(0);
		return GameTest.WaitMainMenu();
	}

	// The start screen, then the four messages, each proceeded once shown.
	private static Battle PlayBankIntro()
	{
		Battle battle = null;
		// battle is assigned inside the condition so that the wait keeps it for later.
		Assert.True(EnginePlayer.RunUntil(() => (battle = Object.FindObjectOfType<Battle>()) != null && BaseWindowSingleton<TacticsMessageWithPictureWindow>.AnyIsOpen, 900));
		for (int i = 0; i < 4; i++)
		{
			Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.CompletelyOpen, 120));
			EnginePlayer.Step(60);
			BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.Proceed();
		}
		// The first player turn counts once the game has started and the player phase is active
		// and past its preparation.
		Assert.True(EnginePlayer.RunUntil(() => battle.GameStarted && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 900));
		return battle;
	}

	// The input manager's move of a cop to a cell (as a click on it does), run until the cop is done.
	public static void MoveCopTo(Battle battle, Cop cop, int x, int y)
	{
		// MoveCop is not public, so it is reached by reflection. A rename makes GetMethod return
		// null and this line throw.
		typeof(TacticsInputManager).GetMethod("MoveCop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battle.InputManager, new object[] { cop, x, y });
		Assert.True(EnginePlayer.RunUntil(() => !cop.IsMoving && !cop.IsExecutingAction, 1200));
	}

	// Holds the End Turn button (the pointer over the map) until the enemies' turn begins, then runs until the next
	// player turn has begun (proceeding the bank's turn-2 tutorial window) or the mission has ended.
	public static void EndPlayerTurn(Battle battle)
	{
		// The pointer is put at the screen's centre, over the map, as the hold needs.
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
		battle.TacticsUI.EndTurn.OnButtonDown();
		// The button is released only once the enemies' turn has begun, so the hold has taken
		// effect.
		Assert.True(EnginePlayer.RunUntil(() => battle.PhaseController.CurrentSide == TeamSide.Enemy, 120));
		battle.TacticsUI.EndTurn.OnButtonUp();
		Assert.True(EnginePlayer.RunUntil(() =>
		{
			// Tutorial windows are proceeded inside the wait, as each one becomes completely open.
			if (BaseWindowSingleton<TutorialWithPictureWindow>.AnyIsOpen && BaseWindowSingleton<TutorialWithPictureWindow>.Instance.CompletelyOpen)
			{
				BaseWindowSingleton<TutorialWithPictureWindow>.Instance.Proceed();
			}
			// && binds tighter than ||, so this reads: the mission ended, or (player phase active,
			// not preparing, no window open).
			return battle.Mission.GameEnded || battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing && !WindowManager.AnyWindowOpen;
		}, 3600));
	}

	/// <summary>
	/// Instance fields only, public or not. A wrong name makes GetField return null and SetValue
	/// throw.
	/// </summary>
	private static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

	// Objects of the scene are made inactive, given their serialized fields, then activated (Awake runs then).
	private static T SceneObject<T>(string name, Battle battle, System.Action<T> fields) where T : Component
	{
		var go = new GameObject(name);
		// Made inactive before AddComponent, so Awake waits until the fields are set. Parented to
		// the Battle so it goes with its scene.
		go.SetActive(false);
		go.transform.SetParent(battle.transform, false);
		T component = go.AddComponent<T>();
		fields(component);
		go.SetActive(true);
		return component;
	}

	// The railways' mission is won by arresting the enemies' leader: as that mission's part, the last enemy comes from
	// the prefab of the leader MrRed.
	public static void WithALeader(Battle battle) => WithALeader(battle, Enemies.Length - 1);

	// The size of the level that holds the railways' station.
	public static readonly Vector2Int StationSize = new Vector2Int(44, 49);

	// The railways' station, as that mission's part besides its leader: room ids up to 14, for the station's rooms 11
	// to 14, which the train's cut-scenes darken while it passes (no cell of the small level lies in them), and the
	// station's two shooters, robbers of the station's group 3 on the cells where the train's stop takes them from.
	public static void WithTheStation(Battle battle)
	{
		WithALeader(battle);
		battle.grid.MaxRoomId = 14;
		// The 12 entries added after the two rooms are left at their default values.
		System.Array.Resize(ref battle.grid.RoomBounds, 14);
		// These cells exist only on a level of at least StationSize (44×49). On the default 12×10
		// grid they fall outside.
		battle.StartData.EnemyDataList.Add(new EnemyData { EnemySource = Cell(new Vector2Int(40, 48)), GroupId = 3, MeshIndex = 1 });
		battle.StartData.EnemyDataList.Add(new EnemyData { EnemySource = Cell(new Vector2Int(43, 48)), GroupId = 3, MeshIndex = 1 });
	}

	// The size of the level that holds the entrance of the trailer park.
	public static readonly Vector2Int ParkEntranceSize = new Vector2Int(23, 42);

	// The trailer park's entrance, as that mission's part: its two guards, robbers of the second wave, which the
	// truck's arrival brings in.
	public static void WithTheParksEntrance(Battle battle)
	{
		// Cells (18,34) and (22,34) need a level of ParkEntranceSize (23×42) or larger.
		battle.StartData.EnemyDataList.Add(new EnemyData { EnemySource = Cell(new Vector2Int(18, 34)), IsActivatedLater = true, WaveNumber = 2, MeshIndex = 1 });
		battle.StartData.EnemyDataList.Add(new EnemyData { EnemySource = Cell(new Vector2Int(22, 34)), IsActivatedLater = true, WaveNumber = 2, MeshIndex = 1 });
	}

	// A leader seen first, so that the camera shows him alone of what a cop discovers: the lit room's robber comes from
	// the prefab of the leader MrRed.
	public static void WithALeaderInTheLitRoom(Battle battle) => WithALeader(battle, 0);

	private static void WithALeader(Battle battle, int enemy)
	{
		// The whole list is replaced, with Robber kept first. MeshIndex counts from 1 here: 1
		// names "Robber", which the other enemies keep, and 2 names "MrRed".
		battle.EnemyPrefabNames = new[] { "Robber", "MrRed" };
		battle.StartData.EnemyDataList[enemy].MeshIndex = 2;
	}

	// The drawer holds a note (its text the drawer's id), besides its loot.
	public static void WithANote(Battle battle) => battle.StartData.LootableObjectDataList[0].IsNote = true;

	// The bank's tutorial steps on this level, for the scene's tutorial: the first cop, on his slot, may only take
	// the step's action there; then the second cop, on his.
	public static readonly TutorialAction[] TutorialSteps =
	{
		new TutorialAction { CopIndex = 1, X = CopSlots[0].x, Y = CopSlots[0].y, AllowedAction = TacticsActions.Trade, FakeExecution = true, TooltipId = 1 },
		new TutorialAction { CopIndex = 2, X = CopSlots[1].x, Y = CopSlots[1].y, AllowedAction = TacticsActions.Trade, FakeExecution = true, ForceEndTurn = true, TooltipId = 2 },
	};

	// Puts the level, with the tutorial steps for the scene's tutorial, into the next mission scene that loads.
	public static void PutIntoNextMissionWithItsTutorial() => IntoNextMission(battle => Build(battle, TutorialSteps));

	public static void Build(Battle battle) => Build(battle, null);

	private static void Build(Battle battle, TutorialAction[] tutorialSteps)
	{
		// Object.Destroy takes effect at the end of the frame. The reference is replaced at once,
		// so nothing after this reads the old grid.
		Object.Destroy(battle.grid.gameObject);
		battle.grid = SceneObject<BattleGrid>("Grid", battle, BuildGrid);
		// The scene's own start data is dropped whole; only what BuildStartData makes is used.
		battle.StartData = BuildStartData();
		// Roof ids 1 and 2 match the room ids that BuildGrid also writes as roof areas.
		battle.Roofs = new[] { SceneObject<TacticsRoof>("Roof1", battle, r => Set(r, "RoofId", 1)), SceneObject<TacticsRoof>("Roof2", battle, r => Set(r, "RoofId", 2)) };
		Set(battle, "DoorPrefabNames", new[] { "Door" });
		Set(battle, "WindowPrefabNames", new[] { "Window" });
		battle.EnemyPrefabNames = new[] { "Robber" };
		battle.RandomizedPrefabNames = new[] { "Robber" };
		battle.IntroStart.position = CellData.GetCellWorldPos3D(6, 0) + new Vector3(0f, 10f, -5f);
		battle.IntroEnd.position = CellData.GetCellWorldPos3D(4, 1);
		SceneObject<Light>("Sun", battle, sun =>
		{
			sun.type = LightType.Directional;
			sun.transform.rotation = Quaternion.Euler(SunRotation);
		});
		// The bank's tutorial steps go with the bank's own level: the small level has none unless it is given some.
		if (tutorialSteps != null)
		{
			// The scene's tutorial object is kept; only its steps are swapped.
			Set(typeof(Battle).GetField("TacticsTutorial", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(battle), "Actions", tutorialSteps);
			return;
		}
		// The tutorial's object is destroyed and the field cleared, so the Battle finds no
		// tutorial.
		Object.Destroy(((Component)typeof(Battle).GetField("TacticsTutorial", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(battle)).gameObject);
		Set(battle, "TacticsTutorial", null);
	}

	private static void BuildGrid(BattleGrid grid)
	{
		grid.gridSizeX = Width;
		grid.gridSizeY = Height;
		grid.cells = new CellData[Width * Height];
		grid.CellRoomIds = new int[Width * Height];
		grid.CellRoofAreas = new int[Width * Height];
		for (int x = 0; x < Width; x++)
		{
			for (int y = 0; y < Height; y++)
			{
				int room = RoomOf(x, y);
				var cell = new CellData();
				// The flag is true below the rooms (y < 5), inside a room, and beyond the 12×10
				// part. So (0,6) is false, the wall column beside room 1, while (0,3) and (12,6)
				// are true.
				cell.Initialize(x, y, y < 5 || room != 0 || x >= 12 || y >= 10);
				int index = grid.GetCellIndex(x, y);
				grid.cells[index] = cell;
				// The room id doubles as the roof area.
				grid.CellRoomIds[index] = room;
				grid.CellRoofAreas[index] = room;
			}
		}
		grid.GetCellBy2DCoords(LightSwitch.x, LightSwitch.y).Content = CellContent.LightSwitch;
		grid.GetCellBy2DCoords(Switch.x, Switch.y).Content = CellContent.Switch;
		grid.GetCellBy2DCoords(Loot.x, Loot.y).Content = CellContent.Lootable;
		grid.GetCellBy2DCoords(CameraFeed.x, CameraFeed.y).Content = CellContent.CameraFeed;
		grid.GetCellBy2DCoords(Trap.x, Trap.y).Content = CellContent.Trap;
		grid.MaxRoomId = 2;
		// Entry 0 is room 1, entry 1 is room 2.
		grid.RoomBounds = new[] { new GridBounds { X1 = 1, Y1 = 5, X2 = 5, Y2 = 8 }, new GridBounds { X1 = 6, Y1 = 5, X2 = 10, Y2 = 8 } };
		grid.Edges = new EdgeTypes[Width * Height * 2];
		grid.EdgesTripwired = new bool[grid.Edges.Length];
		// Walls run along the south of row 5, the rooms' bottom, and the south of row 9, which is
		// the rooms' top.
		for (int x = 1; x <= 10; x++)
		{
			grid.Edges[SouthEdge(x, 5)] = EdgeTypes.Wall;
			grid.Edges[SouthEdge(x, 9)] = EdgeTypes.Wall;
		}
		for (int y = 5; y <= 8; y++)
		{
			grid.Edges[WestEdge(1, y)] = EdgeTypes.Wall;
			// The west side of x 6 separates the rooms, except at y 7, the opening.
			grid.Edges[WestEdge(6, y)] = y == 7 ? EdgeTypes.None : EdgeTypes.Wall;
			grid.Edges[WestEdge(11, y)] = EdgeTypes.Wall;
		}
		// The door and window overwrite walls set by the loop above, so these two lines must stay
		// after it.
		grid.Edges[DoorEdge] = EdgeTypes.DoorClosed;
		grid.Edges[WindowEdge] = EdgeTypes.WindowClosed;
		grid.EdgesDoorWindow = new List<int> { DoorEdge, WindowEdge };
		// These are the edges between (6,3)/(7,3) and the cells below them. They are listed as low
		// jump edges too.
		grid.Edges[SouthEdge(6, 3)] = EdgeTypes.LowWall;
		grid.Edges[SouthEdge(7, 3)] = EdgeTypes.LowWall;
		grid.LowJumpEdges = new List<int> { SouthEdge(6, 3), SouthEdge(7, 3) };
		grid.HighJumpEdges = new List<int>();
		grid.SafeZoneCells = new List<int>();
		grid.SafeZoneCells.Add(grid.GetCellIndex(SafeZone.x, SafeZone.y));
		grid.GetCellBy2DCoords(SafeZone.x, SafeZone.y).Content = CellContent.SafeZone;
		grid.EnemyZoneCells = new List<int>();
	}

	private static GameObject Hidden(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	private static EnemyData.Cell Cell(Vector2Int position) => new EnemyData.Cell { PositionX = position.x, PositionY = position.y };

	private static BattleStartData BuildStartData()
	{
		var data = new BattleStartData();
		for (int i = 0; i < CopSlots.Length; i++)
		{
			data.CopDataList.Add(new CopData { X = CopSlots[i].x, Y = CopSlots[i].y, SlotGroup = Contracts.Default, SlotIndex = i });
		}
		for (int i = 0; i < Enemies.Length; i++)
		{
			// Only the first enemy is in group 1; the other two share group 2.
			var enemy = new EnemyData { EnemySource = Cell(Enemies[i]), GroupId = i == 0 ? 1 : 2, MeshIndex = 1 };
			// Only the first enemy patrols, and its path starts on its own cell.
			if (i == 0)
			{
				var patrol = new EnemyData.Action();
				foreach (Vector2Int cell in Patrol)
				{
					patrol.Path.Add(Cell(cell));
				}
				enemy.Actions.Add(patrol);
			}
			data.EnemyDataList.Add(enemy);
		}
		// These use the same edge indexes as the grid's closed door and window, so Width must not
		// change between BuildGrid and this call.
		data.DoorData.Add(new DoorData { EdgeIndex = DoorEdge, IsGenerated = true });
		data.WindowData.Add(new WindowData { EdgeIndex = WindowEdge, IsGenerated = true });
		data.CivilianList.Add(new CivilianData { X = Civilian.x, Y = Civilian.y, PrefabName = "Civilian" });
		var trunk = new GameObject("Trunk");
		data.CivilianList.Add(new CivilianData { X = CoveredCivilian.x, Y = CoveredCivilian.y, PrefabName = "Civilian", CoverObject = trunk, CoverAnimator = trunk.AddComponent<Animator>() });
		data.CameraFeedList.Add(new TacticsCameraFeedData { X = CameraFeed.x, Y = CameraFeed.y, RoomId = DarkRoom, ObjectInScene = new GameObject("CameraFeed") });
		data.LightSwitchList.Add(new TacticsLightSiwtchData { X = LightSwitch.x, Y = LightSwitch.y, RoomId = DarkRoom, ObjectInScene = new GameObject("LightSwitch") });
		data.SwitchList.Add(new SwitchData { X = Switch.x, Y = Switch.y, Id = "Vault", OneUse = true, IsLock = true, IsElectronicLock = true, LockPassword = SwitchPassword, ObjectToTurnOn = Hidden("Vault") });
		data.BombList.Add(new TacticsBombData { X = Bomb.x, Y = Bomb.y });
		data.HostageList.Add(new TacticsHostageData { X = Hostage.x, Y = Hostage.y, PrefabName = "Hostage", NeedsToBeSaved = true, Id = "Teller" });
		data.LootableObjectDataList.Add(new TacticsLootableObjectData { X = Loot.x, Y = Loot.y, Id = "Drawer", LootIds = "Watch", Items = TacticsItems.LockPick, LootableObject = new GameObject("Drawer", typeof(MeshRenderer)), DisableObjectAfterLoot = true });
		return data;
	}
}
