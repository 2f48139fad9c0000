/*
 * Shows and hides scene objects with a Unity CullingGroup, so objects are turned on only while
 * their bounding sphere is visible to the camera. Each ObjectCulling entry holds a sphere and a
 * target. Awake builds the group in list order, Start sets the first state, and the group's
 * callback switches entries on or off as their visibility changes. Editor context-menu helpers add
 * entries from ObjectsToAdd, placing the sphere centre either on the ground or at the pivot plus
 * Offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TacticsCulling : MonoBehaviour
{
	[Serializable]
	public class ObjectCulling
	{
		public Vector3 Position;

		public float Radius;

		public GameObject Target;

		public List<Renderer> Renderers = new List<Renderer>();

		public Cloth Cloth;

		/// <summary>
		/// Without a Cloth the whole target is activated or deactivated. With a Cloth, only the
		/// listed renderers are toggled and the cloth fades, while the target stays active.
		/// </summary>
		public void SetRenderers(bool enabled)
		{
			if (Cloth == null)
			{
				Target.SetActive(enabled);
				return;
			}
			for (int i = 0; i < Renderers.Count; i++)
			{
				Renderers[i].enabled = enabled;
			}
			Cloth.SetEnabledFading(enabled);
		}
	}

	[SerializeField]
	private Camera Camera;

	[SerializeField]
	public List<ObjectCulling> Objects;

	[SerializeField]
	private GameObject[] ObjectsToAdd;

	[SerializeField]
	[Tooltip("Radius of the generated culling objects")]
	private float Radius = 1f;

	[SerializeField]
	[Tooltip("Offset to the object's pivot point when generating the bounds")]
	private Vector3 Offset;

	[SerializeField]
	private int IndexToShow = -1;

	private CullingGroup group;

	/// <summary>
	/// Takes a renderer out of every entry's list so that later toggles leave it alone.
	/// </summary>
	public void CleanupRenderers(Renderer rendererToRemove)
	{
		foreach (ObjectCulling @object in Objects)
		{
			@object.Renderers.Remove(rendererToRemove);
		}
	}

	private void Awake()
	{
		// An empty list leaves group null, so Start does nothing and OnDestroy has nothing to
		// dispose.
		if (Objects == null || Objects.Count == 0)
		{
			return;
		}
		// Sphere i belongs to Objects[i], and the callbacks report sphere indices, so the list
		// order must not change after Awake.
		BoundingSphere[] boundingSpheres = new BoundingSphere[Objects.Count];
		for (int i = 0; i < Objects.Count; i++)
		{
			boundingSpheres[i] = new BoundingSphere(Objects[i].Position, Objects[i].Radius);
		}
		group = new CullingGroup();
		group.targetCamera = Camera;
		group.SetBoundingSpheres(boundingSpheres);
		group.SetBoundingSphereCount(boundingSpheres.Length);
		group.onStateChanged = CullingChanged;
	}

	private void Reset()
	{
		// Runs in the editor and needs a TacticsCamera in the scene.
		Camera = UnityEngine.Object.FindObjectOfType<TacticsCamera>().GameCamera;
	}

	private void Start()
	{
		for (int i = 0; i < Objects.Count; i++)
		{
			// The callback fires only when visibility changes, so every entry is set to its
			// current state once here.
			Objects[i].SetRenderers(group.IsVisible(i));
		}
	}

	private void HideItem(int idex)
	{
		Objects[idex].Target.SetActive(value: false);
	}

	private void CullingChanged(CullingGroupEvent sphere)
	{
		ObjectCulling objectCulling = Objects[sphere.index];
		if (sphere.hasBecomeVisible)
		{
			objectCulling.SetRenderers(enabled: true);
		}
		if (sphere.hasBecomeInvisible)
		{
			objectCulling.SetRenderers(enabled: false);
		}
	}

	[ContextMenu("Generate Bounds On Ground")]
	private void GenerateBoundsOnGround()
	{
		if (ObjectsToAdd == null || ObjectsToAdd.Length == 0)
		{
			return;
		}
		for (int i = 0; i < ObjectsToAdd.Length; i++)
		{
			GameObject gameObject = ObjectsToAdd[i];
			if (!(gameObject == null))
			{
				ObjectCulling objectCulling = new ObjectCulling();
				objectCulling.Target = gameObject;
				// Passing the entry's list fills it with the renderers found under the target.
				objectCulling.Target.GetComponentsInChildren(objectCulling.Renderers);
				Vector3 position = gameObject.transform.position + Offset;
				// The centre is dropped to Y = 0, so the sphere sits on the ground below the
				// object whatever its height.
				position.y = 0f;
				objectCulling.Position = position;
				objectCulling.Radius = Radius;
				objectCulling.Cloth = gameObject.GetComponentInChildren<Cloth>();
				Objects.Add(objectCulling);
			}
		}
		// ObjectsToAdd is cleared so that running a command twice does not add the same objects
		// again.
		ObjectsToAdd = null;
	}

	[ContextMenu("Generate Normal Bounds")]
	private void GenerateNormalBounds()
	{
		if (ObjectsToAdd == null || ObjectsToAdd.Length == 0)
		{
			return;
		}
		for (int i = 0; i < ObjectsToAdd.Length; i++)
		{
			GameObject gameObject = ObjectsToAdd[i];
			if (!(gameObject == null))
			{
				ObjectCulling objectCulling = new ObjectCulling();
				objectCulling.Target = gameObject;
				objectCulling.Target.GetComponentsInChildren(objectCulling.Renderers);
				// Unlike the ground version, this centre keeps the object's height.
				objectCulling.Position = gameObject.transform.position + Offset;
				objectCulling.Radius = Radius;
				objectCulling.Cloth = gameObject.GetComponentInChildren<Cloth>();
				Objects.Add(objectCulling);
			}
		}
		ObjectsToAdd = null;
	}

	[ContextMenu("Get Rendereers")]
	private void GetRenderers()
	{
		for (int i = 0; i < Objects.Count; i++)
		{
			ObjectCulling objectCulling = Objects[i];
			if (objectCulling.Target != null)
			{
				// Refills each list from the target's current children, replacing what was stored
				// before.
				objectCulling.Target.GetComponentsInChildren(objectCulling.Renderers);
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		if (Objects == null)
		{
			return;
		}
		for (int i = 0; i < Objects.Count; i++)
		{
			// IndexToShow -1 draws every sphere; any other value draws only that entry.
			if (IndexToShow == -1 || IndexToShow == i)
			{
				ObjectCulling objectCulling = Objects[i];
				Gizmos.DrawWireSphere(objectCulling.Position, objectCulling.Radius);
			}
		}
	}

	private void OnDestroy()
	{
		if (group != null)
		{
			// The group owns native resources, so it is disposed when this component is destroyed.
			group.Dispose();
			group = null;
		}
	}
}
