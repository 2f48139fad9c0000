/*
 * Component that stores one 2D cell coordinate on its GameObject.
 */
using UnityEngine;

public class TacticsCullingCell : MonoBehaviour
{
	public Vector2 cell;
}
