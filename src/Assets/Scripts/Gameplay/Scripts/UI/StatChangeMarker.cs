/*
 * Shows a ring over a unit and animates a stat going from an old value to a new one. Initialize
 * turns both values into fractions of fullValue, picks the ring sprite for that maximum and places
 * the marker through the manager. UpdateStats runs a coroutine that moves the fill to the new
 * fraction. OnAnimationEnded hides the marker and runs the stored callback once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatChangeMarker : MonoBehaviour
{
		public void Initialize(int oldValue, int newValue, int fullValue, UnitOverlayInfoManager manager, Vector3 unitPosition, System.Action callback)
		{
				this.callback = callback;
				
				// Example: old 3, new 1, full 4 gives 0.75 and 0.25. Reversed, it gives 0.25 and
				// 0.75.
				oldFill = (float) oldValue / fullValue;
				newFill = (float) newValue / fullValue;
				// There is one sprite per maximum, indexed from 1, so Rings needs at least
				// fullValue entries.
				Ring.sprite = Rings[fullValue - 1];
				
				if (Reversed)
				{
						oldFill = 1.0f - oldFill;
						newFill = 1.0f - newFill;
				}
				
				Ring.fillAmount = oldFill;
				this.gameObject.SetActive(true);
				
				this.manager = manager;
				this.unitPosition = unitPosition;
				UpdatePosition();
		}
		
		private void Update()
		{
				UpdatePosition();
		}
		
		private void UpdatePosition()
		{
				// A fixed 30-unit lift, with no per-instance offset.
				RectTransform.anchoredPosition = manager.GetMarkerPosition(unitPosition) + new Vector2(0, 30);
		}
		
		public void UpdateStats()
		{
				StartCoroutine(AnimateRing());
		}

		private IEnumerator AnimateRing()
		{
				if (Reversed)
				{
						// Reversed rings only fill up and others only drain. If the target lies
						// the other way, the loop ends at once and the fill snaps.
						while (Ring.fillAmount < newFill)
						{
								Ring.fillAmount += Time.deltaTime * Speed;
								yield return null;
						}
				}
				else
				{
						while (Ring.fillAmount > newFill)
						{
								Ring.fillAmount -= Time.deltaTime * Speed;
								yield return null;
						}
				}
				
				// Snaps to the exact target, because the last step can overshoot.
				Ring.fillAmount = newFill;
		}

		public void OnAnimationEnded()
		{
				this.gameObject.SetActive(false);

				// Cleared before the call, so the callback runs only once even if it re-enters.
				var callback = this.callback;
				this.callback = null;
				
				callback?.Invoke();
		}

#pragma warning disable 649
		
		[SerializeField]
		private RectTransform RectTransform;
		[SerializeField]
		private Image Ring;
		[SerializeField]
		private float Speed = 1.0f;
		[SerializeField]
		private bool Reversed;
		[SerializeField]
		private Sprite[] Rings;

#pragma warning restore 649
		
		private System.Action callback;

		private float oldFill;
		private float newFill;

		private UnitOverlayInfoManager manager;
		private Vector3 unitPosition;
}
