/*
 * Runs the post-mission level-up screen for one cop or a chain of cops. Show skips cops that are
 * dead or gained no XP, fills the info panel and starts DoXPGrowCoroutine. That coroutine grows XP
 * one level step at a time. After each level gained it offers a perk choice and a stat choice, and
 * waits for each panel to be hidden before going on. It closes the window once the stored XP
 * matches the cop's XP. OnClose resets experience tokens after a level-up and runs the callback,
 * which drives the chain to the next cop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TacticsLevelUpWindow : BaseWindowSingleton<TacticsLevelUpWindow>
{
    [SerializeField] private CopInfoPanel InfoPanel = null;
    [SerializeField] private LevelUpPerkPanel PerksPanel = null;
    [SerializeField] private LevelUpStatsPanel StatsPanel = null;

    private Action callback = null;
    private Cop cop = null;
    private bool leveledUp;

    const float animationDuration = 0.5f;

    public void Show(List<Cop> cops, int index, Action callback)
    {
        // The index walks the list one cop per window close, and the original callback runs once
        // after the last cop.
        if (index >= cops.Count)
        {
            callback();
            return;
        }

        Show(cops[index], () =>
        {
            Show(cops, index + 1, callback);
        });
    }

    public void Show(Cop cop, Action callback)
    {
        InputManager.CurrentMapCategory = InputMapCategories.Default;
        
        // A dead cop, or one whose XP equals the stored XP, gets no window, and the callback runs
        // at once.
        if (cop.IsDead || cop.XP == cop.EmployeeData.Stats.XP)
        {
            callback();
            return;
        }

        this.callback = callback;
        this.cop = cop;
        leveledUp = false;

        InfoPanel.Initialize(cop);

        Open();

        StartCoroutine(DoXPGrowCoroutine());
    }

    public IEnumerator DoXPGrowCoroutine()
    {
        InfoPanel.transform.localPosition = new Vector3(90f, 0f, 0f);

        var startingLevel = cop.EmployeeData.Stats.Level;
        
        // Each pass grows XP only to the next level threshold. For example, if level 3 starts at
        // 2000 XP and level 4 at 3000, going from 1800 to 3200 takes steps to 2000, 3000 and 3200.
        while (cop.EmployeeData.Stats.XP != cop.XP)
        {
            var startLevel = cop.EmployeeData.Stats.Level;
            
            yield return InfoPanel.ShowXPGrowCoroutine();

            if (startLevel != cop.EmployeeData.Stats.Level)
            {
                // The achievement compares against the level held when this window started, so a
                // jump of two or more levels in one screen counts.
                if (cop.EmployeeData.Stats.Level - startingLevel >= 2)
                    AchievementsManager.UnlockAchievement(Achievements.SkippingSteps);
                
                leveledUp = true;

                SoundEffectManager.PlaySound("LevelUp", false, false);

                InitializePerks();

                var movedUp = false;
                // Visibility, not InitializePerks' return value, decides whether to wait: with no
                // perks left, no Show sets it.
                if (PerksPanel.IsVisible)
                {
                    movedUp = true;
                    // Started without a yield, so the panel moves while the tutorial and the
                    // choice go on.
                    StartCoroutine(MoveCopInfoToTop());
                    
                    DoSkillPointTutorial();
                    
                    // The tutorial opens after a 1-second delay; if the window is not yet open at
                    // this point, only the wait for the perk panel to be hidden holds the flow.
                    yield return new WaitWhile(() => TutorialMessageWindow.AnyIsOpen);

                    yield return new WaitWhile(() => PerksPanel.IsVisible);
                    yield return new WaitForSeconds(1f);
                }

                // Stats are offered after the perk choice, and the info panel moves up only if the
                // perk step did not already move it.
                InitializeCharacteristics();
                if (StatsPanel.IsVisible)
                {
                    if (!movedUp)
                        StartCoroutine(MoveCopInfoToTop());

                    yield return new WaitWhile(() => StatsPanel.IsVisible);
                    yield return new WaitForSeconds(1f);
                }
            }

            // The panel returns to the centre between steps so the next XP animation starts from
            // there.
            if (cop.EmployeeData.Stats.XP != cop.XP)
            {
                yield return MoveCopInfoToCenter();
            }
        }

        yield return MoveCopInfoToCenter();
        
        yield return new WaitForSeconds(1f);
        
        Close();
    }

    private void DoSkillPointTutorial()
    {
        if (GameSettings.Current.Tutorial.SkillPointTutorial)
            return;

        // The panels are disabled after InitializePerks has called Show, because Show sets the
        // enabled field back to true.
        PerksPanel.IsEnabled = false;
        StatsPanel.IsEnabled = false;
        
        // The two tutorial messages chain through their callbacks, and the panels are enabled
        // again only after the second one is dismissed.
        CoroutineScheduler.Invoke(() =>
        {
            TutorialMessageWindow.Instance.Show(false, true, () =>
            {
                TutorialMessageWindow.Instance.ShowMessage(TextDatabase.Localize("Tutorial_SkillPoint"), TutorialArrows.None, Vector2.zero, false, () =>
                {
                    TutorialMessageWindow.Instance.ShowMessage(TextDatabase.Localize("Tutorial_Perk"), TutorialArrows.None, Vector2.zero, false, () =>
                    {
                        TutorialMessageWindow.Instance.Close();
                        GameSettings.Current.Tutorial.SkillPointTutorial = true;
                        GameSettings.Current.Save();

                        PerksPanel.IsEnabled = true;
                        StatsPanel.IsEnabled = true;
                    });
                });
            });
        }, 1f);
    }

    private IEnumerator MoveCopInfoToTop()
    {
        var startPos = new Vector3(90f, 0f, 0f);
        var endPos = new Vector3(90f, 350f, 0f);

        var time = 0f;
        while (time < 1f)
        {
            time += Time.deltaTime / animationDuration;
            var t = Mathf.SmoothStep(0, 1, time);

            var pos = Vector3.Lerp(startPos, endPos, t);

            InfoPanel.transform.localPosition = pos;

            yield return null;
        }
    }

    private IEnumerator MoveCopInfoToCenter()
    {
        // The move always starts from the fixed top position, not from the current one, and a
        // panel already at the centre is left alone.
        var startPos = new Vector3(90f, 350f, 0f);
        var endPos = new Vector3(90f, 0f, 0f);

        if (InfoPanel.transform.localPosition == endPos)
            yield break;

        var time = 0f;
        while (time < 1f)
        {
            time += Time.deltaTime / animationDuration;
            var t = Mathf.SmoothStep(0, 1, time);

            var pos = Vector3.Lerp(startPos, endPos, t);

            InfoPanel.transform.localPosition = pos;

            yield return null;
        }
    }

    private bool InitializePerks()
    {
        PerksPanel.ClearItems();

        var perks = GetPerks();

        if (perks.Count == 0)
            return false;

        foreach (var perk in perks)
        {
            PerksPanel.AddItem(perk);
        }

        PerksPanel.Show((selectedPerk) =>
        {
            cop.EmployeeData.Stats.Skills.Add(selectedPerk);
        });

        return true;
    }

    private List<TacticsSkills> GetPerks()
    {
        // Every skill is a candidate except those the cop owns; at most two are offered, and none
        // when the cop owns them all.
        var category = cop.PerkRewardCategory;

        var skills = TacticsSkillsExtensions.SkillsList();
        skills.RemoveAll(s => cop.EmployeeData.Stats.Skills.Contains(s));
        var result = new List<TacticsSkills>();

        for (var i = 0; i < 2; i++)
        {
            if (skills.Count <= 0)
                break;

            // A popped skill is kept only if it matches the cop's reward category and is not
            // already chosen or owned. Otherwise that pick is lost for this pass.
            var skill = skills.PopItem(s => s.GetCategory() == category);

            if (skill.GetCategory() == category && !result.Contains(skill) && !cop.EmployeeData.Stats.Skills.Contains(skill))
            {
                result.Add(skill);
            }
        }

        // Remaining slots are filled with random picks from whatever skills are left, in any
        // category.
        while (result.Count < 2 && skills.Count > 0)
        {
            var skill = skills.PopRandomItem();

            if (!result.Contains(skill) && !cop.EmployeeData.Stats.Skills.Contains(skill))
            {
                result.Add(skill);
            }
        }

        return result;
    }

    private bool InitializeCharacteristics()
    {
        StatsPanel.ClearItems();

        // A characteristic is offered only while it is below the maximum; if all three are at the
        // maximum, no panel is shown.
        if (cop.GetCharacteristic(Characteristics.Strength) < GameParametersDatabase.Instance.EmployeeMaxCharacteristic)
            StatsPanel.AddItem(Characteristics.Strength);

        if (cop.GetCharacteristic(Characteristics.Shooting) < GameParametersDatabase.Instance.EmployeeMaxCharacteristic)
            StatsPanel.AddItem(Characteristics.Shooting);

        if (cop.GetCharacteristic(Characteristics.Speed) < GameParametersDatabase.Instance.EmployeeMaxCharacteristic)
            StatsPanel.AddItem(Characteristics.Speed);

        if (StatsPanel.Count == 0)
            return false;

        StatsPanel.Show((selectedStat) =>
        {
            cop.UseLevelUpPoint(selectedStat);
            InfoPanel.UpdateStats();
        });

        return true;
    }

    protected override void OnClose()
    {
        // Experience tokens are reset only when at least one level was gained in this window.
        if(leveledUp)
            cop.EmployeeData.Stats.ResetExerienceTokens();

        // The callback is copied and cleared before it runs, because the callback in the chain
        // calls Show, which stores a new callback that must not be wiped.
        var cb = callback;
        if (cb != null)
        {
            callback = null;
            cb();
        }
    }
}
