// Stand-in for TMPro.TextMeshProUGUI and TextMeshPro: the UI and the world-space text components (no mesh is built).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
        public void ForceMeshUpdate() { }
    }

    public class TextMeshPro : TMP_Text { }
}
