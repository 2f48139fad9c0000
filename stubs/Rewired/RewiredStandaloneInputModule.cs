// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule: the UI input module; holds which pointer
// kinds are allowed (no device is polled). Like every input module it requires an EventSystem on its object.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    [RequireComponent(typeof(EventSystem))]
    public class RewiredStandaloneInputModule : UIBehaviour
    {
        [SerializeField] private bool m_allowMouseInput = true;
        [SerializeField] private bool m_allowMouseInputIfTouchSupported = true;
        [SerializeField] private bool m_allowTouchInput = true;

        public bool allowMouseInput { get { return m_allowMouseInput; } set { m_allowMouseInput = value; } }
        public bool allowMouseInputIfTouchSupported { get { return m_allowMouseInputIfTouchSupported; } set { m_allowMouseInputIfTouchSupported = value; } }
        public bool allowTouchInput { get { return m_allowTouchInput; } set { m_allowTouchInput = value; } }
    }
}
