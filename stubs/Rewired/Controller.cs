// Stand-in for Rewired's controllers: Controller and its kinds (the keyboard and mouse, which always exist;
// joysticks, which a test connects with ReInput.ConnectJoystick, and custom controllers, of which none is
// connected here), ControllerType and the template interfaces. A controller's buttons are the actions a test
// presses through it; a joystick keeps the motor levels the game sets.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }

    public interface IControllerTemplate { }
    public interface IControllerTemplateElement { }
    public interface IControllerTemplateAxis : IControllerTemplateElement { }
    public interface IControllerVibrator { }

    public abstract class Controller
    {
        public readonly int id;

        internal Controller(ControllerType type, int id, string name)
        {
            this.type = type;
            this.id = id;
            this.name = name;
        }

        public ControllerType type { get; }
        public string name { get; }
        internal readonly HashSet<int> held = new HashSet<int>();

        public bool isConnected { get; internal set; } = true;
        public virtual bool GetAnyButton() => held.Count > 0;
        public T GetExtension<T>() where T : class => null;
    }

    public abstract class ControllerWithMap : Controller
    {
        internal ControllerWithMap(ControllerType type, int id, string name) : base(type, id, name) { }
    }

    public abstract class ControllerWithAxes : ControllerWithMap
    {
        internal ControllerWithAxes(ControllerType type, int id, string name) : base(type, id, name) { }
        public Vector2 GetAxis2DRaw(int index) => Vector2.zero;
    }

    public sealed class Keyboard : ControllerWithMap
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard") { }
    }

    public sealed class Mouse : ControllerWithAxes
    {
        internal Mouse() : base(ControllerType.Mouse, 0, "Mouse") { }
    }

    public class Joystick : ControllerWithAxes
    {
        internal Joystick(int id, string name) : base(ControllerType.Joystick, id, name) { }
        public bool supportsVibration => true;

        // Stand-in only: the levels the motors run at.
        public float leftMotorLevel { get; private set; }
        public float rightMotorLevel { get; private set; }

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            this.leftMotorLevel = leftMotorLevel;
            this.rightMotorLevel = rightMotorLevel;
        }

        public void StopVibration() => SetVibration(0f, 0f);
    }

    public sealed class CustomController : ControllerWithAxes
    {
        internal CustomController(int id, string name) : base(ControllerType.Custom, id, name) { }
        public void SetAxisValueById(int elementId, float value) { }
        public void SetButtonValueById(int elementId, bool value) { }
    }
}
