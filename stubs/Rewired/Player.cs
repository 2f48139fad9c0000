// Stand-in for Rewired.Player: a player's actions (by action id) read from no device: buttons read false and axes 0
// unless a test presses them (SetButton / SetAxis, stand-in only), through the keyboard unless another controller
// is named; the controller that pressed last is the last active one. Down/up reads are true in the frame after the
// change, as Rewired's input update comes at the start of a frame.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        private readonly Dictionary<int, (float value, float previous, int frame)> actions = new Dictionary<int, (float, float, int)>();

        internal Player() { controllers = new ControllerHelper(); }

        public readonly ControllerHelper controllers;

        // Stand-in only: a test presses (true) or releases (false) the button of an action.
        public void SetButton(int actionId, bool pressed, Controller controller = null) => SetAxis(actionId, pressed ? 1f : 0f, controller);

        // Stand-in only: a test sets the value of an action (an axis: -1..1; a button: 1 pressed, 0 released).
        public void SetAxis(int actionId, float value, Controller controller = null)
        {
            actions[actionId] = (value, Current(actionId), EnginePlayer.Frame);
            controller = controller ?? ReInput.keyboard;
            controller.held.Remove(actionId);
            if (value != 0f)
            {
                controller.held.Add(actionId);
                controllers.lastActive = ReInput.lastActive = controller;
            }
        }

        private float Current(int actionId) => State(actionId).current;

        // The value in this frame, and the value in the frame before.
        private (float current, float previous) State(int actionId)
        {
            if (!actions.TryGetValue(actionId, out var a)) return (0f, 0f);
            return EnginePlayer.Frame > a.frame ? (a.value, EnginePlayer.Frame == a.frame + 1 ? a.previous : a.value) : (a.previous, a.previous);
        }

        internal void Clear() => actions.Clear();

        public float GetAxis(int actionId) => Current(actionId);
        public float GetAxisRaw(int actionId) => Current(actionId);
        public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName) => Vector2.zero;
        public bool GetButton(int actionId) => Current(actionId) > 0f;
        public bool GetButtonDown(int actionId) { var s = State(actionId); return s.current > 0f && s.previous <= 0f; }
        public bool GetNegativeButtonDown(int actionId) { var s = State(actionId); return s.current < 0f && s.previous >= 0f; }

        public bool GetAnyButton()
        {
            foreach (int a in actions.Keys) if (State(a).current != 0f) return true;
            return false;
        }

        public bool GetAnyButtonDown()
        {
            foreach (int a in actions.Keys) { var s = State(a); if (s.current != 0f && s.previous == 0f) return true; }
            return false;
        }

        public bool GetAnyButtonUp()
        {
            foreach (int a in actions.Keys) { var s = State(a); if (s.current == 0f && s.previous != 0f) return true; }
            return false;
        }

        public sealed class ControllerHelper
        {
            private readonly List<Controller> assigned = new List<Controller> { ReInput.keyboard, ReInput.mouse };
            internal Controller lastActive;

            internal ControllerHelper() { maps = new MapHelper(); }

            public readonly MapHelper maps;

            public IList<Joystick> Joysticks => assigned.FindAll(c => c is Joystick).ConvertAll(c => (Joystick)c);
            public int joystickCount => Joysticks.Count;

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (removeFromOtherPlayers) ReInput.controllers.RemoveControllerFromAllPlayers(controller, true);
                if (!assigned.Contains(controller)) assigned.Add(controller);
            }

            public void RemoveController(Controller controller) => assigned.Remove(controller);

            public Controller GetController(ControllerType controllerType, int controllerId) => assigned.Find(c => c.type == controllerType && c.id == controllerId);
            public T GetControllerWithTag<T>(string tag) where T : Controller => null;
            public Controller GetLastActiveController() => lastActive;

            public sealed class MapHelper
            {
                private readonly Dictionary<(ControllerType, int, int, int), ControllerMap> maps = new Dictionary<(ControllerType, int, int, int), ControllerMap>();

                internal MapHelper() { }

                // A player's map for a controller, category and layout (made empty when first asked for).
                public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
                {
                    var key = (controllerType, controllerId, categoryId, layoutId);
                    if (!maps.TryGetValue(key, out var map)) maps[key] = map = new ControllerMap(categoryId);
                    return map;
                }

                public int SetMapsEnabled(bool state, int categoryId)
                {
                    int count = 0;
                    foreach (var map in maps.Values) if (map.categoryId == categoryId) { map.enabled = state; count++; }
                    return count;
                }
            }
        }
    }
}
