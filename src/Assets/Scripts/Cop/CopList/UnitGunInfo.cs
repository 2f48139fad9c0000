/*
 * Shows a cop's small and big weapon slots, painting each icon and bullet count in colours that
 * depend on the alarm state and on which weapon is active. The caller runs UpdateInfo whenever it
 * chooses. Cached counts make sure the text is rewritten only when a bullet count changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitGunInfo : MonoBehaviour
{
    [SerializeField] private Image BigGunIcon;
    [SerializeField] private TextMeshProUGUI BigGunBullets;
    [SerializeField] private Image SmallGunIcon;
    [SerializeField] private TextMeshProUGUI SmallGunBullets;

    /// <summary>
    /// -1 never matches a real count, so the first update always writes the text.
    /// </summary>
    int smallBullets = -1;
    int bigBullets = -1;

    public void UpdateInfo(Cop cop)
    {
        // Alarm and normal colours come from TacticsDatabase; the dark variant paints an empty
        // slot.
        Color alarmColor = cop.Battle.PhaseController.AlarmIsRaised ? TacticsDatabase.Instance.AlarmColor :
            TacticsDatabase.Instance.NormalColor;

        Color alarmDarkColor = cop.Battle.PhaseController.AlarmIsRaised ? TacticsDatabase.Instance.AlarmColorDark :
            TacticsDatabase.Instance.NormalColorDark;
        // An empty slot shows a darkened icon with its bullet text hidden; the icon's enabled flag
        // is left as it was.
        if (cop.SmallWeapon.WeaponType == WeaponTypes.EmptyHanded)
        {
            SmallGunIcon.color = alarmDarkColor;
            SmallGunBullets.enabled = false;
        }
        else
        {
            SmallGunIcon.enabled = true;
            SmallGunBullets.enabled = true;
            if (cop.SmallWeapon.WeaponType != WeaponTypes.EmptyHanded)
            {
                SmallGunIcon.sprite = cop.SmallWeapon.Item.Icon;
            }   
            
            // ReferenceEquals checks identity, so the slot is white only when this exact weapon
            // object is the active one; the other slot takes the alarm or normal colour.
            SmallGunIcon.color = ReferenceEquals(cop.ActiveWeapon, cop.SmallWeapon) ? Color.white : alarmColor;
            SmallGunBullets.color = ReferenceEquals(cop.ActiveWeapon, cop.SmallWeapon) ? Color.white : alarmColor;

            // Setting TextMeshPro text is skipped while the count is unchanged.
            if (smallBullets != cop.NumBulletsInSmallWeapon)
            {
                smallBullets = cop.NumBulletsInSmallWeapon;
                SmallGunBullets.text = smallBullets.ToString();
            }
        }
        
        if (cop.BigWeapon.WeaponType == WeaponTypes.EmptyHanded)
        {
            BigGunIcon.color = alarmDarkColor;
            BigGunBullets.enabled = false;
        }
        else
        {
            BigGunIcon.enabled = true;
            BigGunBullets.enabled = true;

           
            if (cop.BigWeapon.WeaponType != WeaponTypes.EmptyHanded)
            {
                BigGunIcon.sprite = cop.BigWeapon.Item.Icon;
            }   
            
            BigGunIcon.color = ReferenceEquals(cop.ActiveWeapon, cop.BigWeapon) ? Color.white : alarmColor;
            BigGunBullets.color = ReferenceEquals(cop.ActiveWeapon, cop.BigWeapon) ? Color.white : alarmColor;
            
            if (bigBullets != cop.NumBulletsInBigWeapon)
            {
                bigBullets = cop.NumBulletsInBigWeapon;
                BigGunBullets.text = bigBullets.ToString();
            }
        }
    }
}
