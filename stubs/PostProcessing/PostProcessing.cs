// Stand-in for UnityEngine.PostProcessing (Post-Processing Stack v1) as the game uses it: a profile of effect models
// that hold their enabled flags and settings; no image is processed.
namespace UnityEngine.PostProcessing
{
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public class AmbientOcclusionModel : PostProcessingModel { }
    public class AntialiasingModel : PostProcessingModel { }
    public class BloomModel : PostProcessingModel { }
    public class ChromaticAberrationModel : PostProcessingModel { }
    public class DepthOfFieldModel : PostProcessingModel { }

    public class ColorGradingModel : PostProcessingModel
    {
        /// <summary>
        /// Only postExposure is held here; the package's BasicSettings also carries temperature,
        /// tint, hue shift, saturation and contrast.
        /// </summary>
        public struct BasicSettings
        {
            public float postExposure;
        }

        public struct Settings
        {
            public BasicSettings basic;
        }

        public Settings settings { get; set; }
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public BloomModel bloom = new BloomModel();
        public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
