// Stand-in for Rewired.ControllerExtensions.IDualShock4Extension: the DualShock 4 extension interface (no such pad
// is connected here, so none is ever returned).
using UnityEngine;

namespace Rewired.ControllerExtensions
{
    public interface IDualShock4Extension : IControllerVibrator
    {
        Vector3 GetAccelerometerValue();
    }
}
