/*
 * Builds the mission's objective list and fades it in and out. AddObjective puts each objective in
 * the left or right column by its contract. UpdateItems runs on every turn-count change once
 * Initialize has subscribed. UpdateItemsWithAnimation also plays the outcome animation for one
 * objective type and keeps the panel shown. Update moves the CanvasGroup alpha toward shown or
 * hidden from the battle state, the input and showDelay.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectivesPanel : MonoBehaviour
{ 
		public void Initialize(Battle battle)
		{
				this.battle = battle;

				// Removed again in OnDestroy.
				battle.PhaseController.OnTurnsCountUpdated += UpdateItems;
		}
		
		public void AddObjective(ObjectiveState objective)
		{
				ObjectiveItem item = null;
				
				if (objective.Contract == Contracts.Default)
				{
						item = Instantiate(LeftObjectiveTemplate);
						item.transform.SetParent(LeftObjectivesRoot, false);
				}
				else
				{
						item = Instantiate(RightObjectiveTemplate);
						item.transform.SetParent(RightObjectivesRoot, false);
				}
				
				// Shown right away. The next UpdateItems hides it if its objective is hidden.
				item.gameObject.SetActive(true);
				item.Objective = objective;
				
				items.Add(item);
		}

		public void UpdateItems()
		{
				try
				{
						// The right column and its title show only when at least one objective has
						// been added there.
						RightObjectivesRoot.gameObject.SetActive(RightObjectivesRoot.childCount > 0);
						RightObjectivesTitle.SetActive(RightObjectivesRoot.childCount > 0);

						foreach (ObjectiveItem item in items)
								item.UpdateFromObjective();
				}
				catch (System.Exception e)
				{
						Debug.LogException(e);
				}
		}

		public void UpdateItemsWithAnimation(ObjectiveTypes objective)
		{
				UpdateItems();

				// Counted down in Update, so the panel stays visible for about three seconds of
				// scaled time.
				showDelay = 3.0f;

				foreach (ObjectiveItem item in items)
				{
						if (item.Objective.Objective != objective)
								continue;
						
						if (item.Objective.IsSuccessful)
								item.ShowSuccessAnimation();
						else
								item.ShowFailAnimation();
				}
		}

		private void Start()
		{
				// Starts invisible, and Update fades it in.
				Objectives.alpha = 0;
		}

		private void Update()
		{
				if (battle == null || !battle.Initialized || battle.Mission.IsHordeMode)
						return;

				showDelay -= Time.deltaTime;

				bool showByDefault = !BaseTacticsCutscene.Playing && 
				                     battle.GameStarted && 
				                     !battle.Mission.GameEnded && 
				                     !battle.CameraController.IsZoomedOut &&
				                     battle.Mission.Location != RiptonMapLocations.Base;

				if (showByDefault)
				{
						// Holding the button keeps showDelay at 1, so the panel stays up while
						// held and about one second after release.
						if (InputManager.GetButton(InputActions.Objectives))
								showDelay = 1.0f;

						if (battle.PhaseController.CurrentSide == TeamSide.Enemy || showDelay > 0)
						{
								// CanvasGroup clamps alpha to 0..1. A rate of 4 per unscaled
								// second gives a full fade in 0.25 seconds, whatever the time
								// scale.
								Objectives.alpha += Time.unscaledDeltaTime * 4;
								return;
						}
				}
				
				// Fades out whenever the default conditions fail, or when it is the player's turn
				// and showDelay has run out.
				Objectives.alpha -= Time.unscaledDeltaTime * 4;
		}
		
		private void OnDestroy()
		{
				if (battle != null && battle.PhaseController != null)
						battle.PhaseController.OnTurnsCountUpdated -= UpdateItems;
		}
		
#pragma warning disable 649

		[SerializeField]
		private CanvasGroup Objectives;
		[SerializeField]
		private ObjectiveItem LeftObjectiveTemplate;
		[SerializeField]
		private Transform LeftObjectivesRoot;
		[SerializeField]
		private ObjectiveItem RightObjectiveTemplate;
		[SerializeField]
		private Transform RightObjectivesRoot;
		[SerializeField]
		private GameObject RightObjectivesTitle;

#pragma warning restore 649

		private Battle battle;
		
		private readonly List<ObjectiveItem> items = new List<ObjectiveItem>();

		private float showDelay;
}
