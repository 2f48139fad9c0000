/*
 * Tests the city map and its windows. The game state is built directly through GameManager, and
 * then the test goes through arriving on the map, briefings, the shop, cop equipment and the
 * debriefing, stepping frames until each window opens or closes. PlayUntil starts a normal new
 * game with every tutorial marked seen and finishes the given missions through TacticsState, and
 * ArriveOnMap then loads the map scene. The shared helpers wait for a singleton window to be fully
 * open or fully closed, read TextMeshPro text from named children, and reach private fields and
 * methods by reflection. Text is also used by the horde test. A few tests check item, price and
 * level rules on plain objects, without loading a scene.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The city map between missions, from its arrival on, through the game's own windows.
public class MapTests : GameTest
{
	/// <summary>
	/// The active scene's name, read again on every evaluation.
	/// </summary>
	static string Scene => SceneManager.GetActiveScene().name;

	/// <summary>
	/// Found again on each use, so it sees the map after every scene load; it is null until the map
	/// scene is up.
	/// </summary>
	internal static RiptonMap Map => Object.FindObjectOfType<RiptonMap>();

	// A normal game with the tutorials seen, whose given missions were finished as the map finishes them.
	static void PlayUntil(params RiptonMapLocations[] completed)
	{
		EnginePlayer.LoadScene(0);
		Assert.True(Wait(() => Scene == "MainMenu"));
		// Every bool property of TutorialSettings is set to true; properties of other types are
		// left as they are.
		foreach (var tutorial in typeof(TutorialSettings).GetProperties().Where(p => p.PropertyType == typeof(bool)))
		{
			tutorial.SetValue(GameSettings.Current.Tutorial, true);
		}
		GameManager.NewGame(GameDifficulties.Normal);
		GameManager.State.Messasge.ShopMessageShown = true;
		Finish(completed);
	}

	static void Finish(params RiptonMapLocations[] missions)
	{
		foreach (RiptonMapLocations mission in missions)
		{
			// Missions are initialized and finished in the order given, the same way the map
			// finishes a mission, so the completed list and the day advance as they would in play.
			GameManager.State.Tactics.InitializeMission(mission);
			GameManager.State.Tactics.FinishTheMission();
		}
	}

	// Loads the map and runs until its start has shown the first window, or has taken the focus.
	static void ArriveOnMap()
	{
		GameLevelManager.LoadLevel("RiptonMap");
		// Holds when the map already has the focus or when any window has fully opened on arrival;
		// Wait allows up to 3000 frames.
		Assert.True(Wait(() => Scene == "RiptonMap" && Map != null && (Map.HasFocus || Object.FindObjectsOfType<BaseWindow>().Any(w => w.CompletelyOpen))));
	}

	internal static T OpenWindow<T>() where T : BaseWindowSingleton<T>
	{
		// Both checks are needed: AnyIsOpen alone would also accept an instance that is still
		// animating in. Up to 300 frames.
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<T>.AnyIsOpen && BaseWindowSingleton<T>.Instance.CompletelyOpen, 300));
		return BaseWindowSingleton<T>.Instance;
	}

	internal static void CloseWindow(BaseWindow window)
	{
		window.Close();
		// Waits for the closing animation to end, so a following OpenWindow does not find this
		// window still closing.
		Assert.True(EnginePlayer.RunUntil(() => window.CompletelyClosed, 60));
	}

	internal static string Localized(string id)
	{
		string text = TextDatabase.Localize(id);
		// An empty result fails here, so a missing text id cannot make two empty strings compare
		// equal.
		Assert.NotEqual("", text);
		return text;
	}

	/// <summary>
	/// child is a Find path, so a path such as "InfoPanel/Name" reaches deeper children.
	/// </summary>
	internal static string Text(Component owner, string child) => owner.transform.Find(child).GetComponent<TextMeshProUGUI>().text;

	// The message with a cop's portrait that the map shows, closed.
	static string CopMessage(out string surname)
	{
		// The window is closed before returning, so the next cop message can open after it.
		MessageWithPortraitWindow window = OpenWindow<MessageWithPortraitWindow>();
		string text = Text(window, "Text");
		surname = Text(window, "Name");
		CloseWindow(window);
		return text;
	}

	[Fact]
	public void ArrivingAfterTheRailwaysShowsTheNextLocationsTheirPathsTheStreetCredAndTheDispatchMessage()
	{
		PlayUntil(RiptonMapLocations.Bank, RiptonMapLocations.Railways);
		GameManager.State.StreetCred = -2;
		ArriveOnMap();

		DispatchMessageWindow dispatch = OpenWindow<DispatchMessageWindow>();
		Assert.Equal(Localized("AfterRailwayStation_DispatchMessageOnMainMap"), Text(dispatch, "Message"));
		RiptonMapPin[] pins = Map.GetComponentsInChildren<RiptonMapPin>(true);
		RiptonMapPin Pin(RiptonMapLocations location) => pins.Single(pin => pin.Location == location);
		// Finished locations keep their pins, but the buttons are not interactable. Estate and
		// PhotoStudio are shown and clickable, and BigRift stays hidden.
		Assert.All(new[] { RiptonMapLocations.Bank, RiptonMapLocations.Railways }, done => Assert.False(Pin(done).Button.interactable));
		Assert.All(new[] { RiptonMapLocations.Estate, RiptonMapLocations.PhotoStudio }, next => Assert.True(Pin(next).gameObject.activeSelf && Pin(next).Button.interactable));
		Assert.False(Pin(RiptonMapLocations.BigRift).gameObject.activeSelf);
		var paths = Field<MapPath[]>(Map, "Paths");
		// Active paths are counted by their first location and sorted: Bank once and Railways
		// twice, so three paths show.
		Assert.Equal(new[] { RiptonMapLocations.Bank, RiptonMapLocations.Railways, RiptonMapLocations.Railways }, paths.Where(path => path.Path.activeSelf).Select(path => path.Location1).OrderBy(l => l));
		Assert.Equal("-2", Text(Map, "Respect"));

		CloseWindow(dispatch);
		Assert.True(EnginePlayer.RunUntil(() => Map.HasFocus, 60));
		// A positive value gets a sign: 3 shows as "+3" after one frame, just as -2 showed as
		// "-2".
		GameManager.State.StreetCred = 3;
		EnginePlayer.Step();
		Assert.Equal("+3", Text(Map, "Respect"));
	}

	/// <summary>
	/// copsAfter is the roster size expected after arrival. The number of cop messages is its
	/// distance from the starting count; for example, a start of 8 and an end of 6 means two
	/// messages.
	/// </summary>
	[Theory]
	[InlineData(1, 10, "HighStreetCred_CopComesMessage")]
	[InlineData(-6, 7, "LowStreetCred_CopLeavesMessage")]
	[InlineData(-9, 6, "LowStreetCred_CopLeavesMessage")]
	public void StreetCredHiresCopsUpToTheMaximumOrSendsOneOrTwoAway(int streetCred, int copsAfter, string messageId)
	{
		PlayUntil(RiptonMapLocations.Bank);
		GameManager.State.StreetCred = streetCred;
		EmployeeCollection roster = GameManager.State.Employees;
		string[] before = roster.Employees.Select(cop => cop.Id).ToArray();
		ArriveOnMap();

		// Each hire or departure shows one portrait message with the given text and a non-empty
		// surname, closed before the next one.
		int changed = System.Math.Abs(copsAfter - before.Length);
		for (int i = 0; i < changed; i++)
		{
			Assert.Equal(Localized(messageId), CopMessage(out string surname));
			Assert.NotEqual("", surname);
		}
		// Waiting for the next window makes sure every cop message has been shown before the
		// roster is checked.
		OpenWindow<TacticsMessageWithPictureWindow>();

		Assert.Equal(copsAfter, roster.Count);
		// The roster must hold no cop id twice.
		Assert.Equal(roster.Count, roster.Employees.Select(cop => cop.Id).Distinct().Count());
		if (streetCred > 0)
		{
			// Every newly hired cop must come from the Replacement preset; with low street cred,
			// the cops missing from the roster must be exactly the left employee ids.
			Assert.All(roster.Employees.Select(cop => cop.Id).Except(before), id => Assert.Equal(EmployeePresets.Replacement, EmployeeDatabase.Instance[id].Preset));
		}
		else
		{
			Assert.Equal(before.Except(roster.Employees.Select(cop => cop.Id)).OrderBy(id => id), roster.LeftEmployeesIds.OrderBy(id => id));
		}
	}

	// With one cop left, the high street cred hires as many cops as the replacements hold, fewer than the open slots.
	[Fact]
	public void StreetCredHiresNoMoreCopsThanTheReplacementsHold()
	{
		PlayUntil(RiptonMapLocations.Bank);
		GameManager.State.StreetCred = 1;
		EmployeeCollection roster = GameManager.State.Employees;
		// Only the first cop is kept.
		roster.Employees.RemoveRange(1, roster.Count - 1);
		var replacements = new System.Collections.Generic.List<EmployeeData>();
		EmployeeDatabase.Instance.GetCopsForPreset(EmployeePresets.Replacement, replacements);
		// Replacements that equal the remaining cop are not counted, and each of the others gives
		// one hire message.
		int hired = replacements.Count(cop => cop.Id != roster.Employees[0].Id);
		ArriveOnMap();

		for (int i = 0; i < hired; i++)
		{
			Assert.Equal(Localized("HighStreetCred_CopComesMessage"), CopMessage(out _));
		}
		OpenWindow<TacticsMessageWithPictureWindow>();
		Assert.Equal(1 + hired, roster.Count);
	}

	[Fact]
	public void TwoCopsAreKidnappedAfterTheEstateAndOneIsRescuedAtTheAirport()
	{
		PlayUntil(RiptonMapLocations.Bank, RiptonMapLocations.Railways, RiptonMapLocations.Estate);
		GameManager.State.StreetCred = 0;
		EmployeeCollection roster = GameManager.State.Employees;
		ArriveOnMap();

		TacticsMessageWithPictureWindow abduction = OpenWindow<TacticsMessageWithPictureWindow>();
		Assert.Equal(Localized("AbductionTitle"), Text(abduction, "Title"));
		// Right after the abduction window, two cops are kidnapped and the roster count is six.
		Assert.Equal(2, roster.KidnappedEmployees.Count);
		Assert.Equal(6, roster.Count);
		Employee[] kidnapped = roster.KidnappedEmployees.ToArray();
		abduction.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => Map.HasFocus, 300));

		// BigRift and Airport are finished without visiting the map in between. Arriving then
		// brings back the first kidnapped cop, tired, and opens a window titled with the second
		// cop's full name.
		Finish(RiptonMapLocations.BigRift, RiptonMapLocations.Airport);
		ArriveOnMap();
		Assert.Equal(Localized("RescuedCopMessage"), CopMessage(out string rescued));
		Assert.Equal(kidnapped[0].Surname, rescued);
		TacticsMessageWithPictureWindow death = OpenWindow<TacticsMessageWithPictureWindow>();
		Assert.Equal(kidnapped[1].FullName, Text(death, "Title"));
		death.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => Map.HasFocus, 300));

		Assert.Empty(roster.KidnappedEmployees);
		Assert.Contains(kidnapped[0], roster.Employees);
		Assert.True(kidnapped[0].Stats.IsTired);
		Assert.Contains(kidnapped[1].Id, roster.DeadEmployeesIds);
		Assert.False(roster.Contains("COP9999"));
	}

	// On the map after the Railways with nothing to tell, as the player finds it.
	internal static RiptonMap MapAfterTheRailways()
	{
		PlayUntil(RiptonMapLocations.Bank, RiptonMapLocations.Railways);
		// Street cred 0 and the sniper flag are set before arriving; the dispatch window is then
		// the one to close before the map takes the focus.
		GameManager.State.StreetCred = 0;
		GameManager.State.Messasge.NewSniperMessage = true;
		ArriveOnMap();
		CloseWindow(OpenWindow<DispatchMessageWindow>());
		Assert.True(EnginePlayer.RunUntil(() => Map.HasFocus, 60));
		return Map;
	}

	// Clicks the location's pin and proceeds in the location window.
	internal static void OpenBriefing(RiptonMapLocations location)
	{
		// Only active pins are searched, and exactly one must match the location. The location
		// window's title must be the mission's location text.
		Map.GetComponentsInChildren<RiptonMapPin>().Single(pin => pin.Location == location).OnClick();
		MapLocationWindow window = OpenWindow<MapLocationWindow>();
		Assert.Equal(MissionDatabase.Instance[location].LocationText, Text(window, "Title"));
		window.Proceed();
	}

	// Opens the location's briefing and closes the objectives it shows.
	internal static BriefingScreen Brief(RiptonMapLocations location)
	{
		OpenBriefing(location);
		BriefingObjectivesWindow objectives = OpenWindow<BriefingObjectivesWindow>();
		// The objectives window's location text id is the location's name plus "_LOCATION", for
		// example "Estate_LOCATION".
		Assert.Equal(Localized(location + "_LOCATION"), Text(objectives, "Location"));
		CloseWindow(objectives);
		return BaseWindowSingleton<BriefingScreen>.Instance;
	}

	/// <summary>
	/// Calls the handler directly with a left-button event on the current EventSystem, without any
	/// raycast. A target that is not an IPointerClickHandler makes the cast throw.
	/// </summary>
	static void Click(Component target) =>
		((UnityEngine.EventSystems.IPointerClickHandler)target).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });

	/// <summary>
	/// Only cards holding an employee, in hierarchy order, so index 0 is the first cop card shown.
	/// </summary>
	internal static ResourceCard[] CopCards => OverlayCardList.Instance.GetComponentsInChildren<ResourceCard>().Where(card => card.EmployeeCard.Employee != null).ToArray();

	[Fact]
	public void APinBriefsItsMissionWithTheObjectivesAndThePhotoStudioChoiceSetsTheStreetCredAndTheReward()
	{
		MapAfterTheRailways();
		BriefingScreen briefing = Brief(RiptonMapLocations.PhotoStudio);

		Assert.True(briefing.IsOpen);
		Assert.Equal(MissionDatabase.Instance[RiptonMapLocations.PhotoStudio].Title, Text(briefing, "Title"));
		Assert.Equal("PhotoStudio", GameManager.State.Tactics.Id);
		Assert.Equal(new[] { ObjectiveTypes.Main1 }, GameManager.State.Tactics.Objectives.Select(objective => objective.Objective));
		PhotoStudioChoiceWindow choice = OpenWindow<PhotoStudioChoiceWindow>();
		// The $1,800 reward is formatted into the first choice's text.
		Assert.Equal(string.Format(Localized("PhotoStudioHelpForMoney"), "$1,800"), Text(choice, "Choice1Text"));
		// Choice 1 sets the mission's street cred to -2 and its money reward to 1800. Once the
		// briefing has the focus again, it shows "0/3" slots.
		choice.OnChoice(1);
		Assert.Equal(-2, GameManager.State.Tactics.StreetCred);
		Assert.Equal(1800, GameManager.State.Tactics.MoneyReward);
		Assert.True(EnginePlayer.RunUntil(() => briefing.HasFocus, 60));
		Assert.Equal("0/3", Text(briefing, "SlotsAvailable"));
	}

	[Fact]
	public void CopsAndAnAcceptedContractGoToTheMissionAfterTheUnequippedCopsAreConfirmed()
	{
		MapAfterTheRailways();
		BriefingScreen briefing = Brief(RiptonMapLocations.Estate);
		Assert.Equal(new[] { ObjectiveTypes.Main1, ObjectiveTypes.Main2 }, GameManager.State.Tactics.Objectives.Select(objective => objective.Objective));
		ResourceCard[] cards = CopCards;
		Employee first = cards[0].EmployeeCard.Employee, second = cards[1].EmployeeCard.Employee, third = cards[2].EmployeeCard.Employee;
		// Left clicks add cops in click order, and each one fills a slot: two clicks give "2/4".
		Click(cards[0]);
		Click(cards[1]);
		Assert.Equal(new[] { first, second }, GameManager.State.Tactics.Cops);
		Assert.Equal("2/4", Text(briefing, "SlotsAvailable"));

		// The second BriefingContract in the hierarchy is Contract2. Its window lists the reward
		// text, "$200" and body armor.
		BriefingContract contract = briefing.GetComponentsInChildren<BriefingContract>()[1];
		contract.OnClick();
		BriefingContractWindow window = OpenWindow<BriefingContractWindow>();
		Assert.Equal(new[] { Localized("Estate_REWARD2"), "$200", TacticsItems.BodyArmor.GetName() }, window.transform.Find("RewardRoot").GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(text => text.text));
		window.Accept();
		Assert.True(EnginePlayer.RunUntil(() => window.CompletelyClosed, 60));
		Assert.True(GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract2));
		// Dropping the third card on the accepted contract puts that cop in the Contract2 group.
		// CopSlots counts within each group: the first two take default slots 0 and 1, and the
		// third takes slot 0 of the contract.
		var drop = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerDrag = cards[2].gameObject };
		((UnityEngine.EventSystems.IDropHandler)contract).OnDrop(drop);
		Assert.Equal(new[] { first, second, third }, GameManager.State.Tactics.Cops);
		Assert.Equal(new[] { Contracts.Default, Contracts.Default, Contracts.Contract2 }, GameManager.State.Tactics.CopGroups);
		Assert.Equal(new[] { 0, 1, 0 }, GameManager.State.Tactics.CopSlots);

		// Clearing the second cop's items makes that cop the only card in the unequipped window.
		second.Items.Clear();
		briefing.Proceed();
		UnequippedCopsWindow unequipped = OpenWindow<UnequippedCopsWindow>();
		Assert.Equal(second.FullName, unequipped.GetComponentsInChildren<EmployeeCard>().Single(card => card.Employee != null).Employee.FullName);
		TacticsState launched = null;
		// ??= keeps the TacticsState seen at the first scene load that follows.
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => launched ??= GameManager.State.Tactics;
		SceneManager.sceneLoaded += onLoaded;
		unequipped.Accept();
		bool reached = Wait(() => launched != null);
		// The handler is removed before any assertion, so a failed assertion does not leave it
		// subscribed.
		SceneManager.sceneLoaded -= onLoaded;

		Assert.True(reached);
		Assert.Equal("Estate", Scene);
		Assert.Equal(new[] { first, second, third }, launched.Cops);
		Assert.Equal(ObjectiveTypes.Contract2, launched.Objectives.Last().Objective);
		Assert.Equal(GameManager.State.SavePoints + 3 + 2, launched.SavePoints);
	}

	// Right-clicks the cop's card, as the player opens the cop's equipment.
	internal static CopDetailedInfoWindow OpenCop(ResourceCard card)
	{
		((UnityEngine.EventSystems.IPointerClickHandler)card).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right });
		return OpenWindow<CopDetailedInfoWindow>();
	}

	/// <summary>
	/// Returns the first visible, non-empty storage button for the item and owner; a null owner
	/// picks buttons that have no owner.
	/// </summary>
	static StorageItemButton Stored(CopDetailedInfoWindow window, TacticsItems item, Employee owner = null) =>
		window.GetComponentsInChildren<StorageItemButton>().First(button => button.Visible && !button.IsEmpty && button.Item.Item == item && button.Owner == owner);

	[Fact]
	public void TheCopWindowEquipsFromTheStorageLoadingAndFittingTheGunAndAsksBeforeTakingAnotherCopsItem()
	{
		MapAfterTheRailways();
		Brief(RiptonMapLocations.Estate);
		GameManager.State.Inventory.Items.AddRange(new[] { TacticsItems.Glock, TacticsItems.GlockClip, TacticsItems.GlockClip, TacticsItems.GlockClip, TacticsItems.Silencer });
		CopDetailedInfoWindow window = OpenCop(CopCards[0]);
		Employee cop = window.Cop, other = CopCards[1].EmployeeCard.Employee;
		// After Reset the cop holds nothing, and all three clips are in storage as one button with
		// a count of 3.
		window.Reset();
		Assert.Empty(cop.Items);
		Assert.Equal(3, Stored(window, TacticsItems.GlockClip).Count);

		// Order matters: the gun first, then one clip loads it with 9 bullets, the silencer
		// attaches, and the other two clips share one slot with a count of 2.
		foreach (TacticsItems item in new[] { TacticsItems.Glock, TacticsItems.GlockClip, TacticsItems.Silencer, TacticsItems.GlockClip, TacticsItems.GlockClip })
		{
			Stored(window, item).OnClick();
		}
		TacticsItem glock = cop.Items[0];
		Assert.Equal((TacticsItems.Glock, 9, TacticsItems.Silencer), (glock.Item, glock.Bullets, glock.Attachment));
		Assert.Equal(2, cop.Items.GetItemCount(TacticsItems.GlockClip));
		Assert.Equal(1, cop.Items.GetItemSlotCount());
		Assert.Equal(2, window.GetComponentsInChildren<CopItemButton>().Single(cell => !cell.IsEmpty && cell.Item.Item == TacticsItems.GlockClip).Count);
		Assert.DoesNotContain(TacticsItems.Silencer, GameManager.State.Inventory.Items);

		// Clicking the gun's cell takes the attachment off and puts the silencer back in storage.
		window.transform.Find("InventoryPanel/GunOneCell").GetComponent<CopItemButton>().OnClick();
		Assert.Equal(TacticsItems.None, glock.Attachment);
		Assert.Contains(TacticsItems.Silencer, GameManager.State.Inventory.Items);
		Assert.True(Stored(window, TacticsItems.Silencer).Visible);

		TacticsItems taken = other.Items[0].Item;
		// Taking another cop's item first asks for confirmation naming that cop's surname. Yes
		// moves the item, and the other cop holds one item fewer.
		Stored(window, taken, other).OnClick();
		OtherCopItemConfirmationWindow confirmation = OpenWindow<OtherCopItemConfirmationWindow>();
		Assert.Equal(string.Format(Localized("InventoryItemRemovalMessage"), other.Surname), Text(confirmation, "Text"));
		int othersItems = other.Items.Count;
		confirmation.OnYes();
		Assert.True(EnginePlayer.RunUntil(() => confirmation.CompletelyClosed, 60));
		Assert.Contains(taken, cop.Items.Select(item => item.Item));
		Assert.Equal(othersItems - 1, other.Items.Count);
	}

	[Fact]
	public void TheCopWindowSwitchesToAnotherCopWhileTheStorageStillMovesAfterATakenItem()
	{
		MapAfterTheRailways();
		Brief(RiptonMapLocations.Estate);
		Employee other = CopCards[1].EmployeeCard.Employee;
		other.Items.Add(TacticsItems.MedKitBig);
		other.Items.Add(TacticsItems.MedKitBig);
		GameManager.State.Inventory.Items.Add(TacticsItems.MedKitBig);
		CopDetailedInfoWindow window = OpenCop(CopCards[0]);
		window.Reset();

		// Console.Error is captured while the storage moves after the click and the window
		// switches cops; no line may contain "Exception:".
		Assert.DoesNotContain("Exception:", LogOf(() =>
		{
			Stored(window, TacticsItems.MedKitBig).OnClick();
			// The navigation item is found by its private cop field.
			window.GetComponentsInChildren<InventoryNavigationItem>().First(item => Field<Employee>(item, "cop") == other).OnClick();
			EnginePlayer.Step(30);
		}));
		Assert.Same(other, window.Cop);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AnInjuredCopIsHealedWithAnotherCopsMedkitOrByTheVetForItsPrice(bool medkit)
	{
		MapAfterTheRailways();
		Brief(RiptonMapLocations.Estate);
		GameManager.State.Money = 100;
		Employee cop = CopCards[0].EmployeeCard.Employee, other = CopCards[1].EmployeeCard.Employee;
		cop.Injured = true;
		if (medkit)
		{
			other.Items.Add(TacticsItems.MedKitBig);
		}
		CopDetailedInfoWindow window = OpenCop(CopCards[0]);
		GameObject healButton = window.transform.Find("HealButton").gameObject;
		Assert.True(healButton.activeSelf);

		// With a medkit held by another cop, the window shows "1" and its button is usable;
		// without one, it shows "0" and the button is disabled.
		window.Heal();
		HealingWindow healing = OpenWindow<HealingWindow>();
		Assert.Equal(medkit ? "1" : "0", Text(healing, "MedKits"));
		Assert.Equal(medkit, healing.transform.Find("MedkitButton").GetComponent<Button>().interactable);
		// The vet button reads the localized label plus the formatted heal price in brackets.
		Assert.Equal(Localized("VetButton") + "(" + GameUtilities.FormatMoney(GameParametersDatabase.Instance.HealPrice) + ")", Text(healing, "VetButtonText"));
		if (medkit)
		{
			healing.UseMedkit();
		}
		else
		{
			healing.UseVet();
		}
		Assert.True(EnginePlayer.RunUntil(() => healing.CompletelyClosed, 60));

		Assert.False(cop.Injured);
		Assert.False(healButton.activeSelf);
		// Holds in both cases: the medkit was used up, or there never was one. Only the vet costs
		// money.
		Assert.False(other.Items.Contains(TacticsItems.MedKitBig));
		Assert.Equal(medkit ? 100 : 100 - GameParametersDatabase.Instance.HealPrice, GameManager.State.Money);
	}

	// A click on a list item, as its button calls it.
	internal static void Click(UIListItem item) => typeof(UIListItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, null);

	/// <summary>
	/// Reads a private instance field and casts it; a wrong name or a wrong type throws.
	/// </summary>
	internal static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

	internal static ShopItem[] Items(ShopPanel panel, string grid) => Field<TradeAnimatedGrid>(panel, grid).GetComponentsInChildren<ShopItem>();

	internal static ShopWindow OpenShop()
	{
		Map.ShowShop();
		ShopWindow shop = OpenWindow<ShopWindow>();
		// Ending the intro animation directly makes the shop usable without waiting for the
		// animation to finish.
		shop.OnIntroAnimationEnded();
		return shop;
	}

	[Fact]
	public void TheShopSellsTheStockOfTheDayAtTheStreetCredPriceRefusesWhatTheMoneyDoesNotCoverAndUnlocksItsAchievements()
	{
		MapAfterTheRailways();
		GameManager.State.StreetCred = 3;
		ShopBuyPanel buy = Field<ShopBuyPanel>(OpenShop(), "BuyPanel");

		ShopItem[] items = Items(buy, "ItemGrid");
		// The first grid item is the extra inventory, and the rest match the shop's stock in any
		// order.
		Assert.True(items[0].IsExtraInventory);
		Assert.Equal(GameManager.State.Shop.Items.OrderBy(item => item), items.Skip(1).Select(item => item.Item.Item).OrderBy(item => item));
		Assert.Contains(TacticsItems.GlockClip, GameManager.State.Shop.Items);
		ShopItem clip = items.First(item => item.Item?.Item == TacticsItems.GlockClip);
		// At street cred 3 the price is the base price times PriceCredPlus03 over 100, with
		// integer division.
		Assert.Equal(GameParametersDatabase.Instance.GlockClip * GameParametersDatabase.Instance.PriceCredPlus03 / 100, clip.Price);
		Assert.Equal(GameUtilities.FormatMoney(clip.Price), Text(clip, "PriceText"));
		Button shopButton = buy.transform.Find("ShopButton").GetComponent<Button>();

		// The money covers exactly one clip. Selecting a second item turns the total red and
		// disables the button, and a second click deselects it again.
		GameManager.State.Money = clip.Price;
		ShopItem other = items.Last(item => item != clip);
		Click(clip);
		Click(other);
		Assert.False(shopButton.interactable);
		Assert.Equal(Color.red, buy.transform.Find("TotalPriceText").GetComponent<TMPro.TextMeshProUGUI>().color);
		Click(other);
		Assert.True(shopButton.interactable);
		int stock = GameManager.State.Shop.Items.Count;
		// Buying spends all the money, appends the clip to the inventory and removes one item from
		// the stock.
		buy.DoTransaction();
		Assert.Equal(0, GameManager.State.Money);
		Assert.Equal(TacticsItems.GlockClip, GameManager.State.Inventory.Items.Last());
		Assert.Equal(stock - 1, GameManager.State.Shop.Items.Count);

		GameManager.State.Money = 1000;
		Click(items[0]);
		buy.DoTransaction();
		Assert.True(GameManager.State.Inventory.BoughtExtraInventory);
		// Extra inventory costs 85% of its price in integer arithmetic; for example, 500 would
		// cost 425. It unlocks DeepPockets.
		Assert.Equal(1000 - GameParametersDatabase.Instance.ExtraInventory * 85 / 100, GameManager.State.Money);
		Assert.True(Unlocked(Achievements.DeepPockets));
		Assert.False(Unlocked(Achievements.RainingMoney));
		// Buying every visible item at once unlocks RainingMoney.
		foreach (ShopItem item in items.Where(item => item.IsVisible))
		{
			Click(item);
		}
		buy.DoTransaction();
		Assert.True(Unlocked(Achievements.RainingMoney));
	}

	/// <summary>
	/// Baton prices by street cred: buying costs 50 at 0, falls to 25 at 10 and rises to 80 at -6.
	/// Selling equals the buy price at 6 and above, pays 37 at 0, and drops faster below zero, to
	/// 15 at -5 and 4 at -6.
	/// </summary>
	[Theory]
	[InlineData(10, 25, 25)]
	[InlineData(6, 35, 35)]
	[InlineData(0, 50, 37)]
	[InlineData(-5, 75, 15)]
	[InlineData(-6, 80, 4)]
	public void PricesFollowTheStreetCredAndSellingPaysLessTheLowerItIs(int streetCred, int buyPrice, int sellPrice)
	{
		// Needs only a new game state, with no scene loaded.
		GameManager.NewGame(GameDifficulties.Normal);
		GameManager.State.StreetCred = streetCred;
		Assert.Equal(buyPrice, TacticsItems.Baton.GetBuyPrice(streetCred));
		Assert.Equal(sellPrice, TacticsItems.Baton.GetSellPrice(streetCred));
	}

	[Theory]
	[InlineData(1, 76, 0)]
	[InlineData(2, 152, 1)]
	[InlineData(3, 0, -2)]
	public void SellingForTheThresholdOffersAShareThatMovesTheMoneyAndTheStreetCred(int choice, int shared, int streetCredChange)
	{
		MapAfterTheRailways();
		GameManager.State.StreetCred = 6;
		GameManager.State.Money = 0;
		GameManager.State.Inventory.Items.Clear();
		// At street cred 6 each item sells for 70% with integer division: the revolver 135 gives
		// 94, and six batons at 50 give 210, for a total of 304.
		GameManager.State.Inventory.Items.AddRange(new[] { TacticsItems.Revolver }.Concat(Enumerable.Repeat(TacticsItems.Baton, 6)));
		ShopWindow shop = OpenShop();
		shop.ShowSellPanel();
		ShopSellPanel sell = Field<ShopSellPanel>(shop, "SellPanel");
		foreach (ShopSellItem item in Items(sell, "ItemGrid").Cast<ShopSellItem>().Where(item => item.Owner == null))
		{
			Click(item);
		}
		Assert.Equal(135 * 70 / 100 + 6 * 50 * 70 / 100, sell.TotalPrice);
		sell.DoTransaction();
		Assert.Equal(304, GameManager.State.Money);
		Assert.Empty(GameManager.State.Inventory.Items);

		// Selling opens the share window for $304. Choice 1 gives away 76, a quarter, with no
		// change; choice 2 gives 152, a half, for +1; choice 3 keeps everything for -2.
		MoneyShareWindow share = OpenWindow<MoneyShareWindow>();
		Assert.Equal("$304", Text(share, "MoneyAmountText"));
		share.OnChoice(choice);
		Assert.Equal(304 - shared, GameManager.State.Money);
		Assert.Equal(streetCredChange, GameManager.State.MoneyShareStreetCredChange);
		// Only a nonzero change opens the street cred window, which closes without input within
		// 300 frames.
		if (streetCredChange != 0)
		{
			TacticsStreetCredWindow window = OpenWindow<TacticsStreetCredWindow>();
			Assert.True(EnginePlayer.RunUntil(() => window.CompletelyClosed, 300));
		}
		// The change is applied to the street cred, and the pending change goes back to 0.
		Assert.Equal(6 + streetCredChange, GameManager.State.StreetCred);
		Assert.Equal(0, GameManager.State.MoneyShareStreetCredChange);
	}

	[Fact]
	public void FinishingAMissionCompletesItAndBringsTheNextDayItsShopTiredCopsAndTheCollectedItems()
	{
		PlayUntil(RiptonMapLocations.Bank);
		GameState state = GameManager.State;
		Assert.Equal(1, state.Day);
		Assert.Equal(ShopDatabase.Instance.GetShopItemsForDay(1).Items, state.Shop.Items);
		Assert.NotEmpty(state.Inventory.Items);
		Employee sent = state.Employees[0], stayed = state.Employees[1];
		stayed.Stats.IsTired = true;
		TacticsState tactics = state.Tactics;
		// Works on TacticsState directly, without a scene: one cop is sent, with one save point
		// and a collected rifle.
		tactics.InitializeMission(RiptonMapLocations.Railways);
		tactics.AddCop(sent, Contracts.Default);
		tactics.StartMission();
		tactics.SavePoints = 1;
		tactics.CollectedItems.Add(TacticsItems.Rifle);

		tactics.FinishTheMission();

		Assert.Equal(new[] { RiptonMapLocations.Bank, RiptonMapLocations.Railways }, state.CompletedMissions);
		// Finishing moves the day to the Estate's calendar day, fills the shop for that day and
		// appends the rifle to the inventory.
		Assert.Equal(RiptonMapLocations.Estate.GetCalendarDay(), state.Day);
		Assert.True(state.Day > 1);
		Assert.Equal(state.Day, state.Shop.InitializedDay);
		Assert.Equal(TacticsItems.Rifle, state.Inventory.Items.Last());
		// The cop who went becomes tired, the cop who stayed rests, the save points carry over,
		// and the tactics id is cleared.
		Assert.True(sent.Stats.IsTired);
		Assert.False(stayed.Stats.IsTired);
		Assert.Equal(1, state.SavePoints);
		Assert.Equal("", tactics.Id);
	}

	// A level-up panel's first choice, as its item's button selects it: its title.
	static string ChooseFirst<T>(LevelUpItemBase<T> item)
	{
		// The title is read before SelectItem.
		string title = Text(item, "Title");
		item.SelectItem();
		return title;
	}

	static bool Unlocked(Achievements achievement) => Program.Platform.HasUnlockedAchievement(achievement);

	// The photo studio on the small level, its owner's $1,800 taken for street cred, won by its one cop: the end of the
	// battle leads through the victory, level-up, street cred, loot and rewards windows back to the map, and the
	// achievements of each reach the platform.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AWonBattlesDebriefingLevelsUpTheCopClampsTheStreetCredSellsOrKeepsTheLootAndTheMapFinishesTheMission(bool sellAll)
	{
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		SmallLevel.Launch(RiptonMapLocations.PhotoStudio, 1);
		GameState state = GameManager.State;
		state.CompleteAMission(RiptonMapLocations.Bank);
		state.CompleteAMission(RiptonMapLocations.Railways);
		GameSettings.Current.Tutorial.SkillPointTutorial = true;
		// The mission is accepted from -9 street cred and no money.
		state.StreetCred = -9;
		state.Money = 0;
		BaseWindowSingleton<PhotoStudioChoiceWindow>.Instance.OnChoice(1);
		Employee employee = state.Tactics.Cops[0];
		// 7990 XP is level 8 by the thousand-XP rule. With the battle's XP the cop ends at level
		// 10, which means two level-ups, each offering a perk and a stat.
		employee.Stats.XP = 7990;
		int perks = employee.Stats.Skills.Count, points = employee.Stats.Strength + employee.Stats.Speed + employee.Stats.Shooting;
		Battle battle = null;
		Assert.True(EnginePlayer.RunUntil(() => (battle = Object.FindObjectOfType<Battle>()) != null && battle.GameStarted && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 900));

		// The cop empties the drawer, earns a thousand XP, and arrests the last robber standing.
		Cop cop = (Cop)battle.Battleground.Cops[0];
		// The cop stands one cell below the drawer and collects the loot.
		CellData drawer = battle.grid.GetCellBy2DCoords(SmallLevel.Loot.x, SmallLevel.Loot.y);
		cop.TeleportToNewCell(SmallLevel.Loot.x, SmallLevel.Loot.y - 1);
		ActionTests.Run(ActionTests.Find(cop.GetActions(drawer), TacticsActions.CollectLoot));
		cop.GainXP(1000);
		// Two robbers are killed, and the last one is batoned and then arrested with two action
		// points, so the victory shows 1 arrested and 2 killed.
		battle.Battleground.Enemies[1].Kill(false);
		battle.Battleground.Enemies[2].Kill(false);
		Enemy robber = (Enemy)battle.Battleground.Enemies[0];
		cop.TeleportToNewCell(robber.GridX, robber.GridY - 1);
		cop.ActionPoints = 2;
		ActionTests.Run(ActionTests.Find(cop.GetActions(robber), TacticsActions.Baton));
		ActionTests.Run(ActionTests.Find(cop.GetActions(robber), TacticsActions.Arrest));
		Assert.True(battle.Mission.IsSuccessfull);

		TacticsVictoryWindow victory = OpenWindow<TacticsVictoryWindow>();
		Assert.Equal(new[] { "1", "2", "-", "1/1" }, new[] { "NumArrested", "NumKilled", "ContractsCompleted", "ValuablesLooted" }.Select(field => Field<TextMeshProUGUI>(victory, field).text));
		Assert.True(Unlocked(Achievements.AShotOfJustice));
		Assert.False(Unlocked(Achievements.PhotoEnthusiast));
		CloseWindow(victory);
		Assert.True(state.Tactics.IsFinished && state.Tactics.MissionSuccessful);
		// After the victory window the $1,800 taken for street cred is in the money.
		Assert.Equal(1800, state.Money);

		TacticsLevelUpWindow levelUp = OpenWindow<TacticsLevelUpWindow>();
		Assert.Equal(employee.FullName, Text(levelUp, "InfoPanel/Name") + " " + Text(levelUp, "InfoPanel/Surname"));
		var perkPanel = Field<LevelUpPerkPanel>(levelUp, "PerksPanel");
		var statPanel = Field<LevelUpStatsPanel>(levelUp, "StatsPanel");
		var chosen = new System.Collections.Generic.List<string>();
		// Each frame picks the first entry on whichever panel is visible, until the window closes,
		// for up to 1200 frames.
		Assert.True(EnginePlayer.RunUntil(() =>
		{
			if (perkPanel.IsVisible)
			{
				chosen.Add(ChooseFirst(perkPanel.transform.Find("List").GetComponentsInChildren<TacticsLevelUpPerk>()[0]));
			}
			if (statPanel.IsVisible)
			{
				chosen.Add(ChooseFirst(statPanel.transform.Find("List").GetComponentsInChildren<TacticsLevelUpStats>()[0]));
			}
			return levelUp.CompletelyClosed;
		}, 1200));
		Assert.Equal(cop.XP, employee.Stats.XP);
		Assert.Equal(10, employee.Stats.Level);
		// Two level-ups with two choices each give four titles, two perks more and two stat points
		// more.
		Assert.Equal(4, chosen.Count);
		Assert.DoesNotContain("", chosen);
		Assert.Equal(perks + 2, employee.Stats.Skills.Count);
		Assert.Equal(points + 2, employee.Stats.Strength + employee.Stats.Speed + employee.Stats.Shooting);
		Assert.Equal("10", Text(levelUp, "InfoPanel/Level"));
		Assert.True(Unlocked(Achievements.SkippingSteps) && Unlocked(Achievements.TenOutOfTen));

		TacticsStreetCredWindow cred = OpenWindow<TacticsStreetCredWindow>();
		Assert.True(EnginePlayer.RunUntil(() => cred.CompletelyClosed, 300));
		// -9 with the choice's -2 would be -11, but the street cred stops at -10.
		Assert.Equal(-10, state.StreetCred);
		Assert.Equal("-10", Text(cred, "Points"));
		Assert.True(Unlocked(Achievements.Outcast));

		TacticsCollectedLootWindow loot = OpenWindow<TacticsCollectedLootWindow>();
		// The watch is worth $40. Selling everything gives 1840 and empties the loot, and closing
		// keeps "Watch".
		Assert.Equal("$40", Text(loot, "TotalPriceText"));
		if (sellAll)
		{
			loot.SellAll();
		}
		else
		{
			loot.Close();
		}
		Assert.True(EnginePlayer.RunUntil(() => loot.CompletelyClosed, 60));
		Assert.Equal(sellAll ? 1840 : 1800, state.Money);
		Assert.Equal(sellAll ? new string[0] : new[] { "Watch" }, state.Loot);

		TacticsRewardsWindow rewards = OpenWindow<TacticsRewardsWindow>();
		// The rewards show "$1,800" and one empty text.
		Assert.Equal(new[] { "$1,800", "" }, rewards.transform.Find("ItemsRoot").GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text));
		CloseWindow(rewards);

		// Back on the map, with the mission no longer finished and the save done, the saved
		// progress carries the current day.
		Assert.True(Wait(() => Scene == "RiptonMap" && !state.Tactics.IsFinished && !GameSaveManager.IsBusy));
		Assert.Equal(RiptonMapLocations.PhotoStudio, state.CompletedMissions.Last());
		Assert.Contains(TacticsItems.LockPick, state.Inventory.Items);
		Assert.Equal(state.Day, GameSaveManager.GameSave.LastProgress.HeaderData.Day);
	}

	[Fact]
	public void AmmunitionSharesOneSlotAndAGunGivesUpItsClipOrItsAttachmentAsItemsOfTheirOwn()
	{
		var glock = new TacticsItem(TacticsItems.Glock) { Attachment = TacticsItems.Silencer };
		glock.LoadAmmunition();
		var items = new System.Collections.Generic.List<TacticsItem> { glock };
		foreach (TacticsItems item in new[] { TacticsItems.GlockClip, TacticsItems.GlockClip, TacticsItems.Baton, TacticsItems.Helmet, TacticsItems.Key })
		{
			items.Add(item);
		}
		// A loaded glock with a silencer, two clips, a baton, a helmet and a key count as 2 slots
		// and 1 special item.
		Assert.Equal(2, items.GetItemSlotCount());
		Assert.Equal(1, items.GetSpecialItemCount());

		// Removing a clip while preferring the attached one empties the gun, leaving 2 loose
		// clips.
		Assert.True(items.Remove(TacticsItems.GlockClip, preferAttachedItem: true));
		Assert.Equal(0, glock.Bullets);
		Assert.Equal(2, items.GetItemCount(TacticsItems.GlockClip));
		// Removing the gun leaves its silencer as the last item.
		Assert.True(items.Remove(TacticsItems.Glock));
		Assert.Equal(TacticsItems.Silencer, items.Last().Item);

		glock = new TacticsItem(TacticsItems.Glock) { Attachment = TacticsItems.Silencer };
		glock.LoadAmmunition();
		var storage = new System.Collections.Generic.List<TacticsItems>();
		// Moving a loaded gun with a silencer gives the storage the gun, its clip and its silencer
		// as separate items.
		new System.Collections.Generic.List<TacticsItem> { glock }.MoveAllBasicItemsToAnother(storage);
		Assert.Equal(new[] { TacticsItems.Glock, TacticsItems.GlockClip, TacticsItems.Silencer }, storage);
	}

	[Theory]
	[InlineData(0, 1)]
	[InlineData(999, 1)]
	[InlineData(1000, 2)]
	[InlineData(8999, 9)]
	[InlineData(20000, 10)]
	public void ALevelIsAThousandXPUpToTheMaximum(int xp, int level)
	{
		// The level is XP / 1000 + 1, capped at 10: 999 gives 1, 1000 gives 2, 8999 gives 9, and
		// 20000 gives 10.
		Assert.Equal(level, new UnitStats { XP = xp }.Level);
	}
}
