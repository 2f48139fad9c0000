/*
 * Keeps one scene-wide instance in a static field, set in Awake and cleared in OnDestroy. Its
 * static methods do nothing, or return false or null, when no instance exists. Permanent unit
 * markers live in a dictionary keyed by Transform and are recycled through a pool; temporary,
 * points and permanent markers are all obtained through GetMarkerForUnit. Each stat-change
 * animation (bloodloss, stun, freeze, cautious) has a single lazily created instance that hides
 * the unit's permanent marker while it plays. Title overlays are also pooled, and Show hides the
 * others before adding one for a new object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// This class manages the logic and rendering for overlay informaion UI like injury indicators, stun icons, on top of units.
// Note: This class itself implements no rendering, because it creates new UI instances from UnitOverlayInfo template.  UnitOverlayInfo shows all the rendering logic for this UI. 
public class UnitOverlayInfoManager : MonoBehaviour
{
	private static UnitOverlayInfoManager instance;

	[SerializeField]
	private UnitOverlayInfo ItemTemplate;

	[SerializeField]
	private RectTransform ItemsRoot;
    
	[SerializeField]
	private UnitMarker PermanentMarkerTemplate;
    
	[SerializeField]
	private StatChangeMarker BloodlossMarkerPrefab = null;

	[SerializeField]
	private StatChangeMarker StunMarkerPrefab = null;

	[SerializeField]
	private StatChangeMarker FreezeMarkerPrefab = null;

	[SerializeField]
	private StatChangeMarker CautiousMarkerPrefab = null;
    
	Battle battle;
	/// <summary>
	/// Holds at most one marker per unit transform. Pooled markers are not in this dictionary.
	/// </summary>
	Dictionary<Transform, UnitMarker> permanentMarkers = new Dictionary<Transform, UnitMarker>();
	List<UnitMarker> permanentMarkerPool = new List<UnitMarker>();
    
	private StatChangeMarker bloodlossMarker = null;
	private StatChangeMarker stunMarker = null;
	private StatChangeMarker freezeMarker = null;
	private StatChangeMarker cautiousMarker = null;
    
	Dictionary<TacticsObject, UnitOverlayInfo> overlays = new Dictionary<TacticsObject, UnitOverlayInfo>();
	List<UnitOverlayInfo> overlayPool = new List<UnitOverlayInfo>();
    
	public void Initialize(Battle battle)
	{
		this.battle = battle;
	}
	
	/// <summary>
	/// Body parts other than hand, leg and torso add no marker.
	/// </summary>
	public static void AddMarkerForInjury(TacticsUnit unit, InjuryBodyParts bodyPart)
	{
		switch (bodyPart)
		{
			case InjuryBodyParts.Hand: AddMarker(unit, OverlayMarkers.HandInjury); break;
			case InjuryBodyParts.Leg: AddMarker(unit, OverlayMarkers.LegInjury); break;
			case InjuryBodyParts.Torso: AddMarker(unit, OverlayMarkers.TorsoInjury); break;
		}
	}
	
	/// <summary>
	/// A marker created here for a unit that has none gets offset 0.
	/// </summary>
	public static void AddMarker(Transform unit, OverlayMarkers type, int ringFillNotches)
	{
		if (instance == null)
		{
			return;
		}
        
		var marker = GetMarkerForUnit(unit, 0);
		marker.AddTempMarker(type, ringFillNotches);
	}
    
	public static void AddMarker(TacticsObject unit, OverlayMarkers type, int ringFillNotches=0)
	{
		if (instance == null)
		{
			return;
		}
		AddMarker(unit.transform, type, ringFillNotches);
	}

	public static void AddPointsMarker(TacticsObject unit, int points, PointsMarkerIcons icon)
	{
		if (instance == null)
		{
			return;
		}
		AddPointsMarker(unit.transform, points, icon);
	}

	public static void AddPointsMarker(Transform unit, int points, PointsMarkerIcons icon)
	{
		if (instance == null)
		{
			return;
		}
		var marker = GetMarkerForUnit(unit, 0);
		marker.AddPointsMarker(points, icon);
	}
	
	public static bool HasPermanentMarker(Cop selectedCop)
	{
		if (instance == null)
		{
			return false;
		}
		// True for any permanent-marker entry for the cop, whatever marker types it holds.
		return instance.permanentMarkers.ContainsKey(selectedCop.transform);
	}

	public static void GetAllPermanentMarkers(Transform obj, List<OverlayMarkers> markers)
	{
		// The list is cleared first, so it comes back empty when there is no instance or no
		// marker.
		markers.Clear();
		if (instance == null)
		{
			return;
		}
		if (instance.permanentMarkers.TryGetValue(obj, out UnitMarker marker))
		{
			marker.GetAllPermanentMarkers(markers);
		}
	}

	public static bool HasPermanentMarker(Transform obj, OverlayMarkers marker)
	{
		if (instance == null)
		{
			return false;
		}
		return instance.permanentMarkers.TryGetValue(obj, out UnitMarker unitMarker) && unitMarker.HasPermanentMarker(marker);
	}

	public static UnitMarker AddPermanentMarker(Transform unit, OverlayMarkers type, float offset = 0)
	{
		if (instance == null)
		{
			return null;
		}
		var marker = GetMarkerForUnit(unit, offset);
		marker.AddPermanentMarker(type);
		return marker;
	}

	public static UnitMarker AddPermanentMarker(TacticsObject unit, OverlayMarkers type, float offset = 0)
	{
		if (instance == null)
		{
			return null;
		}
		return AddPermanentMarker(unit.transform, type, offset);
	}
	
	public static void RemovePermanentMarker(Transform unit, OverlayMarkers type)
	{
		if (instance == null)
		{
			return;
		}
		if (instance.permanentMarkers.TryGetValue(unit, out var marker))
		{
			marker.RemovePermanentMarker(type);
		}
	}

	public static void RemoveAllPremanentMarkersForObject(Transform unit)
	{
		if (instance == null)
		{
			return;
		}
		if (instance.permanentMarkers.TryGetValue(unit, out var marker))
		{
			marker.RemoveAllPermanents();
		}
	}

	private static UnitMarker GetMarkerForUnit(Transform unit, float offset)
	{
		if (instance.permanentMarkers.TryGetValue(unit, out var marker) && marker.IsHiding)
		{
			// If we have an existing marker but it is in the process of hiding,
			// we just steal its identity and create a new one on the go.
			instance.permanentMarkers.Remove(unit);
			marker = null;
		}
		// The dropped hiding marker is not pooled here. If it is later passed to
		// ReusePermanentMarker, the identity check there keeps it from removing this replacement's
		// entry.
		if (marker == null)
		{
			if (instance.permanentMarkerPool.Count > 0)
			{
				marker = instance.permanentMarkerPool.PopItem();
			}
			else
			{
				marker = Instantiate(instance.PermanentMarkerTemplate, instance.ItemsRoot, false);
			}
			marker.Initialize(unit, instance, offset);
			instance.permanentMarkers[unit] = marker;
		}
		return marker;
	}
	
	public static void AddBloodlossMarker(Transform unit, int oldValue, int newValue, int fullValue, Action callback)
	{
		if (instance == null)
		{
			return;
		}
		// One bloodloss marker is created on first use and reused for every unit. The unit's
		// permanent marker is hidden during the animation. The completion callback shows it again
		// only if it still belongs to this unit, since pooling may have reassigned it meanwhile.
		if (instance.bloodlossMarker == null)
		{
			instance.bloodlossMarker = Instantiate(instance.BloodlossMarkerPrefab, instance.ItemsRoot, false);
		}
		UnitMarker marker = null;
		if (instance.permanentMarkers.TryGetValue(unit, out marker))
		{
			marker.IsVisible = false;
		}
        
		instance.bloodlossMarker.Initialize(oldValue, newValue, fullValue, instance, unit.position, () =>
		{
			if (marker != null && marker.Unit == unit)
			{
				marker.IsVisible = true; //put n more time check just to be sure
			}
			callback();
		});
	}
	
	public static void AddStunMarker(Transform unit, int oldValue, int newValue, int fullValue, Action callback)
	{
		if (instance == null)
		{
			return;
		}
		if (instance.stunMarker == null)
		{
			// Same flow as AddBloodlossMarker, using the single stun marker.
			instance.stunMarker = Instantiate(instance.StunMarkerPrefab, instance.ItemsRoot, false);
		}
		UnitMarker marker = null;
		if (instance.permanentMarkers.TryGetValue(unit, out marker))
		{
			marker.IsVisible = false;
		}
        
		instance.stunMarker.Initialize(oldValue, newValue, fullValue, instance, unit.position, () =>
		{
			if (marker != null && marker.Unit == unit)
			{
				marker.IsVisible = true; //put n more time check just to be sure
			}
			callback();
		});
	}
	
	public static void AddFreezeMarker(Transform unit, int oldValue, int newValue, int fullValue, Action callback)
	{
		if (instance == null)
		{
			return;
		}
		if (instance.freezeMarker == null)
		{
			// Same flow as AddBloodlossMarker, using the single freeze marker.
			instance.freezeMarker = Instantiate(instance.FreezeMarkerPrefab, instance.ItemsRoot, false);
		}
		UnitMarker marker = null;
		if (instance.permanentMarkers.TryGetValue(unit, out marker))
		{
			marker.IsVisible = false;
		}
        
		instance.freezeMarker.Initialize(oldValue, newValue, fullValue, instance, unit.position, () =>
		{
			if (marker != null && marker.Unit == unit)
			{
				marker.IsVisible = true; //put n more time check just to be sure
			}
			callback();
		});
	}
	
	public static void AddCautiousMarker(Transform unit, int oldValue, int newValue, int fullValue, Action callback)
	{
		if (instance == null)
		{
			return;
		}
		if (instance.cautiousMarker == null)
		{
			// Same flow as AddBloodlossMarker, using the single cautious marker.
			instance.cautiousMarker = Instantiate(instance.CautiousMarkerPrefab, instance.ItemsRoot, false);
		}
		UnitMarker marker = null;
		if (instance.permanentMarkers.TryGetValue(unit, out marker))
		{
			marker.IsVisible = false;
		}
        
		instance.cautiousMarker.Initialize(oldValue, newValue, fullValue, instance, unit.position, () =>
		{
			if (marker != null && marker.Unit == unit)
			{
				marker.IsVisible = true; //put n more time check just to be sure
			}
			callback();
		});
	}
    
	/// <summary>
	/// Maps a world point to coordinates centred on ItemsRoot. The screen position is divided by
	/// the camera pixel size, 0.5 is subtracted, the result is scaled by the root size and then
	/// shifted down 70. With a 1920x1080 camera and root, a point at screen (1440, 540) gives (480,
	/// -70).
	/// </summary>
	public Vector2 GetOverlayPosition(Vector3 position)
	{
		var result = battle.CameraController.GameCamera.WorldToScreenPoint(position);
		result.x = result.x / battle.CameraController.GameCamera.pixelWidth - 0.5f;
		result.y = result.y / battle.CameraController.GameCamera.pixelHeight - 0.5f;
		result.x *= ItemsRoot.rect.width;
		result.y *= ItemsRoot.rect.height;
		result.y -= 70;
		return result;
	}

	/// <summary>
	/// Same mapping but shifted up 100, so that screen point gives (480, 100).
	/// </summary>
	public Vector2 GetMarkerPosition(Vector3 position)
	{
		var result = battle.CameraController.GameCamera.WorldToScreenPoint(position);
		result.x = result.x / battle.CameraController.GameCamera.pixelWidth - 0.5f;
		result.y = result.y / battle.CameraController.GameCamera.pixelHeight - 0.5f;
		result.x *= ItemsRoot.rect.width;
		result.y *= ItemsRoot.rect.height;
		result.y += 100;
		return result;
	}

	/// <summary>
	/// Drops the overlay's dictionary entry and pools it for AddOverlay.
	/// </summary>
	public void ReuseOveraly(UnitOverlayInfo item)
	{
		overlays.Remove(item.Obj);
		overlayPool.Add(item);
	}

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	public void ReusePermanentMarker(UnitMarker marker)
	{
		if (permanentMarkers.TryGetValue(marker.Unit, out UnitMarker existingMarker) &&
			existingMarker == marker)
		{
			// We only want to make sure that the marker we are trying to remove is the one that is used for this unit.
			// If it is not, this is a rogue marker that needs to be removed.
			permanentMarkers.Remove(marker.Unit);
		}
		// The marker is pooled in every case, even when its entry had already been replaced.
		permanentMarkerPool.Add(marker);
	}

	public void Hide()
	{
		// Hides every overlay without removing entries; they leave the dictionary only through
		// ReuseOveraly.
		foreach (var item in overlays)
		{
			item.Value.Hide();
		}
	}

	public void HidePermanentMarkers()
	{
		foreach (var item in permanentMarkers)
		{
			// Entries stay in the dictionary here; only Hide(false) is called on each marker.
			item.Value.Hide(false);
		}
	}

	public void Show(TacticsObject obj)
	{
		// Unnamed objects and objects not active on the ground hide all overlays instead.
		if (string.IsNullOrEmpty(obj.Name) || !obj.IsActiveOnGround)
		{
			Hide();
			return;
		}

		if (!obj.IsVisible)
		{
			// Doesn't make sense to show overlay if the unit is not visible
			if (!(obj is TacticsUnit unit && unit.VisibleOutlineCount != 0) &&
				!(obj is TacticsHordeLoot))
			{
				Hide();
				return;
			}
		}
		// An object that already has an overlay is left as is, so repeated calls for the same
		// object do nothing.
		if (!overlays.ContainsKey(obj))
		{
			// We only want one unit with title text at a time.
			Hide();
			AddOverlay(obj);
		}
	}
    
	/// <summary>
	/// Dead or carried units never get icons. Otherwise any bloodloss, stun or freeze turns, being
	/// in the safe zone, being an arrested enemy or an injury other than None allows them. A unit
	/// with every counter at 0, outside the safe zone, not arrested and uninjured returns false.
	/// </summary>
	public bool UnitCanHaveOverlayIcons(TacticsUnit unit)
	{
		if (unit.IsDead || unit.IsBeingCarried)
		{
			return false;
		}
        
		if (unit.BloodlossTurnsTillDeath  == 0 && 
		    unit.RemainingStunnedTurns == 0 && 
		    unit.RemainingFreezeTurns == 0 &&
		    !unit.IsInSafeZone)
		{
			if (!(unit is Enemy && ((Enemy)unit).IsArrested)) //arresting unit should be visible
			{
				if (unit.Injury == InjuryBodyParts.None)
				{
					return false;
				}
			}
		}
		
		return true;
	}

	private void AddOverlay(TacticsObject obj)
	{
		UnitOverlayInfo item;
		// Takes the last pooled overlay, or instantiates the template under ItemsRoot when the
		// pool is empty, then registers it for the object.
		if (overlayPool.Count > 0)
		{
			item = overlayPool.PopItemAt(overlayPool.Count - 1);
		}
		else
		{
			item = Instantiate(ItemTemplate, ItemsRoot, false);
		}
		item.Initialize(obj, this);
		overlays[obj] = item;
	}
}
