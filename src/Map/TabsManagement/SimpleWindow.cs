/*
 * A window singleton whose behavior comes entirely from BaseWindowSingleton<SimpleWindow>.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleWindow : BaseWindowSingleton<SimpleWindow>
{

}
