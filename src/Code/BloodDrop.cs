/*
 * Runs a short blood-drop effect. Initilize sets a scale factor and re-enables the component and
 * its Animator. LateUpdate then applies that factor to every drop transform for four seconds
 * before switching both off. GetState reports the position and the factor as a BloodStainState.
 */
using UnityEngine;

public class BloodDrop : MonoBehaviour
{
  [SerializeField]
  private Animator Animator;
  [SerializeField]
  private Transform[] Drops;

  private float time;
  private float scaleFactor = 1f;

  public void Initilize(float scaleFactor)
  {
    this.scaleFactor = scaleFactor;
    time = 0;
    enabled = true;
    Animator.enabled = true;
  }

  public BloodStainState GetState()
  {
    return new BloodStainState
    {
      Position = transform.position,
      Scale = scaleFactor,
    };
  }

  private void LateUpdate()
  {
    for (int i = 0; i < Drops.Length; ++i)
    {
      // This runs after the frame's animation step. If nothing resets the scale, the factor
      // compounds: a factor of 1.01 over 60 frames gives about 1.82.
      Drops[i].localScale *= scaleFactor;
    }
    time += Time.deltaTime;
    if (time >= 4)
    {
      Animator.enabled = false;
      enabled = false;
    }
  }
}
