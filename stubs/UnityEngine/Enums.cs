// Stand-in for the engine enums HideFlags, RuntimePlatform and SystemLanguage (the values the game and tests use).
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, DontSave = 52 }

    public enum RuntimePlatform
    {
        OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
        WSAPlayerX86 = 18, WSAPlayerX64 = 19, PS4 = 25, XboxOne = 27, Switch = 32
    }

    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Russian = 30 }
}
