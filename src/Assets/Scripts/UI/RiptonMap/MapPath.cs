/*
 * Pairs two map locations with the path object drawn between them.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class MapPath
{
    public RiptonMapLocations Location1;
    public RiptonMapLocations Location2;
    public GameObject Path;
}
