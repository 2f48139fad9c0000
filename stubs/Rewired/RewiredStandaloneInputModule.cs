// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule: the UI input module; holds which pointer
// kinds are allowed (no pointer is polled) and, each frame, sends a press of player 0's submit action to the
// selected object of its EventSystem. Like every input module it requires an EventSystem on its object.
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
        // The submit action of the input configuration, which the game's InputActions number: Submit is 0.
        [SerializeField] private int m_SubmitActionId = 0;

        public bool allowMouseInput { get { return m_allowMouseInput; } set { m_allowMouseInput = value; } }
        public bool allowMouseInputIfTouchSupported { get { return m_allowMouseInputIfTouchSupported; } set { m_allowMouseInputIfTouchSupported = value; } }
        public bool allowTouchInput { get { return m_allowTouchInput; } set { m_allowTouchInput = value; } }

        /// <summary>
        /// Sends only submit; Rewired's module also moves the selection, sends cancel and drives
        /// pointers.
        /// </summary>
        private void Update()
        {
            var eventSystem = GetComponent<EventSystem>();
            if (ReInput.players.GetPlayer(0).GetButtonDown(m_SubmitActionId))
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }
    }
}
