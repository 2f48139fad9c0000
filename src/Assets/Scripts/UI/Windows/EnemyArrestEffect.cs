/*
 * Adds its animator to Enemy.AllArrestEffects when OnAnimationEnded runs, skipping duplicates.
 */
using UnityEngine;

public class EnemyArrestEffect : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    private void OnAnimationEnded()
    {
        if (!Enemy.AllArrestEffects.Contains(animator))
        {
            Enemy.AllArrestEffects.Add(animator);
        }
    }
}
