/*
 * A graphic with no mesh that turns raycast targeting on when enabled.
 */
using UnityEngine.UI;

public class UIRaycastCollider : Graphic
{
	protected override void OnEnable()
	{
		base.OnEnable();
		raycastTarget = true;
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
