/*
 * A zero-cost action that opens the trade window between the acting cop and another cop. It can
 * run only while the cop carries nothing, and it is available only when the acting cop is itself
 * the target. On execution it first shows a one-time tutorial, then asks input for a target. If
 * the window is confirmed, both cops turn and play interact animations before the action finishes;
 * if not, the action is cancelled.
 */
using System;
using UnityEngine;

public class TradeTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.Trade;
		}
	}

	public override int ActionPointCost
	{
		get
		{
			return 0;
		}
	}

	public override bool IsActive
	{
		get
		{
			return !this.Cop.IsCarrying;
		}
	}

	public override bool IsAvailable
	{
		get
		{
			// The action is offered only when the selected target is the acting cop itself.
			return this.target == this.Cop;
		}
	}

	public TradeTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	protected override void OnExecute()
	{
		this.ShowTutorial(delegate
		{
			this.battle.InputManager.SelectTradingTarget(delegate(int x, int y, TacticsObject tacticsObject)
			{
				this.battle.CameraController.ResetTarget();
				// Coordinates of -1 or a target that is not a Cop end the flow here, with no
				// Finish or Cancel call.
				if (x != -1 && y != -1)
				{
					Cop targetCop = tacticsObject as Cop;
					if (targetCop != null)
					{
						this.Cop.BeginExecutingAction(this.ActionType);
						BaseWindowSingleton<TacticsTradeWindow>.Instance.Show(this.Cop, targetCop, delegate(bool ok)
						{
							if (ok)
							{
								this.StandUpIfNeeded(new Vector3?(targetCop.transform.position), delegate()
								{
									// Only an uninjured, living target turns and animates. The
									// acting cop always turns toward the picked cell and then runs
									// TradeMarker.
									if (targetCop.Injury == InjuryBodyParts.None && !targetCop.IsDead)
									{
										targetCop.LookAtPosition(this.Cop.transform.position, false, true, delegate()
										{
											targetCop.AnimationLibrary.Interact(delegate()
											{
											}, delegate()
											{
											});
										});
									}
									this.Cop.LookAtPosition(CellData.GetCellWorldPos3D(x, y), false, true, delegate()
									{
										this.TradeMarker();
									});
								});
								return;
							}
							this.Cancel();
						});
					}
				}
			});
		});
	}

	private void ShowTutorial(Action callback)
	{
		// The tutorial is skipped once seen or in horde mode. Otherwise the flag is saved before
		// the window opens, so it shows only once.
		if (GameSettings.Current.Tutorial.TradeTutorial || this.battle.Mission.IsHordeMode)
		{
			callback();
			return;
		}
		GameSettings.Current.Tutorial.TradeTutorial = true;
		GameSettings.Current.Save(null);
		BaseWindowSingleton<TutorialWithIconWindow>.Instance.ShowSingle(null, "Tutorial_Trade", "TradeIcon", callback);
	}

	private void TradeMarker()
	{
		// The trade marker is added during the interact animation. After it ends, the cop sits
		// down if needed, the action finishes, and permanent markers are removed.
		this.Cop.AnimationLibrary.Interact(delegate()
		{
			UnitOverlayInfoManager.AddMarker(this.Cop, OverlayMarkers.Trade, 0);
		}, delegate()
		{
			this.SitDownIfNeeded(delegate()
			{
				this.Finish(true, true, null, null, null, null);
				UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(this.Cop.transform);
			});
		});
	}

	private void Cancel()
	{
		// A failed finish that also passes 0 as the last optional argument.
		this.Finish(false, false, null, null, null, new int?(0));
	}
}
