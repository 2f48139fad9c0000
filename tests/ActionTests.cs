/*
 * Exercises the cops' tactical actions end to end: each test launches a level through SmallLevel,
 * places units with TeleportToNewCell, lists a cop's actions against a target with GetActions and
 * runs one with Execute, then steps the engine with EnginePlayer.RunUntil until the completion
 * callback fires or an expected state appears. Where an action stops to wait for the player's
 * choice of a cell, unit, menu entry or slot, the test supplies it by invoking the private handler
 * by reflection (Pick, ChooseBodyPart, Drop) or through an open window's public methods. Find,
 * Run, OpenSpellBook and Use are internal, so other test classes in the assembly can reach them.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The cops' tactical actions on the small level, through Cop.GetActions and TacticsAction.Execute. The roster's first
// three cops: 0 revolver, clip and baton; 1 revolver, clip and stun grenade; 2 baton and taser.
public class ActionTests : GameTest
{
	/// <summary>
	/// Casts the list entry, so an index out of range or a unit of another type throws rather than
	/// failing an assertion.
	/// </summary>
	private static Cop CopOf(Battle battle, int index) => (Cop)battle.Battleground.Cops[index];

	private static Enemy EnemyOf(Battle battle, int index) => (Enemy)battle.Battleground.Enemies[index];

	/// <summary>
	/// List.Find gives null when the cop has no action of that type, so a test reading the result
	/// then throws; a listed action that cannot run is checked through IsActive, IsEnabled or
	/// IsAvailable instead.
	/// </summary>
	internal static TacticsAction Find(List<TacticsAction> actions, TacticsActions type) => actions.Find(a => a.ActionType == type);

	// Executes the action as the radial menu does, until its callback.
	internal static void Run(TacticsAction action)
	{
		// The flag is set only by Execute's callback, so the wait checks that the action reports
		// its end; if RunUntil gives false, the failure names the action type.
		bool done = false;
		action.Execute(() => done = true);
		Assert.True(EnginePlayer.RunUntil(() => done, 900), action.ActionType + " didn't finish");
	}

	// The player's pick of a cell or a unit where the input manager asks for one (a click on the map).
	private static void Pick(Battle battle, string finish, params object[] picked) =>
		typeof(TacticsInputManager).GetMethod(finish, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battle.InputManager, picked);

	[Fact]
	public void AShotAtAnAimedBodyPartInjuresTheEnemyAndTheGunIsReloadedSwitchedAndItsClipThrown()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Enemy enemy = EnemyOf(battle, 0);
		// From (2,5) the leg shot's chance is 1f, so the injury below is certain without seeding
		// the random generator.
		cop.TeleportToNewCell(2, 5);

		TacticsAction gun = Find(cop.GetActions(enemy), TacticsActions.Gun);
		Assert.True(gun.IsEnabled);
		Assert.Equal(1, gun.ActionPointCost);
		Assert.Equal(2, Find(cop.GetActions(enemy), TacticsActions.AimedShot).ActionPointCost);
		// The leg shot is one of the gun's sub-actions, the per-body-part choices that the body
		// part menu offers.
		TacticsAction leg = gun.SubActions.Find(a => a.ActionType == TacticsActions.ShootLeg);
		Assert.Equal(1f, leg.Chance);
		Run(leg);
		Assert.Equal(InjuryBodyParts.Leg, enemy.Injury);
		// Worked: the cop goes from 2 action points to 1, since the leg shot is charged at the
		// gun's cost of 1, not the aimed shot's 2.
		Assert.Equal(1, cop.ActionPoints);
		Assert.Equal(cop.ActiveWeapon.Item.ClipSize - 1, cop.NumBulletsInGun);

		// Reload targets the cop itself; it refills to ClipSize and uses up the cop's revolver
		// clip.
		Run(Find(cop.GetActions(cop), TacticsActions.Reload));
		Assert.Equal(cop.ActiveWeapon.Item.ClipSize, cop.NumBulletsInGun);
		Assert.False(cop.Items.Contains(TacticsItems.RevolverClip));

		// The second cop throws a clip to the first.
		Cop thrower = CopOf(battle, 1);
		thrower.Items.Add(TacticsItems.RevolverClip);
		thrower.TeleportToNewCell(4, 5);
		battle.PhaseController.PlayerPhase.SelectUnit(thrower);
		Assert.True(battle.Battleground.CanThrowClipTo(thrower, cop));
		bool thrown = false;
		// Execute does not end on its own here: it leaves the input manager picking a throw
		// target, and only the pick below lets the callback run.
		Find(thrower.GetActions(thrower), TacticsActions.ThrowClip).Execute(() => thrown = true);
		Assert.True(battle.InputManager.PickingThrowClipTarget);
		// The private method is looked up by its exact name, misspelling included; if it is
		// renamed, GetMethod gives null and Pick throws.
		Pick(battle, "FinishSelecingThrowClipTarget", cop);
		Assert.True(EnginePlayer.RunUntil(() => thrown, 900));
		Assert.True(cop.Items.Contains(TacticsItems.RevolverClip));
		Assert.False(thrower.Items.Contains(TacticsItems.RevolverClip));

		// With one gun there is nothing to switch to; the rifle is added and SetupWeapons run
		// before the switch is listed again and run.
		Assert.False(Find(cop.GetActions(cop), TacticsActions.SwitchWeapon).IsActive);
		cop.Items.Add(TacticsItems.Rifle);
		cop.SetupWeapons();
		Run(Find(cop.GetActions(cop), TacticsActions.SwitchWeapon));
		Assert.Equal(WeaponTypes.Rifle, cop.ActiveWeapon.WeaponType);
	}

	[Fact]
	public void TheHitChanceFallsWithDistanceAndBehindCover()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Enemy enemy = EnemyOf(battle, 0);
		// Moves the enemy and reads the torso shot's chance, so each call leaves the enemy on the
		// cell it was last given.
		float Chance(int x, int y)
		{
			enemy.TeleportToNewCell(x, y);
			return Find(cop.GetActions(enemy), TacticsActions.Gun).SubActions.Find(a => a.ActionType == TacticsActions.ShootTorso).Chance;
		}
		battle.PhaseController.RaiseAlarmForGroup(1);
		cop.TeleportToNewCell(8, 1);
		// Worked: with the cop at (8,1), the enemy at (8,3) is two rows away and at (8,4) three;
		// the cop at (7,1) and the enemy at (7,3) keep two rows, so a lower chance there comes
		// from cover, not range.
		float near = Chance(8, 3);
		float far = Chance(8, 4);
		cop.TeleportToNewCell(7, 1);
		float covered = Chance(7, 3);
		Assert.True(far < near, far + " " + near);
		Assert.True(covered < near, covered + " " + near);
		// Cover lowers the chance without making the shot impossible.
		Assert.True(covered > 0f);
	}

	[Fact]
	public void CloseCombatStunsArrestsAndKills()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Enemy enemy = EnemyOf(battle, 0);
		cop.TeleportToNewCell(2, 5);

		// Against an enemy that is not stunned the arrest chance is 0.25; after the baton stuns it
		// the chance is 1f, so the arrest succeeds without a seed.
		Assert.Equal(0.25f, Find(cop.GetActions(enemy), TacticsActions.Arrest).Chance);
		// Cop 0 carries no knife, so the knife is listed but inactive until one is added further
		// down.
		Assert.False(Find(cop.GetActions(enemy), TacticsActions.Knife).IsActive);
		Run(Find(cop.GetActions(enemy), TacticsActions.Baton));
		Assert.True(enemy.RemainingStunnedTurns > 0);
		TacticsAction arrest = Find(cop.GetActions(enemy), TacticsActions.Arrest);
		Assert.Equal(1f, arrest.Chance);
		Run(arrest);
		Assert.True(enemy.IsArrested);
		// The baton and the arrest together took both action points, and the Arrest still listed
		// for the arrested enemy is not enabled.
		Assert.Equal(0, cop.ActionPoints);
		Assert.False(Find(cop.GetActions(enemy), TacticsActions.Arrest).IsEnabled);

		Enemy other = EnemyOf(battle, 1);
		// No turn passes, so the action points are set back directly; from (7,6) the cop reaches
		// enemy 1 with the knife.
		cop.ActionPoints = 2;
		cop.Items.Add(TacticsItems.Knife);
		cop.TeleportToNewCell(7, 6);
		Run(Find(cop.GetActions(other), TacticsActions.Knife));
		Assert.True(other.IsDead);
	}

	[Fact]
	public void TheTaserReachesItsRangeAndOrdersFreezeAndTheStunGrenadeWorkAtADistance()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop taser = CopOf(battle, 2);
		Enemy enemy = EnemyOf(battle, 2);
		// Worked along row 2: from (1,2) the taser is six cells from the enemy at (7,2), out of
		// range with chance 0; from (2,2), five cells, it has a small chance; from (6,2) a larger
		// one.
		enemy.TeleportToNewCell(7, 2);
		taser.TeleportToNewCell(1, 2);
		TacticsAction tase = Find(taser.GetActions(enemy), TacticsActions.Taser);
		Assert.Equal(0f, tase.Chance);
		Assert.False(tase.IsEnabled);
		taser.TeleportToNewCell(2, 2);
		float far = Find(taser.GetActions(enemy), TacticsActions.Taser).Chance;
		taser.TeleportToNewCell(6, 2);
		tase = Find(taser.GetActions(enemy), TacticsActions.Taser);
		// The far chance must be at least 0.01 and at least 0.01 below the near one, so both a
		// zero chance and a tie fail.
		Assert.InRange(far, 0.01f, tase.Chance - 0.01f);
		// Seeding makes the tase's roll, and so the four stunned turns checked after it, repeat
		// from run to run.
		UnityEngine.Random.InitState(1);
		Run(tase);
		Assert.Equal(4, enemy.RemainingStunnedTurns);

		Cop cop = CopOf(battle, 1);
		Enemy target = EnemyOf(battle, 1);
		target.TeleportToNewCell(4, 3);
		cop.TeleportToNewCell(4, 2);
		// Ordering surrender needs a skill the cop lacks; GetSkill maps the action to that skill,
		// which is added to the cop's stats.
		Assert.False(Find(cop.GetActions(target), TacticsActions.OrderToSurrender).IsActive);
		cop.EmployeeData.Stats.Skills.Add(TacticsActions.OrderToSurrender.GetSkill());

		TacticsAction freeze = Find(cop.GetActions(target), TacticsActions.MisterFreeze);
		Assert.True(freeze.IsEnabled);
		UnityEngine.Random.InitState(1);
		Run(freeze);
		Assert.True(target.RemainingFreezeTurns > 0);
		// The freeze order, seeded like the tase, took one of the cop's two action points; the
		// surrender below takes the last.
		Assert.Equal(1, cop.ActionPoints);

		TacticsAction surrender = Find(cop.GetActions(target), TacticsActions.OrderToSurrender);
		Assert.True(surrender.IsEnabled);
		Assert.True(surrender.Chance > 0f);
		Run(surrender);
		Assert.Equal(0, cop.ActionPoints);

		// The grenade lands three cells away, on the stunned enemy's neighbour: every unit within two cells is stunned.
		Enemy last = EnemyOf(battle, 0);
		last.TeleportToNewCell(8, 2);
		// Points are refilled after the surrender; the grenade then waits, like the clip throw,
		// for a cell picked through FinishThrowingGrenade with its x and y.
		cop.ActionPoints = 2;
		bool thrown = false;
		Find(cop.GetActions(cop), TacticsActions.StunGrenade).Execute(() => thrown = true);
		Assert.True(battle.InputManager.IsThrowingGrenade);
		Assert.True(battle.Battleground.CanGrenadeAffect(7, 2, 8, 2, 2));
		Pick(battle, "FinishThrowingGrenade", 7, 2);
		Assert.True(EnginePlayer.RunUntil(() => thrown, 900));
		Assert.True(last.RemainingStunnedTurns > 0);
		Assert.False(cop.Items.Contains(TacticsItems.StunGrenade));
	}

	[Fact]
	public void ADoorIsOpenedQuietlyAndAWindowBrokenLoudly()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		// From the cell at y − 1 of the door the window is out of reach, so opening it is listed
		// but inactive.
		cop.TeleportToNewCell(SmallLevel.Door.x, SmallLevel.Door.y - 1);
		Assert.False(Find(cop.GetActions(SmallLevel.WindowEdge), TacticsActions.OpenDoorWindow).IsActive);
		TacticsAction open = Find(cop.GetActions(SmallLevel.DoorEdge), TacticsActions.OpenDoorWindow);
		Assert.True(open.IsEnabled);
		Assert.False(open.IsNoisy);
		Run(open);
		Assert.False(battle.grid.IsClosedDoorOrWindow(SmallLevel.DoorEdge));
		// Once the door is open, the open action is no longer available on that edge.
		Assert.False(Find(cop.GetActions(SmallLevel.DoorEdge), TacticsActions.OpenDoorWindow).IsAvailable);

		Cop breaker = CopOf(battle, 1);
		Enemy inside = EnemyOf(battle, 1);
		breaker.TeleportToNewCell(SmallLevel.Window.x, SmallLevel.Window.y - 1);
		Assert.False(inside.IsInAlert);
		TacticsAction smash = Find(breaker.GetActions(SmallLevel.WindowEdge), TacticsActions.BreakDoorWindow);
		Assert.True(smash.IsNoisy);
		Run(smash);
		Assert.False(battle.grid.IsClosedDoorOrWindow(SmallLevel.WindowEdge));
		// Enemy 1 was calm before the noise; either reaction counts afterwards.
		Assert.True(inside.IsInAlert || inside.CheckingSuspicious);
	}

	[Fact]
	public void TheLightSwitchDarkensItsRoomAndTheCameraFeedOutlinesItsUnseenEnemies()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		// Away from the switch the action is not available at all; on the switch's cell it is.
		Assert.False(Find(cop.GetActions(cop), TacticsActions.LightSwitch).IsAvailable);
		cop.TeleportToNewCell(SmallLevel.LightSwitch.x, SmallLevel.LightSwitch.y);
		Assert.True(battle.Battleground.IsLightOn(SmallLevel.DarkRoom));
		Run(Find(cop.GetActions(cop), TacticsActions.LightSwitch));
		Assert.False(battle.Battleground.IsLightOn(SmallLevel.DarkRoom));
		// Only the switch's own room goes dark.
		Assert.True(battle.Battleground.IsLightOn(SmallLevel.LitRoom));

		// The camera feed outside shows the dark room's enemies, unseen by the cops.
		cop.TeleportToNewCell(SmallLevel.CameraFeed.x, SmallLevel.CameraFeed.y);
		// Scans the scene for active OutlineEffects on each call and returns the objects they
		// outline.
		List<GameObject> Outlined() => new List<OutlineEffect>(Object.FindObjectsOfType<OutlineEffect>()).FindAll(o => o.IsActive).ConvertAll(o => o.OutlinedObject);
		// Enemy 1 is neither seen nor outlined before the feed, so its outline afterwards comes
		// from the camera feed alone.
		Assert.False(EnemyOf(battle, 1).IsVisible);
		Assert.DoesNotContain(EnemyOf(battle, 1).gameObject, Outlined());
		Run(Find(cop.GetActions(cop), TacticsActions.CameraFeed));
		List<GameObject> outlined = Outlined();
		Assert.Contains(EnemyOf(battle, 1).gameObject, outlined);
		Assert.Contains(EnemyOf(battle, 2).gameObject, outlined);
		Assert.DoesNotContain(EnemyOf(battle, 0).gameObject, outlined);
	}

	[Fact]
	public void TheLightSwitchEndsOnceWhenTheCameraIsBackOnItsCop()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		cop.TeleportToNewCell(SmallLevel.LightSwitch.x, SmallLevel.LightSwitch.y);
		int actionPoints = cop.ActionPoints;
		// The callback counts its calls instead of setting a flag, so a second end would be seen.
		int ended = 0;
		Find(cop.GetActions(cop), TacticsActions.LightSwitch).Execute(() => ended++);
		Assert.True(EnginePlayer.RunUntil(() => ended > 0, 900));
		// Stepping on after the first call leaves room for a repeated end, which would raise the
		// count above 1; exactly one action point is spent.
		EnginePlayer.Step(150);
		Assert.Equal(1, ended);
		Assert.Equal(actionPoints - 1, cop.ActionPoints);
	}

	[Fact]
	public void ABodyIsCarriedPutDownAndEvacuatedAndAMedkitHealsItsCarrier()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Enemy enemy = EnemyOf(battle, 0);
		cop.TeleportToNewCell(2, 5);
		cop.Items.Add(TacticsItems.Knife);
		Run(Find(cop.GetActions(enemy), TacticsActions.Knife));
		// The knife leaves a body to carry; the fog of war is then recomputed over the whole map
		// before the actions are listed.
		battle.Battleground.FogOfWar.UpdateFogOfWarEverywhere();
		int walking = cop.MaxMoveDistance;

		TacticsAction carry = Find(cop.GetActions(cop), TacticsActions.Carry);
		Assert.True(carry.IsActive);
		bool done = false;
		carry.Execute(() => done = true);
		// Carry waits for a cell; picking the body's own cell chooses it.
		Pick(battle, "FinishSelecingCarryingCell", enemy.GridX, enemy.GridY);
		// The first body picked up shows where the safe zones are.
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TutorialWithIconWindow>.AnyIsOpen && BaseWindowSingleton<TutorialWithIconWindow>.Instance.CompletelyOpen, 900));
		BaseWindowSingleton<TutorialWithIconWindow>.Instance.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		Assert.True(cop.IsCarrying);
		Assert.Same(enemy, cop.CarryingUnit);
		// A body slows its carrier.
		Assert.True(cop.MaxMoveDistance < walking);

		done = false;
		Find(cop.GetActions(cop), TacticsActions.PutDown).Execute(() => done = true);
		Pick(battle, "FinishSelecingCarryingCell", 3, 5);
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		Assert.False(cop.IsCarrying);
		// PutDown also waits for a cell; (3,5) is then where the body is found.
		Assert.Same(enemy, battle.Battleground.GetObjectInCell(3, 5));

		// Picked up again and put down in the safe zone, the body is evacuated.
		cop.TeleportToNewCell(2, 5);
		done = false;
		Find(cop.GetActions(cop), TacticsActions.Carry).Execute(() => done = true);
		Pick(battle, "FinishSelecingCarryingCell", 3, 5);
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		done = false;
		Find(cop.GetActions(cop), TacticsActions.PutDown).Execute(() => done = true);
		Pick(battle, "FinishSelecingCarryingCell", SmallLevel.SafeZone.x, SmallLevel.SafeZone.y);
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		Assert.True(enemy.IsInSafeZone);
		// An evacuated body leaves the safe-zone cell empty.
		Assert.Null(battle.Battleground.GetObjectInCell(SmallLevel.SafeZone.x, SmallLevel.SafeZone.y));

		// A medkit only for an injured cop who holds one.
		Assert.False(Find(cop.GetActions(cop), TacticsActions.MedKitSmall).IsActive);
		cop.TakeDamage(InjuryBodyParts.Leg, false, null, () => { });
		// An injury alone does not offer the medkit: the cop must hold one too.
		Assert.False(Find(cop.GetActions(cop), TacticsActions.MedKitSmall).IsActive);
		cop.Items.Add(TacticsItems.MedKitSmall);
		EnginePlayer.Step(60);
		Run(Find(cop.GetActions(cop), TacticsActions.MedKitSmall));
		Assert.Equal(InjuryBodyParts.None, cop.Injury);
		// Healing clears the injury and uses up the kit.
		Assert.False(cop.Items.Contains(TacticsItems.MedKitSmall));
	}

	[Fact]
	public void AnAcceptedContractsLootBoxIsCarriedOutThroughTheSafeZoneAndCountsForTheContract()
	{
		// The railways' arcade machine, its contract accepted, beside room 1's safe zone.
		SmallLevel.Launch(RiptonMapLocations.Railways, 1, battle =>
		{
			// The battle is set up inside the callback passed to Launch; the test finds it
			// afterwards with FindObjectOfType.
			SmallLevel.WithALeader(battle);
			battle.StartData.LootDataList.Add(new TacticsLootData { X = 3, Y = 5, Visual = TacticsLootBoxVisuals.Arcade });
			battle.StartData.SetCellContract(3, 5, Contracts.Contract1);
		});
		GameManager.State.Tactics.AddContract(Contracts.Contract1);
		Battle battle = null;
		// The predicate assigns battle as it polls, so the wait ends holding the battle once it
		// has started and its player phase is active and past preparing.
		Assert.True(EnginePlayer.RunUntil(() => (battle = Object.FindObjectOfType<Battle>()) != null && battle.GameStarted && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 900));
		// Assert.Single fails unless exactly one loot box is present, and returns it.
		TacticsLootBox box = Assert.Single(battle.Battleground.LootBoxes);
		Cop cop = CopOf(battle, 0);
		cop.TeleportToNewCell(2, 5);

		bool done = false;
		Find(cop.GetActions(cop), TacticsActions.Carry).Execute(() => done = true);
		Pick(battle, "FinishSelecingCarryingCell", box.GridX, box.GridY);
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		// A carried box is held as CarryingLoot, not as CarryingUnit as a body is.
		Assert.Same(box, cop.CarryingLoot);
		done = false;
		Find(cop.GetActions(cop), TacticsActions.PutDown).Execute(() => done = true);
		Pick(battle, "FinishSelecingCarryingCell", SmallLevel.SafeZone.x, SmallLevel.SafeZone.y);
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		Assert.True(box.IsCollected);
		Assert.True(battle.Mission.Objectives.GetObjective(ObjectiveTypes.Contract1).IsSuccessful);
	}

	// The player's click on a body part once the body part menu has opened.
	private static void ChooseBodyPart(Battle battle, InjuryBodyParts part)
	{
		BodyPartSelectionMenu menu = battle.TacticsUI.RadialMenu.BodyPartMenu;
		// Reads the menu's private completelyOpen field by reflection on each step; the field's
		// name must match exactly.
		Assert.True(EnginePlayer.RunUntil(() => (bool)typeof(BodyPartSelectionMenu).GetField("completelyOpen", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu), 300));
		// Array.Find gives null when no button has that body part, and the check on it then
		// throws.
		BodyPartButton button = System.Array.Find(menu.GetComponentsInChildren<BodyPartButton>(), b => b.BodyPart == part);
		Assert.True(button.Interactable);
		typeof(BodyPartButton).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, null);
	}

	// The spell book as its top panel button opens it: each power offered as CanBeUsed says, bought with rebel points.
	internal static SpellBookItem[] OpenSpellBook(Battle battle)
	{
		TacticsSpellBookWindow book = BaseWindowSingleton<TacticsSpellBookWindow>.Instance;
		book.Show(battle);
		WaitOpen(book);
		// Returned in child order; callers index with (int)SpellBookActions, so the window must
		// list the powers in the enum's order.
		return book.GetComponentsInChildren<SpellBookItem>();
	}

	internal static void Use(Battle battle, SpellBookItem power)
	{
		Assert.True(power.Interactable);
		power.Submit();
		// Each purchase closes the book, so every further purchase opens it again first.
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TacticsSpellBookWindow>.Instance.CompletelyClosed, 120));
	}

	[Fact]
	public void TheSpellBookSellsThePowersThatTheRebelPointsPayForAndTheAlarmAllows()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		// With 60 rebel points only the first three powers can be bought; Accuracy leaves 20, so
		// it costs 40.
		battle.RebelPoints = 60;
		SpellBookItem[] powers = OpenSpellBook(battle);
		Assert.Equal(new[] { true, true, true, false, false, false }, System.Array.ConvertAll(powers, p => p.Interactable));
		Use(battle, powers[(int)SpellBookActions.Accuracy]);
		Assert.Equal(20, battle.RebelPoints);
		Assert.True(CopOf(battle, 0).HasAccuracyBuff);

		battle.RebelPoints = 1000;
		Use(battle, OpenSpellBook(battle)[(int)SpellBookActions.Invisibility]);
		Assert.True(CopOf(battle, 0).HasInvisibilityBuff);
		Use(battle, OpenSpellBook(battle)[(int)SpellBookActions.PinPoint]);
		Assert.True(battle.PhaseController.PinpointingEnemies);

		// Once group 1's alarm is raised, Invisibility and Shock and Awe are refused despite the
		// 1000 points.
		battle.PhaseController.RaiseAlarmForGroup(1);
		powers = OpenSpellBook(battle);
		Assert.False(powers[(int)SpellBookActions.Invisibility].Interactable);
		Assert.False(powers[(int)SpellBookActions.ShockAndAwe].Interactable);
		Use(battle, powers[(int)SpellBookActions.Haste]);
		// Worked: three purchases since the points were set to 1000 total 60 + 100 + 80 = 240,
		// leaving 760.
		Assert.Equal(1000 - 60 - 100 - 80, battle.RebelPoints);
	}

	[Fact]
	public void ACopOnOverwatchFiresAtAnEnemyComingIntoView()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Enemy enemy = EnemyOf(battle, 0);
		cop.TeleportToNewCell(4, 5);
		battle.RebelPoints = 20;
		Use(battle, OpenSpellBook(battle)[(int)SpellBookActions.Overwatch]);
		Assert.True(cop.HasOverwatchBuff);
		// Buying Overwatch leaves the cop with no action points.
		Assert.Equal(0, cop.ActionPoints);

		// The turn's end puts it on watch; the enemy stepping in its sight is shot at before it goes on.
		cop.OnTurnEnded();
		int bullets = cop.NumBulletsInGun;
		bool? shotAt = null;
		// True means a cop will react; the body part menu opens for the player to aim, and the
		// callback reports whether the enemy was shot at.
		Assert.True(battle.PhaseController.RegisterEnemyForOverwatch(enemy, null, false, s => shotAt = s));
		ChooseBodyPart(battle, InjuryBodyParts.Leg);
		Assert.True(EnginePlayer.RunUntil(() => shotAt.HasValue, 900));
		Assert.True(shotAt.Value);
		Assert.Equal(bullets - 1, cop.NumBulletsInGun);
	}

	[Fact]
	public void TheRadialMenuOffersTheTargetsActionsGreysOutThoseThatCantRunAndRunsTheChosenOne()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Enemy enemy = EnemyOf(battle, 0);
		cop.TeleportToNewCell(2, 5);
		RadialMenu menu = battle.TacticsUI.RadialMenu;
		List<RadialMenuItem> Offered()
		{
			Assert.True(EnginePlayer.RunUntil(() => menu.CompletelyOpen, 120));
			// Keeps only filled slots, in the menu's child order.
			return new List<RadialMenuItem>(menu.GetComponentsInChildren<RadialMenuItem>()).FindAll(i => !i.IsEmpty);
		}

		// As a click on the enemy opens it: what the target allows, greyed where the cop lacks the item or the skill.
		bool done = false;
		menu.Show(cop.GetActions(enemy), null, () => { }, () => { }, () => { }, () => done = true);
		List<RadialMenuItem> items = Offered();
		Assert.Equal(new[] { TacticsActions.Gun, TacticsActions.AimedShot, TacticsActions.Knife, TacticsActions.Arrest, TacticsActions.Baton, TacticsActions.Taser, TacticsActions.OrderToSurrender, TacticsActions.MisterFreeze },
			items.ConvertAll(i => i.Action.ActionType));
		// Worked: the order is Gun 0, AimedShot 1, Knife 2, Arrest 3, Baton 4, Taser 5,
		// OrderToSurrender 6, MisterFreeze 7; cop 0 has no knife or taser and lacks the surrender
		// skill, so those three are greyed.
		Assert.Equal(new[] { true, true, false, true, true, false, false, true }, items.ConvertAll(i => i.IsActive));

		// Without action points nothing can run; once they are back the chosen baton blow runs.
		cop.ActionPoints = 0;
		menu.Hide();
		// The menu must be out of sight before it is shown again with the new action points.
		Assert.True(EnginePlayer.RunUntil(() => !menu.IsVisible, 120));
		menu.Show(cop.GetActions(enemy), null, () => { }, () => { }, () => { }, () => done = true);
		Assert.DoesNotContain(Offered(), i => i.IsActive);
		menu.Hide();
		Assert.True(EnginePlayer.RunUntil(() => !menu.IsVisible, 120));
		cop.ActionPoints = 2;
		menu.Show(cop.GetActions(enemy), null, () => { }, () => { }, () => { }, () => done = true);
		// Index 4 is the Baton in the order above; its private OnClick runs as a click would, and
		// the last Show callback sets done when the blow ends.
		typeof(RadialMenuItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Offered()[4], null);
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		Assert.True(enemy.RemainingStunnedTurns > 0);
		Assert.Equal(1, cop.ActionPoints);

		// The gun opens the body part menu in the radial menu's place, and the chosen part is shot.
		done = false;
		menu.Show(cop.GetActions(enemy), null, () => { }, () => { }, () => { }, () => done = true);
		// Index 0 is the Gun; it opens the body part menu, whose leg button finishes the shot.
		typeof(RadialMenuItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Offered()[0], null);
		ChooseBodyPart(battle, InjuryBodyParts.Leg);
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		Assert.Equal(InjuryBodyParts.Leg, enemy.Injury);
	}

	[Fact]
	public void TheSnipersShotKillsTheEnemyItAimsAtAlertsThoseNearAndCoolsDown()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Enemy target = EnemyOf(battle, 1);
		Enemy near = EnemyOf(battle, 2);
		Assert.Equal(0, battle.PhaseController.SniperCooldownTurns);
		UnityEngine.Random.InitState(1);
		bool done = false;
		battle.PhaseController.SniperKill(target, () => done = true);
		// SniperKill calls its callback before returning, while the target's death follows over
		// later steps.
		Assert.True(done);
		Assert.True(EnginePlayer.RunUntil(() => target.IsDead, 300));
		Assert.True(near.IsInAlert);
		// The cooldown starts at the value in the game parameters database.
		Assert.Equal(GameParametersDatabase.Instance.SniperCooldown, battle.PhaseController.SniperCooldownTurns);
	}

	[Fact]
	public void ALockedSwitchOpensOnlyToItsCodeAndThenTurnsItsObjectOnOnce()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		TacticsSwitch vault = battle.Battleground.GetSwitchOnCell(SmallLevel.Switch.x, SmallLevel.Switch.y);
		cop.TeleportToNewCell(SmallLevel.Switch.x, SmallLevel.Switch.y);
		Assert.True(Find(cop.GetActions(cop), TacticsActions.Interact).IsAvailable);
		Assert.False(vault.Data.ObjectToTurnOn.activeSelf);

		// The electronic lock's keypad accepts only the switch's code; the mechanical lock's dials likewise.
		bool? unlocked = null;
		SecurityCodeWindow keypad = BaseWindowSingleton<SecurityCodeWindow>.Instance;
		keypad.Show(vault.NeededPassword, u => unlocked = u);
		WaitOpen(keypad);
		foreach (char digit in "2469")
		{
			keypad.NumberClick(digit.ToString());
		}
		keypad.OnYes();
		// The first entry is refused, seen as the keypad staying open; after Erase and one more
		// digit the entry is accepted and the callback gives true.
		Assert.True(keypad.IsOpen);
		keypad.Erase();
		keypad.NumberClick("8");
		keypad.OnYes();
		Assert.True(EnginePlayer.RunUntil(() => unlocked.HasValue, 120));
		Assert.True(unlocked.Value);

		MechanicalLockWindow dials = BaseWindowSingleton<MechanicalLockWindow>.Instance;
		bool? opened = null;
		dials.Show("42", o => opened = o);
		WaitOpen(dials);
		CombinationItem[] digits = dials.GetComponentsInChildren<CombinationItem>();
		digits[0].Value = 4;
		EnginePlayer.Step();
		dials.OnYes();
		// Dial 0 at 4 alone is refused without calling back; dial 0 at 2 and dial 1 at 4 open the
		// code "42", its last digit on the first dial.
		Assert.Null(opened);
		digits[0].Value = 2;
		digits[1].Value = 4;
		EnginePlayer.Step();
		dials.OnYes();
		Assert.True(EnginePlayer.RunUntil(() => opened.HasValue, 120));
		Assert.True(opened.Value);

		// Interact is run on the switch's cell, found through the grid, not on the cop.
		Run(Find(cop.GetActions(battle.grid.GetCellBy2DCoords(SmallLevel.Switch.x, SmallLevel.Switch.y)), TacticsActions.Interact));
		Assert.True(vault.Data.ObjectToTurnOn.activeSelf);
		Assert.Equal(1, vault.NumUsed);
		// The object is turned on once: NumUsed is 1 and Interact is then unavailable.
		Assert.False(Find(cop.GetActions(cop), TacticsActions.Interact).IsAvailable);
	}

	// A vault behind a mechanical lock, opened through its pin: each dial turns a step a press, the next press taken
	// once its turn has ended, until the dials show the code (its last digit on the first dial).
	[Fact]
	public void AMechanicalLockIsOpenedByTurningItsDialsStepByStepToTheCode()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = CopOf(battle, 0);
		TacticsSwitch vault = battle.Battleground.GetSwitchOnCell(SmallLevel.Switch.x, SmallLevel.Switch.y);
		// A mechanical lock makes the pin lead to the dial window instead of the keypad.
		vault.Data.IsElectronicLock = false;
		cop.TeleportToNewCell(SmallLevel.Switch.x, SmallLevel.Switch.y);
		battle.Battleground.UpdateAllRoofs();
		battle.InputManager.InteractiveObjects.UpdateForCop(cop, true);
		TacticsObjectPin pin = battle.TacticsUI.ObjectPinManager.GetPinNear(vault.PinPosition);
		pin.MouseEntered();
		Assert.True(EnginePlayer.RunUntil(() => pin.IsOpen, 120));
		EnginePlayer.Step(30);
		pin.ButtonClicked(0);

		MechanicalLockWindow dials = BaseWindowSingleton<MechanicalLockWindow>.Instance;
		WaitOpen(dials);
		CombinationItem[] digits = dials.GetComponentsInChildren<CombinationItem>();
		for (int i = 0; i < digits.Length; i++)
		{
			// Worked: for two dials and a code "42", dial 0 wants '2' and dial 1 wants '4';
			// subtracting '0' turns the character into its digit.
			int wanted = SmallLevel.SwitchPassword[digits.Length - 1 - i] - '0';
			while (digits[i].Value != wanted)
			{
				Assert.True(EnginePlayer.RunUntil(() => digits[i].CanAcceptInput, 60));
				// Up for digits below 5, down otherwise; the loop ends only when the dial shows
				// the wanted digit.
				if (wanted < 5) digits[i].UpPressed(); else digits[i].DownPressed();
			}
		}
		EnginePlayer.Step();
		dials.OnYes();
		// Only the object turning on shows that the lock opened.
		Assert.True(EnginePlayer.RunUntil(() => vault.Data.ObjectToTurnOn.activeSelf, 900));
	}

	[Fact]
	public void TwoAdjacentCopsTradeAnItemInTheTradeWindow()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Cop other = CopOf(battle, 1);
		// The baton is held as its item instance, so the checks follow that very object across the
		// trade.
		TacticsItem baton = cop.Items.GetItem(TacticsItems.Baton);
		bool done = false;
		Find(cop.GetActions(cop), TacticsActions.Trade).Execute(() => done = true);
		// The first trade explains itself once.
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TutorialWithIconWindow>.AnyIsOpen && BaseWindowSingleton<TutorialWithIconWindow>.Instance.CompletelyOpen, 300));
		BaseWindowSingleton<TutorialWithIconWindow>.Instance.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => battle.InputManager.IsChoosingTradingArea, 300));
		Pick(battle, "FinishSelecingTradingCell", other.GridX, other.GridY);

		TacticsTradeWindow trade = BaseWindowSingleton<TacticsTradeWindow>.Instance;
		WaitOpen(trade);
		// Items1 holds the acting cop's slots and Items2 the other's; the cops' items themselves
		// are checked only after OnYes and the callback.
		trade.Items1.Find(slot => slot.Item == baton).OnClick();
		Assert.Same(baton, trade.Items2.Find(slot => slot.Item == baton)?.Item);
		trade.OnYes();
		Assert.True(EnginePlayer.RunUntil(() => done, 900));
		Assert.False(cop.Items.Contains(TacticsItems.Baton));
		Assert.True(other.Items.Contains(TacticsItems.Baton));
	}

	// The trade window that the cop opens with the other, after the first trade's explanation.
	private static TacticsTradeWindow OpenTrade(Battle battle, Cop cop, Cop other)
	{
		// The callback is ignored, and the tutorial is expected again, so this suits only a battle
		// with no trade yet.
		Find(cop.GetActions(cop), TacticsActions.Trade).Execute(() => { });
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TutorialWithIconWindow>.AnyIsOpen && BaseWindowSingleton<TutorialWithIconWindow>.Instance.CompletelyOpen, 300));
		BaseWindowSingleton<TutorialWithIconWindow>.Instance.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => battle.InputManager.IsChoosingTradingArea, 300));
		Pick(battle, "FinishSelecingTradingCell", other.GridX, other.GridY);
		TacticsTradeWindow trade = BaseWindowSingleton<TacticsTradeWindow>.Instance;
		WaitOpen(trade);
		return trade;
	}

	// The drop of a dragged slot's item onto another slot.
	private static void Drop(TacticsTradeItem dragged, TacticsTradeItem target) =>
		typeof(TacticsTradeItem).GetMethod("OnDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dragged, new object[] { target.gameObject });

	[Fact]
	public void AnItemDroppedOnTheOtherCopsGunInTheTradeWindowIsRefused()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Cop other = CopOf(battle, 1);
		TacticsItem baton = cop.Items.GetItem(TacticsItems.Baton);
		TacticsTradeWindow trade = OpenTrade(battle, cop, other);
		// Reads the window's private SmallWeapon2 slot by reflection; it holds the other cop's
		// gun.
		TacticsTradeItem gun = MapTests.Field<TacticsTradeItem>(trade, "SmallWeapon2");
		TacticsItem otherGun = gun.Item;
		Assert.NotNull(otherGun);
		Drop(trade.Items1.Find(slot => slot.Item == baton), gun);
		Assert.Contains(baton, cop.Items);
		Assert.Contains(otherGun, other.Items);
	}

	[Fact]
	public void AnItemDroppedOnAnotherItemOfTheSameCopInTheTradeWindowStaysWithHim()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		Cop other = CopOf(battle, 1);
		cop.Items.Add(TacticsItems.Taser);
		TacticsItem baton = cop.Items.GetItem(TacticsItems.Baton);
		int copItems = cop.Items.Count, otherItems = other.Items.Count;
		TacticsTradeWindow trade = OpenTrade(battle, cop, other);
		// Empty slots have a null Item, so that is checked before the item kind is compared.
		Drop(trade.Items1.Find(slot => slot.Item == baton), trade.Items1.Find(slot => slot.Item != null && slot.Item.Item == TacticsItems.Taser));
		// Unchanged counts on both sides show that nothing moved and nothing was duplicated.
		Assert.Equal(copItems, cop.Items.Count);
		Assert.Equal(otherItems, other.Items.Count);
		Assert.Contains(baton, cop.Items);
	}

	[Fact]
	public void ACopDefusesTheBombItStandsOnAndSavesTheHostageNextToIt()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		TacticsBomb bomb = battle.Battleground.GetBomb(SmallLevel.Bomb.x, SmallLevel.Bomb.y);
		// DiffuseBomb is offered only on the bomb's cell.
		Assert.False(Find(cop.GetActions(cop), TacticsActions.DiffuseBomb).IsAvailable);
		cop.TeleportToNewCell(SmallLevel.Bomb.x, SmallLevel.Bomb.y);
		Run(Find(cop.GetActions(cop), TacticsActions.DiffuseBomb));
		Assert.True(bomb.IsDefused);
		Assert.False(Find(cop.GetActions(cop), TacticsActions.DiffuseBomb).IsAvailable);

		Hostage hostage = (Hostage)battle.Battleground.GetObjectInCell(SmallLevel.Hostage.x, SmallLevel.Hostage.y);
		cop.TeleportToNewCell(SmallLevel.Hostage.x - 1, SmallLevel.Hostage.y);
		// As its pin does: the action found for the hostage's cell, aimed at the hostage.
		TacticsAction save = Find(cop.GetActions(hostage.Cell), TacticsActions.SaveHostage);
		save.SetTarget(hostage);
		Run(save);
		Assert.True(hostage.IsSaved);
		// The hostage's object is deactivated some steps after the save, not at once.
		Assert.True(EnginePlayer.RunUntil(() => !hostage.gameObject.activeInHierarchy, 300));
	}

	[Fact]
	public void LootIsCollectedFromTheCellNextToIt()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		CellData drawer = battle.grid.GetCellBy2DCoords(SmallLevel.Loot.x, SmallLevel.Loot.y);
		// From the cop's start the loot is listed but inactive; from the cell at y − 1 it is
		// enabled.
		Assert.False(Find(cop.GetActions(drawer), TacticsActions.CollectLoot).IsActive);
		cop.TeleportToNewCell(SmallLevel.Loot.x, SmallLevel.Loot.y - 1);
		TacticsAction collect = Find(cop.GetActions(drawer), TacticsActions.CollectLoot);
		Assert.True(collect.IsEnabled);
		Run(collect);
		TacticsLootable lootable = battle.Battleground.GetLootableOnCell(drawer.PositionX, drawer.PositionY);
		Assert.True(lootable.IsLooted);
		Assert.Contains("Watch", battle.PhaseController.PlayerPhase.CollectedLoot);
		Assert.True(cop.Items.Contains(TacticsItems.LockPick));
		Assert.False(lootable.Data.LootableObject.activeSelf);
		Assert.False(Find(cop.GetActions(drawer), TacticsActions.CollectLoot).IsAvailable);
	}

	[Fact]
	public void ALockedDoorIsPickedThroughItsPinWithTheLockPickUsedUp()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		battle.StartData.GetDoorDataForEdge(SmallLevel.DoorEdge).IsLocked = true;
		cop.TeleportToNewCell(SmallLevel.Door.x, SmallLevel.Door.y - 1);
		battle.PhaseController.PlayerPhase.SelectUnit(cop);
		TacticsObjectPin Pin()
		{
			battle.InputManager.InteractiveObjects.UpdateForCop(cop, true);
			return battle.TacticsUI.ObjectPinManager.GetPinNear(battle.grid.GetEdgeByIndex(SmallLevel.DoorEdge).GetWorldPosition3D());
		}
		// Reads the pin's private Buttons array; button 0, the lock pick, is interactable only
		// while the cop holds one.
		bool Pickable(TacticsObjectPin pin) => ((UnityEngine.UI.Button[])typeof(TacticsObjectPin).GetField("Buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pin))[0].interactable;

		Assert.False(Pickable(Pin()));
		cop.Items.Add(TacticsItems.LockPick);
		// Pin is fetched again after the lock pick is added, since each call refreshes the
		// interactive objects for the cop's current items.
		TacticsObjectPin pin = Pin();
		Assert.True(Pickable(pin));
		// The pointer on the pin fills it until it opens; its first button picks the lock.
		pin.MouseEntered();
		Assert.True(EnginePlayer.RunUntil(() => pin.IsOpen, 120));
		EnginePlayer.Step(30);
		Assert.True(pin.IsOpen && pin.HasFocus);
		pin.ButtonClicked(0);
		// The wait also needs the cop to have finished acting, so the lock pick check sees the
		// action's end.
		Assert.True(EnginePlayer.RunUntil(() => !battle.grid.IsClosedDoorOrWindow(SmallLevel.DoorEdge) && !cop.IsExecutingAction, 900));
		Assert.False(cop.Items.Contains(TacticsItems.LockPick));
	}

	[Fact]
	public void ACopNextToTheCarTrunkUncoversTheCivilianInItAndAMedkitHealsAnother()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		CellData cell = battle.grid.GetCellBy2DCoords(SmallLevel.CoveredCivilian.x, SmallLevel.CoveredCivilian.y);
		Civilian civilian = (Civilian)battle.Battleground.GetObjectInCell(cell.PositionX, cell.PositionY);
		Assert.True(civilian.IsCovered);
		// As the trunk's pin finds it: the action of its class, not of its type.
		TacticsAction Uncover() => cop.GetActions(cell).Find(a => a is UncoverCivilianAction);
		Assert.False(Uncover().IsActive);
		// From the cell at x + 1 the trunk is in reach.
		cop.TeleportToNewCell(cell.PositionX + 1, cell.PositionY);
		Assert.True(Uncover().IsActive);
		Run(Uncover());
		Assert.False(civilian.IsCovered);
		Assert.True(civilian.CoverObject.GetComponent<Animator>().GetBool(Animator.StringToHash("IsOpen")));
		Assert.True(civilian.CanBePickedUp);

		Cop medic = CopOf(battle, 1);
		// as gives null for another type; the medic acts on SmallLevel.Civilian, expected to be
		// that civilian's cell.
		Civilian injured = battle.Battleground.Civilians[0] as Civilian;
		medic.Items.Add(TacticsItems.MedKitBig);
		medic.TeleportToNewCell(SmallLevel.Civilian.x - 1, SmallLevel.Civilian.y);
		Run(Find(medic.GetActions(battle.grid.GetCellBy2DCoords(SmallLevel.Civilian.x, SmallLevel.Civilian.y)), TacticsActions.HealCivilian));
		Assert.True(injured.IsHealed);
		Assert.False(medic.Items.Contains(TacticsItems.MedKitBig));
	}

	[Fact]
	public void ACopMovingOverATripwireRaisesTheAlarmAndOneSteppingOnATrapIsStoppedWithAnInjuredLeg()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		Cop cop = CopOf(battle, 0);
		// The edge that SouthEdge gives for the cell at y + 1 is tripwired; the move from y to y +
		// 2 crosses it.
		battle.grid.EdgesTripwired[SmallLevel.SouthEdge(cop.GridX, cop.GridY + 1)] = true;
		Assert.False(battle.PhaseController.AlarmIsRaised);
		SmallLevel.MoveCopTo(battle, cop, cop.GridX, cop.GridY + 2);
		Assert.True(battle.PhaseController.AlarmIsRaised);

		Cop other = CopOf(battle, 1);
		other.TeleportToNewCell(SmallLevel.Trap.x, SmallLevel.Trap.y - 1);
		SmallLevel.MoveCopTo(battle, other, SmallLevel.Trap.x, SmallLevel.Trap.y + 1);
		// Ordered past the trap, from y − 1 to y + 1, the cop is stopped on the trap's cell.
		Assert.Equal(SmallLevel.Trap, new Vector2Int(other.GridX, other.GridY));
		Assert.Equal(InjuryBodyParts.Leg, other.Injury);
		Assert.False(battle.Battleground.Traps[0].IsActive);
	}
}
