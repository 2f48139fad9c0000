/*
 * A flag for each tutorial, set once that tutorial has been seen. GameSettings holds an instance
 * in its Tutorial property, so the flags are written to and read from the settings XML along with
 * everything else.
 */
using System;

[Serializable]
public class TutorialSettings
{
	public bool TiredCopTutorial { get; set; }
	public bool Shop1Tutorial { get; set; }
	public bool Shop2Tutorial { get; set; }
	public bool InjuryTutorial { get; set; }
	public bool TradeTutorial { get; set; }
	public bool SafeZoneTutorial { get; set; }
	public bool SavePointsTutorial { get; set; }
	public bool CoverTutorial { get; set; }
	public bool RadialMenuTutorial { get; set; }
	public bool AlarmTutorial { get; set; }
	public bool ZoomTutorial { get; set; }
	public bool BriefingTutorial { get; set; }
	public bool EquipmentTutorial { get; set; }
	public bool ContractTutorial { get; set; }
	public bool LeaderEnemyTutorial { get; set; }
	public bool StrongEnemyTutorial { get; set; }
	public bool SpellBookTutorial { get; set; }
	public bool AmmunitionTutorial { get; set; }
	public bool AttachmentTutorial { get; set; }
	public bool ContractItemTutorial { get; set; }
	public bool CopOrderTutorial { get; set; }
	public bool ObjectivesTutorial { get; set; }
	public bool SpeedUpTutorial { get; set; }
	public bool XPTutorial { get; set; }
	public bool SkillPointTutorial { get; set; }
    public bool NotesTutorial { get; set; }
    public bool SaveEraseTutorial { get; set; }
    public bool StreetCredTutorial { get; set; }

    /// <summary>
    /// Clears all 28 flags so that every tutorial shows again. This changes only the object in
    /// memory; persisting it needs a separate GameSettings.Save. Any new flag has to be added here
    /// too, or it will survive a reset.
    /// </summary>
    public void ResetTutorials()
	{
        UnityEngine.Debug.LogWarning("Resetting tutorials.");
		TiredCopTutorial = false;
		Shop1Tutorial = false;
		Shop2Tutorial = false;
		InjuryTutorial = false;
		TradeTutorial = false;
		SafeZoneTutorial = false;
		SavePointsTutorial = false;
		CoverTutorial = false;
		RadialMenuTutorial = false;
		AlarmTutorial = false;
		BriefingTutorial = false;
		EquipmentTutorial = false;
		LeaderEnemyTutorial = false;
		ContractTutorial = false;
		StrongEnemyTutorial = false;
		SpellBookTutorial = false;
		AmmunitionTutorial = false;
		AttachmentTutorial = false;
		ContractItemTutorial = false;
		CopOrderTutorial = false;
		ObjectivesTutorial = false;
		XPTutorial = false;
		SkillPointTutorial = false;
        NotesTutorial = false;
        SaveEraseTutorial = false;
        ZoomTutorial = false;
        StreetCredTutorial = false;
		SpeedUpTutorial = false;
    }
}

/// <summary>
/// Flags for messages already shown. ResetTutorials does not clear them, and GameSettings has no
/// property of this type.
/// </summary>
public class GameMessages
{
    public bool ShopMessageShown { get; set; }
    public bool SniperTheftShown { get; set; }
    public bool NewSniperMessage { get; set; }
    public bool JacksMessage1 { get; set; }
    public bool JacksMessage2 { get; set; }
    public bool SniperLeaveMessage { get; set; }
}
