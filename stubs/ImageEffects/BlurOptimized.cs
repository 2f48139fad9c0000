// Stand-in for UnityStandardAssets.ImageEffects.BlurOptimized (Standard Assets image effect): holds its settings;
// no image is blurred.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        public bool PauseOnFullBlur;
    }
}
