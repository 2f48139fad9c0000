/*
 * On Awake, deactivates its GameObject unless the current platform is in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableForPlatform : MonoBehaviour
{
    [SerializeField]
    List<RuntimePlatform> Platforms;

    void Awake()
    {
        // WindowsPlayer also stands for the x86 and x64 Windows Store players.
        if(Platforms.Contains(RuntimePlatform.WindowsPlayer))
        {
            Platforms.Add(RuntimePlatform.WSAPlayerX86);
            Platforms.Add(RuntimePlatform.WSAPlayerX64);
        }
        if (!Platforms.Contains(Application.platform))
        {
            gameObject.SetActive(false);
        }
    }
}
