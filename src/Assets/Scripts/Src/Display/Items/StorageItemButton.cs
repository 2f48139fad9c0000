/*
 * Adds nothing to BaseItemButton; it gives storage item buttons a component type of their own.
 */
using UnityEngine;

public class StorageItemButton : BaseItemButton
{
}
