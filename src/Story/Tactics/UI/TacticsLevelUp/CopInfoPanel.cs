/*
 * Shows a cop's portrait, name, level, XP bar and skill dots on the level-up screen. Initialize
 * draws the stored XP. ShowXPGrowCoroutine then animates toward the cop's current XP but stops at
 * the next level threshold, and writes that value back into the stored stats. Large gains
 * therefore take one call per level. SetupXPBar keeps currentLevel so it can tell when the
 * displayed XP crosses into a new level and play the level-up effect.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CopInfoPanel : MonoBehaviour
{
    [SerializeField] private Image Portrait = null;
    [SerializeField] private TextMeshProUGUI Name = null;
    [SerializeField] private TextMeshProUGUI Surname = null;
    [SerializeField] private TextMeshProUGUI Level = null;
    [SerializeField] private LevelUpEffect LevelUp = null;
    [SerializeField] private RectTransform XP = null;
    [SerializeField] private TextMeshProUGUI XPText = null;
    [SerializeField] private Image[] Strength = null;
    [SerializeField] private Image[] Speed = null;
    [SerializeField] private Image[] Shooting = null;
    [SerializeField] private Color SkillEmptyColor = Color.gray;

    private Cop cop = null;
    
    const float animationDuration = 3f;

    private int currentLevel;

    public void Initialize(Cop cop)
    {
        this.cop = cop;

        Portrait.sprite = cop.EmployeeData.Portrait;
        Name.text = cop.EmployeeData.FirstName;
        Surname.text = cop.EmployeeData.Surname;
        var nextLevelXP = UnitStats.GetXPForLevel(cop.EmployeeData.Stats.Level + 1);
        // The XP value is capped at the next level's threshold, matching the end value that one
        // grow step reaches.
        var xp = Mathf.Min(cop.XP, nextLevelXP);

        currentLevel = cop.EmployeeData.Stats.Level;

        SetupXPBar(cop.EmployeeData.Stats.XP, xp);
        UpdateStats();
    }

    public IEnumerator ShowXPGrowCoroutine()
    {
        // At the maximum level the step ends at once, without touching the stored XP.
        if (cop.EmployeeData.Stats.Level == GameParametersDatabase.Instance.EmployeeMaxLevel)
            yield break;
        
        var sound = SoundEffectManager.PlaySound("XPOnLevelUp", true, false);
        sound.loop = true;

        currentLevel = cop.EmployeeData.Stats.Level;
        
        var startXP = cop.EmployeeData.Stats.XP;
        var nextLevelXP = UnitStats.GetXPForLevel(cop.EmployeeData.Stats.Level + 1);
        var endXP = Mathf.Min(cop.XP, nextLevelXP);

        var time = 0f;
        while (time < 1f)
        {
            time += Time.deltaTime / animationDuration;

            // The elapsed time divided by the 3-second duration drives SmoothStep, which eases the
            // shown XP from startXP to endXP. A last exact call after the loop puts the bar at
            // endXP.
            var xp = Mathf.RoundToInt(Mathf.SmoothStep(startXP, endXP, time));
            SetupXPBar(xp, endXP);

            yield return null;
        }

        SetupXPBar(endXP, endXP);

        // The XP is committed only after the animation, so the caller can compare levels before
        // and after a step.
        cop.EmployeeData.Stats.XP = endXP;

        sound.Stop();
    }

    private void SetupXPBar(int xp, int endXP)
    {
        var barSizeX = XP.sizeDelta.x;

        var level = UnitStats.GetLevelForXP(xp);
        // At the maximum level the bar measures against the previous level, so the XP still has a
        // lower and an upper bound for its progress.
        if (level == GameParametersDatabase.Instance.EmployeeMaxLevel)
            level--;
        
        var currentLevelXP = UnitStats.GetXPForLevel(level);
        var nextLevelXP = UnitStats.GetXPForLevel(level + 1);

        var diff = nextLevelXP - currentLevelXP;
        // The fraction of the way from this level's XP to the next, clamped to 0..1, slides the
        // bar from -width to 0. For example, with thresholds 1000 and 2000 and 1500 XP, the
        // fraction is 0.5 and the bar sits at -width/2.
        var currentProgress = (xp - currentLevelXP) / (float)(diff);

        var barXAmount = Mathf.Lerp(-barSizeX, 0, Mathf.Clamp01(currentProgress));
        XP.anchoredPosition = new Vector2(barXAmount, XP.anchoredPosition.y);

        var xpProgress = xp % 1000;
        var nextLevelXPProgress = endXP % 1000; 
        // With xp 2350 and endXP 2500, the end remainder 500 gives the text "350/1000". With endXP
        // 2100, the remainder 100 falls between 1 and 249, so the text is blank.
        XPText.text = (nextLevelXPProgress < 250 && nextLevelXPProgress != 0) ? "" : $"{xpProgress}/1000";

        var newLevel = UnitStats.GetLevelForXP(xp);

        // On a level change the effect is played instead of setting the label directly, and
        // currentLevel is updated so the effect fires once per level.
        if (newLevel != currentLevel)
        {
            LevelUp.Play(newLevel);
            currentLevel = newLevel;
        }
        else
        {
            Level.text = GameUtilities.ShortNumberToString(newLevel);
        }

        if (newLevel >= 10)
            AchievementsManager.UnlockAchievement(Achievements.TenOutOfTen);
    }

    public void UpdateStats()
    {
        var color = TacticsDatabase.Instance.NormalColor;
        // This fills exactly three dots per stat; a dot is coloured while its index is below the
        // stat value, so a stat of 2 colours dots 0 and 1.
        for (var i = 0; i < 3; i++)
        {
            Strength[i].color = (i < cop.EmployeeData.Stats.Strength) ? color : SkillEmptyColor;
            Speed[i].color = (i < cop.EmployeeData.Stats.Speed) ? color : SkillEmptyColor;
            Shooting[i].color = (i < cop.EmployeeData.Stats.Shooting) ? color : SkillEmptyColor;
        }
    }
}
