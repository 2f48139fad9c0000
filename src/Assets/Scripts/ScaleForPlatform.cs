/*
 * On Awake, applies a fixed local scale to the object when it runs on one of the listed platforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScaleForPlatform : MonoBehaviour
{
    [SerializeField]
    List<RuntimePlatform> Platforms;

    [SerializeField]
    Vector3 Scale = new Vector3(1.0f, 1.0f, 1.0f);

    void Awake()
    {
        // Listing WindowsPlayer also covers the x86 and x64 Windows Store players.
        if (Platforms.Contains(RuntimePlatform.WindowsPlayer))
        {
            Platforms.Add(RuntimePlatform.WSAPlayerX86);
            Platforms.Add(RuntimePlatform.WSAPlayerX64);
        }
        if (Platforms.Contains(Application.platform))
        {
            transform.localScale = Scale;
        }
    }
}
