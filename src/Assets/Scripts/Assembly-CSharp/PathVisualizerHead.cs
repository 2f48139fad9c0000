/*
 * Shows a translucent cop figure at the end of a path, with an outline and eight cover sprites,
 * one full and one half for each side. Show activates it and sets the sprites from UnitCover for a
 * cell. Update then moves alpha toward 1 or 0 at 5 per second, which makes a full fade take about
 * 0.2 s, and applies it to the materials, outline and sprites. Hide only clears the flag, leaving
 * the fade-out and deactivation to Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathVisualizerHead : MonoBehaviour
{
	[SerializeField]
	private Renderer[] Renderers;

	[SerializeField]
	private Transform CoversRoot;

	[SerializeField]
	private SpriteRenderer FullCoverLeft;

	[SerializeField]
	private SpriteRenderer FullCoverRight;

	[SerializeField]
	private SpriteRenderer FullCoverFront;

	[SerializeField]
	private SpriteRenderer FullCoverBack;

	[SerializeField]
	private SpriteRenderer HalfCoverLeft;

	[SerializeField]
	private SpriteRenderer HalfCoverRight;

	[SerializeField]
	private SpriteRenderer HalfCoverFront;

	[SerializeField]
	private SpriteRenderer HalfCoverBack;

	/// <summary>
	/// Instanced materials from every renderer, gathered in Start, so color changes affect only
	/// this figure.
	/// </summary>
	private List<Material> materials = new List<Material>();

	/// <summary>
	/// Base color from the first renderer's shared material; only its alpha is changed each frame.
	/// </summary>
	private Color color;

	private bool isVisible;

	private float FadeInSpeed = 5f;

	private float FadeOutSpeed = 5f;

	private float alpha;

	private OutlineEffect outline;

	public void Show(UnitCover cover, int x, int y)
	{
		base.gameObject.SetActive(value: true);
		isVisible = true;
		if (outline == null)
		{
			// After a fade-out clears the outline, the next Show creates a new one at the current
			// alpha.
			outline = OutlineEffectManager.SetOutline(base.gameObject, null, new Color(1f, 1f, 1f, alpha), true);
		}
		else
		{
			outline.Color = new Color(1f, 1f, 1f, alpha);
		}
		UpdateCoverMeshes(cover, x, y);
	}

	private void UpdateCoverMeshes(UnitCover cover, int x, int y)
	{
		// Resets the cover root's world rotation, so the sprites do not turn with the facing that
		// the caller sets on the figure.
		CoversRoot.rotation = Quaternion.identity;
		CoverTypes coverInLeft = cover.GetCoverInLeft(x, y);
		// Each side shows at most one sprite, and none when it has neither full nor half cover.
		FullCoverLeft.gameObject.SetActive(coverInLeft == CoverTypes.Full);
		HalfCoverLeft.gameObject.SetActive(coverInLeft == CoverTypes.Half);
		CoverTypes coverInRight = cover.GetCoverInRight(x, y);
		FullCoverRight.gameObject.SetActive(coverInRight == CoverTypes.Full);
		HalfCoverRight.gameObject.SetActive(coverInRight == CoverTypes.Half);
		CoverTypes coverInFront = cover.GetCoverInFront(x, y);
		FullCoverFront.gameObject.SetActive(coverInFront == CoverTypes.Full);
		HalfCoverFront.gameObject.SetActive(coverInFront == CoverTypes.Half);
		CoverTypes coverInBack = cover.GetCoverInBack(x, y);
		FullCoverBack.gameObject.SetActive(coverInBack == CoverTypes.Full);
		HalfCoverBack.gameObject.SetActive(coverInBack == CoverTypes.Half);
	}

	public void Hide()
	{
		if (isVisible)
		{
			isVisible = false;
		}
	}

	private void Reset()
	{
		// Unity editor callback that fills the renderer list from the children.
		Renderers = GetComponentsInChildren<Renderer>();
	}

	private void Start()
	{
		color = Renderers[0].sharedMaterial.color;
		for (int i = 0; i < Renderers.Length; i++)
		{
			materials.AddRange(Renderers[i].materials);
		}
	}

	private void Update()
	{
		if (isVisible)
		{
			alpha = Mathf.Clamp01(alpha + Time.deltaTime * FadeInSpeed);
		}
		else
		{
			alpha = Mathf.Clamp01(alpha - Time.deltaTime * FadeOutSpeed);
			// At zero alpha, the outline is removed and the object deactivated, which stops Update
			// until Show reactivates it.
			if (alpha == 0f)
			{
				outline.ClearOutline();
				outline = null;
				base.gameObject.SetActive(value: false);
			}
		}
		color.a = alpha;
		for (int i = 0; i < materials.Count; i++)
		{
			materials[i].color = color;
		}
		if (outline != null)
		{
			outline.Color = new Color(1f, 1f, 1f, alpha);
		}
		SetCoverAlpha();
	}

	private void SetCoverAlpha()
	{
		Color color = new Color(1f, 1f, 1f, alpha);
		FullCoverLeft.color = color;
		FullCoverRight.color = color;
		FullCoverFront.color = color;
		FullCoverBack.color = color;
		HalfCoverLeft.color = color;
		HalfCoverRight.color = color;
		HalfCoverFront.color = color;
		HalfCoverBack.color = color;
	}
}
