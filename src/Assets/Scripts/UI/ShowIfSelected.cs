/*
 * Each frame, Target is active only while the event system's selected object is Selectable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShowIfSelected : MonoBehaviour
{
	[SerializeField] private GameObject Selectable;
	[SerializeField] private GameObject Target;

    void Update()
    {
		Target.SetActive (EventSystem.current.currentSelectedGameObject == Selectable);	
    }
}
