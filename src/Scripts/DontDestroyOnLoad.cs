/*
 * Unparents the object, as DontDestroyOnLoad needs a root object, then keeps it across scene
 * loads.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    private void Awake()
    {
        transform.SetParent(null, false);
        DontDestroyOnLoad(gameObject);
    }
}
