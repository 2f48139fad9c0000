/*
 * Component that only stores a 2D scale value on its GameObject.
 */
using UnityEngine;


public class TextureScaleValue : MonoBehaviour
{
	public Vector2 scale;
}
