/*
 * Stores the level passed to Play and fires the "Play" animator trigger. The stored level reaches
 * the label only when OnChangeLevel is called.
 */
using TMPro;
using UnityEngine;

public class LevelUpEffect : MonoBehaviour
{
    [SerializeField] private Animator Animator = null;
    [SerializeField] private TextMeshProUGUI Text = null;

    private int newLevel;

    
    public void Play(int newLevel)
    {
        this.newLevel = newLevel;
        Animator.SetTrigger("Play");
    }

    public void OnChangeLevel()
    {
        Text.text = GameUtilities.ShortNumberToString(newLevel);
    }
}
