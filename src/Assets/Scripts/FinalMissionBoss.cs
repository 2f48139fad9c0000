/*
 * Drives the final mission's boss, an enemy that cannot be killed and acts only while visible.
 * While EscapePhase is 0, each turn fires two head shots through BossShootingCoroutine, which
 * picks a target with GetTarget and shoots it with ShootTarget. Any other EscapePhase value runs
 * one scripted escape step in BossEscapeCoroutine instead. EscapePhase is set from outside this
 * class and decides which branch each turn takes. The cops and enemies lists are scratch state
 * refilled by every GetTarget call, and shownMessage keeps the first dispatch message from showing
 * twice.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinalMissionBoss : Enemy
{
    #region Constants
    /// <summary>
    /// Grid cell the boss heads for in the last escape phase; standing on it ends the game.
    /// </summary>
    private const int chopperX = 98;
    private const int chopperY = 45;
    #endregion

    #region Fields
    /// <summary>
    /// Set once the first dispatch message has been shown and never cleared, so the message appears
    /// at most once per boss instance.
    /// </summary>
    private bool shownMessage = false;
    #endregion

    #region Properties
    public override int MaxShotRange
    {
        get { return 1000; }
    }
    public override int MaxViewDistance
    {
        get { return 1000; }
    }
    public override int MaxActionPointsCount
    {
        get { return 1; }
    }
    public override bool CanBeKilled
    {
        get { return false; }
    }
    /// <summary>
    /// A hidden boss takes no actions, even when the base conditions allow it.
    /// </summary>
    public override bool CanExecuteActions
    {
        get { return base.CanExecuteActions && IsVisible; }
    }
    /// <summary>
    /// 0 means the shooting stage, 1 and 2 select scripted moves, and any other value runs the
    /// final move toward the chopper cell.
    /// </summary>
    public int EscapePhase { get; set; }
    #endregion

    #region Methods
    public override IEnumerator TurnCoroutine()
    {
        // Movement points are reset at the start of every turn, whatever the phase.
        actionPointsUsedForMovement = 0;
        if (EscapePhase == 0)
        {
            // Each shot chooses its target again, so the second shot may go to a different unit if
            // the first target died or left the ground.
            yield return BossShootingCoroutine();
            yield return BossShootingCoroutine();
        }
        else
        {
            yield return BossEscapeCoroutine();
            yield break;
        }
    }

    private IEnumerator BossShootingCoroutine()
    {
        CoverTypes cover;
        TacticsUnit opponent = GetTarget(out cover);
        if (opponent != null)
        {
            // Every shot aims at the head.
            InjuryBodyParts injury = InjuryBodyParts.Head;
            // The hit chance is forced: 0.5 against a target in cover of any kind and 1 against an
            // exposed one. Against an invincible unit it is 0, which overrides both.
            if (cover != CoverTypes.None)
            {
                OverrideActionChance = 0.5f;
            }
            else
            {
                OverrideActionChance = 1f;
            }
            if (opponent.IsInvincible)
            {
                OverrideActionChance = 0;
            }
            yield return ShootTarget(opponent, injury);

            // Only a successful hit on a Cop can trigger the one-time dispatch message. The
            // coroutine then waits until no DispatchMessageWindow is open before the next shot.
            if (opponent is Cop && lastShotSuccess && !shownMessage)
            {
                shownMessage = true;
                BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("FinalMission_DispatchMessage1", true), null);
                yield return new WaitWhile(delegate ()
                {
                    return BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen;
                });
            }
        }
        yield break;
    }

    /// <summary>
    /// Picks a target in a fixed priority: cops without cover, then other enemies without cover,
    /// cops in half cover and enemies in half cover. After those come enemies in full cover,
    /// enemies and then cops again with the last flag set to true, and finally cops in full cover.
    /// cover reports the cover level of the query that matched. It is None for the two flagged
    /// queries and when nothing is found, in which case null is returned.
    /// </summary>
    private TacticsUnit GetTarget(out CoverTypes cover)
    {
        TacticsUnit tacticsUnit = null;
        cops.Clear();
        foreach (TacticsUnit tacticsUnit2 in Battle.Battleground.Cops)
        {
            if (tacticsUnit2.IsActiveOnGround && !tacticsUnit2.IsDead)
            {
                cops.Add(tacticsUnit2);
            }
        }
        // Other enemies are candidates too, but not the boss itself and not those already injured
        // in the torso.
        enemies.Clear();
        foreach (TacticsUnit tacticsUnit3 in Battle.Battleground.Enemies)
        {
            if (tacticsUnit3 != this && tacticsUnit3.IsActiveOnGround && !tacticsUnit3.IsDead && tacticsUnit3.Injury != InjuryBodyParts.Torso)
            {
                enemies.Add(tacticsUnit3);
            }
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, cops, CoverTypes.None, false);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.None;
            return tacticsUnit;
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, enemies, CoverTypes.None, false);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.None;
            return tacticsUnit;
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, cops, CoverTypes.Half, false);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.Half;
            return tacticsUnit;
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, enemies, CoverTypes.Half, false);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.Half;
            return tacticsUnit;
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, enemies, CoverTypes.Full, false);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.Full;
            return tacticsUnit;
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, enemies, CoverTypes.None, true);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.None;
            return tacticsUnit;
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, cops, CoverTypes.None, true);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.None;
            return tacticsUnit;
        }
        tacticsUnit = Battle.Battleground.GetBestTargetBasedOnCover(this, cops, CoverTypes.Full, false);
        if (tacticsUnit != null)
        {
            cover = CoverTypes.Full;
            return tacticsUnit;
        }
        cover = CoverTypes.None;
        return null;
    }

    /// <summary>
    /// Turns and aims at the opponent, runs the attack with the camera on the boss, then plays the
    /// cross animation if the opponent died. An Enemy target is forced visible for the duration so
    /// the shot can be seen. Its override is cleared only at the end, after any death animation.
    /// </summary>
    private IEnumerator ShootTarget(TacticsUnit opponent, InjuryBodyParts? bodyPart = null)
    {
        LookAtPosition(opponent.transform.position, true, true, delegate ()
        {
        });
        AnimationLibrary.StartAiming(CoverDirections.Straight, 0f, delegate ()
        {
        });
        yield return Battle.CameraController.SetTargetCoroutine(base.transform, Vector2.zero, false, 0f);
        Enemy enemy = opponent as Enemy;
        if (enemy != null)
        {
            enemy.OverrideVisibility(new bool?(true));
        }
        yield return AttackOpponent(opponent, bodyPart, 1f);
        yield return Battle.CameraController.SetTargetCoroutine(base.transform, Vector2.zero, false, 0f);
        if (opponent is Enemy)
        {
            // Shooting another enemy triggers a callout from a cop chosen by the player phase.
            TacticsCallOuts.Zuev(Battle.PhaseController.PlayerPhase.GetCalloutCop(-1, -1));
        }
        if (opponent.IsDead)
        {
            // playingCross is cleared by the animation's completion callback; the wait holds until
            // then and adds one more second.
            bool playingCross = true;
            AnimationLibrary.DoCrossAnimation(delegate ()
            {
                playingCross = false;
            });
            yield return new WaitWhile(() => playingCross);
            yield return new WaitForSeconds(1f);
        }
        Enemy enemy2 = opponent as Enemy;
        if (enemy2 != null)
        {
            enemy2.OverrideVisibility(null);
        }
        yield break;
    }

    /// <summary>
    /// Runs one scripted escape step for the current EscapePhase. Phase 1 walks to (53, 40), hides
    /// the boss and blocks until the dispatch window's close callback fires. Phase 2 teleports to
    /// (70, 43), walks to (79, 43) and makes the boss visible again. Any other phase walks toward
    /// the chopper cell.
    /// </summary>
    private IEnumerator BossEscapeCoroutine()
    {
        if (EscapePhase == 1)
        {
            Battle.CameraController.SetTarget(transform, Vector2.zero, false, null, 0f);
            yield return MoveToPositionSimple(53, 40, null);
            OverrideVisibility(new bool?(false));
            bool closed = false;
            BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("FinalMission_DispatchMessage2", true), delegate ()
            {
                closed = true;
            });
            yield return new WaitUntil(() => closed);
        }
        else if (EscapePhase == 2)
        {
            Battle.CameraController.SetTarget(transform, Vector2.zero, false, null, 0f);
            TeleportToNewCell(70, 43);
            yield return MoveToPosition(79, 43, true);
            OverrideVisibility(new bool?(true));
        }
        else
        {
            Battle.CameraController.SetTarget(transform, Vector2.zero, false, null, 0f);
            yield return MoveToPosition(chopperX, chopperY, true);
            Enemy.ActionsToTake actionsToTake;
            // If a live Cop is the suspicious object seen from here, the boss shoots it at half
            // the usual factor and ends this turn without escaping. The same branch runs again on
            // each later TurnCoroutine call while EscapePhase stays unchanged.
            TacticsObject suspiciousObject = GetSuspiciousObject(out actionsToTake, false);
            if (suspiciousObject != null)
            {
                Cop cop = suspiciousObject as Cop;
                if (cop != null && !cop.IsDead)
                {
                    yield return AttackOpponent(cop, null, 0.5f);
                    yield break;
                }
            }
            // Only when the move has actually put the boss on the chopper cell does it vanish and
            // end the game with false; otherwise the next TurnCoroutine call repeats the attempt.
            if (GridX == chopperX && GridY == chopperY)
            {
                Disappear();
                Battle.Mission.EndTheGame(false);
            }
            yield break;
        }
        yield break;
    }

    /// <summary>
    /// MisterFreeze is four times less likely to succeed against the boss, so a base chance of 0.8
    /// becomes 0.2. Every other action keeps the base chance.
    /// </summary>
    public override float GetActionChance(TacticsActions action, TacticsUnit target, int shooterX, int shooterY, int targetX, int targetY, int targetCoverEdge)
    {
        float chance = base.GetActionChance(action, target, shooterX, shooterY, targetX, targetY, targetCoverEdge);
        if (action == TacticsActions.MisterFreeze)
        {
            chance *= 0.25f;
        }
        return chance;
    }
    #endregion

    #region Fields
    /// <summary>
    /// Scratch lists refilled by GetTarget on every call; their contents are only meaningful within
    /// that call.
    /// </summary>
    private List<TacticsUnit> cops = new List<TacticsUnit>();
    private List<TacticsUnit> enemies = new List<TacticsUnit>();
    #endregion
}
