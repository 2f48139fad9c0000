/*
 * A toggle list entry that plays a sound, raises OnSelected and sets an animator flag when its
 * Toggle turns on. It also switches on the toggle of the object that is selected when a move event
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

public class ToggleListItem : ListUIItem, IMoveHandler
{
	[SerializeField]
	private TextMeshProUGUI Target;

	[SerializeField]
	private UnityEvent OnSelected;

	[SerializeField]
	private AudioSource SelectSound;

	[SerializeField]
	private Animator Animator;

	private Toggle toggle;

	private static int IsOnHash = Animator.StringToHash("IsOn");

	protected override void Awake()
	{
		base.Awake();

		this.toggle = GetComponent<Toggle>();
		this.toggle.onValueChanged.AddListener(this.OnValueChanged);
	}

	private void OnEnable()
	{
		// Only the entry at sibling index 1 starts on. The animator is set directly because
		// assigning an unchanged isOn value raises no change event.
		this.toggle.isOn = this.transform.GetSiblingIndex() == 1;
		Animator.SetBool(IsOnHash, this.toggle.isOn);
	}

	void IMoveHandler.OnMove(AxisEventData eventData)
	{
		// Fix for supporting simple navigation
		ToggleListItem item = eventData.selectedObject.GetComponent<ToggleListItem>();

		if (item != null)
		{
			item.toggle.isOn = true;
		}
	}

	private void OnValueChanged(bool value)
	{
		if (value)
		{
			this.SelectSound.Play();
		}

		if (value && this.OnSelected != null)
		{
			this.OnSelected.Invoke();
		}

		Animator.SetBool(IsOnHash, value);
	}
}
