/*
 * Callback contract that receives the light intensity, the light color and the ambient color when
 * the light changes.
 */
using UnityEngine;

public interface ITacticsLightChangeListener
{
    void OnLightChanged(float lightIntensity, Color lightColor, Color ambientColor);
}
