/*
 * Manages the screen-space markers over world objects, reached statically through the instance set
 * in Awake and cleared in OnDestroy. A marker comes from the pool of finished ones or is
 * instantiated under ItemsRoot. It stays in objectMarkers while live and goes back to the pool
 * through ReuseObjectMarker. GetMarkerPosition needs the battle that Initialize supplies.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectsOverlayInfoManager : MonoBehaviour
{
		public void Initialize(Battle battle)
		{
				this.battle = battle;
		}

		public static ObjectMarker AddObjectMarker(Transform obj, Vector3 pos, OverlayMarkers type, float offset = 0)
		{
				// Callers get null when no manager exists.
				if (instance == null)
						return null;

				var objectMarker = GetMarkerForObject();
				objectMarker.Initialize(obj, pos, instance, offset);
				objectMarker.SetMarker(type);

				return objectMarker;
		}

		private static ObjectMarker GetMarkerForObject()
		{
				ObjectMarker marker = null;

				if (instance.objectMarkerPool.Count > 0)
				{
						marker = instance.objectMarkerPool.PopItem();
				}
				else
				{
						marker = Instantiate(instance.ObjectMarkerTemplate, instance.ItemsRoot, false);
				}

				instance.objectMarkers.Add(marker);

				return marker;
		}
		
		public Vector2 GetMarkerPosition(Vector3 position)
		{
				Vector3 pos = battle.CameraController.GameCamera.WorldToScreenPoint(position);
				// Example: at 1920 pixels wide a point at x=1440 becomes 0.25, and on an 800-wide
				// ItemsRoot it becomes 200.
				pos.x = (pos.x / battle.CameraController.GameCamera.pixelWidth) - 0.5f;
				pos.y = (pos.y / battle.CameraController.GameCamera.pixelHeight) - 0.5f;

				pos.x *= ItemsRoot.rect.width;
				pos.y *= ItemsRoot.rect.height;

				// Every marker is lifted 100 units. ObjectMarker adds 30 plus its offset on top of
				// this.
				pos.y += 100;

				return pos;
		}
		
		private void Awake()
		{
				instance = this;
		}

		private void OnDestroy()
		{
				instance = null;
		}

		public void ReuseObjectMarker(ObjectMarker marker)
		{
				// Moves the marker from the live list to the pool. The marker then deactivates
				// itself.
				objectMarkers.Remove(marker);
				objectMarkerPool.Add(marker);
		}

		public void HideObjectMarkers()
		{
				// Hide only starts the animation. Markers leave this list later through
				// ReuseObjectMarker, so this loop does not change the list.
				foreach (var marker in objectMarkers)
				{
						marker.Hide();
				}
		}

#pragma warning disable

		[SerializeField]
		private RectTransform ItemsRoot;
		[SerializeField]
		private ObjectMarker ObjectMarkerTemplate;

#pragma warning restore

		private Battle battle;
		
		private List<ObjectMarker> objectMarkers = new List<ObjectMarker>();
		private List<ObjectMarker> objectMarkerPool = new List<ObjectMarker>();
		
		private static ObjectsOverlayInfoManager instance;
}
