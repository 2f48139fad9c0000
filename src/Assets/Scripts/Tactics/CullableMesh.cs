/*
 * Component with no fields or methods; attaching it adds no behaviour of its own.
 */
using UnityEngine;

public class CullableMesh : MonoBehaviour
{
}
