// Stand-in for TMPro.FontStyles and TMPro.TextAlignmentOptions (the values the game uses).
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Strikethrough = 64 }

    public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }
}
