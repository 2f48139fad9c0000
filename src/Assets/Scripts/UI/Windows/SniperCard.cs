/*
 * Exposes the sniper from the global game state through a private property.
 */
using UnityEngine;

public class SniperCard : MonoBehaviour
{
    private Sniper Sniper => GameManager.State.Sniper;

    public void Initialize()
    {
    }
}
