/*
 * Keeps a pooled UI marker over a world point by asking the overlay manager for the screen
 * position each LateUpdate. Hide starts an exit animation once, and ExitAnimationEnded returns the
 * marker to the manager's pool and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectMarker : MonoBehaviour
{
		public Transform Object { get; private set; }
		public bool IsHiding { get; private set; }
		
		public void Initialize(Transform obj, Vector3 position, ObjectsOverlayInfoManager manager, float offset)
		{
				Object = obj;
				this.position = position;
				this.manager = manager;
				this.offset = offset;
				// Placed at once, so a reused marker does not show at its old spot for a frame.
				UpdatePosition();
		}

		public void SetMarker(OverlayMarkers marker)
		{
				this.gameObject.SetActive(true);
				// The enum value indexes Markers directly, so the enum order must match the sprite
				// order.
				Image.sprite = TacticsDatabase.Instance.Markers[(int) marker];
		}

		private void LateUpdate()
		{
				UpdatePosition();
		}

		public void Hide()
		{
				// Repeated calls, such as from HideObjectMarkers, do not fire the exit trigger
				// again.
				if (this.IsHiding)
						return;

				this.IsHiding = true;

				Animator.SetTrigger(ExitHash);
		}

		private void UpdatePosition()
		{
				// Example: with offset 20 the marker sits 50 units above the point the manager
				// returns.
				RectTransform.anchoredPosition = manager.GetMarkerPosition(position) + new Vector2(0, 30f + offset);
		}

		public void ExitAnimationEnded()
		{
				// Cleared here so the marker can be hidden again after it is reused.
				IsHiding = false;

				manager.ReuseObjectMarker(this);

				this.gameObject.SetActive(false);
		}
		
#pragma warning disable 649
		
		[SerializeField]
		public RectTransform RectTransform;
		[SerializeField]
		private Image Image;
		[SerializeField]
		private Animator Animator;

#pragma warning restore 649

		private ObjectsOverlayInfoManager manager;
		private Vector3 position;
		private float offset;
		
		private static int ExitHash = Animator.StringToHash("Exit");
}
