/*
 * Shows the title, description, icon and noise hint of one action and fades its panel in or out.
 * Show and Hide only set isVisible. Update moves the canvas group alpha towards 1 or 0 by
 * FadeSpeed per unscaled second, so a full fade takes a third of a second, and it deactivates the
 * object once faded out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RadialMenuActionInfo : MonoBehaviour
{
	[SerializeField]
	private Image Icon = null;
	[SerializeField]
	private TextMeshProUGUI Title = null;
	[SerializeField]
	private TextMeshProUGUI Description = null;
	[SerializeField]
	private CanvasGroup Group = null;
	[SerializeField]
	private GameObject QuietHint = null;
	[SerializeField]
	private GameObject NoiseHint = null;

	private bool isVisible;
	private const float FadeSpeed = 3;
	

	public void Show(TacticsAction action)
	{
		Title.text = action.Title;

		if (action.AdditionalInfo != null)
		{
			// The additional info is appended after two line breaks, inside rich-text tags that
			// restyle it.
			Description.text = action.Description +
			                   "<color=#cf5d28><size=80%><line-height=80%><b>\n\n" + action.AdditionalInfo;
		}
		else
		{
			Description.text = (action.Description);
		}
		
		Icon.sprite = action.Icon;

		isVisible = true;
		gameObject.SetActive(true);

		QuietHint.SetActive(!action.IsNoisy);
		NoiseHint.SetActive(action.IsNoisy);
	}
	
	public void Hide()
	{
		// The hidden state is forced at once only when the panel is already faded and inactive.
		// Otherwise Update finishes the fade.
		if (Group.alpha == 0f && !gameObject.activeSelf)  
		{
			Group.alpha = 0f;
			gameObject.SetActive(false);
			isVisible = false;
		}
		else
		{
			isVisible = false;
		}
	}

	private void Awake()
	{
		Group.alpha = 0;
		isVisible = false;
	}

	private void Update()
	{
		var tempValue = Group.alpha;
		if (isVisible)
		{
			tempValue += FadeSpeed * Time.unscaledDeltaTime;
		}
		else
		{
			tempValue -= FadeSpeed * Time.unscaledDeltaTime; 
		}
		tempValue = Mathf.Clamp01(tempValue);
		Group.alpha = tempValue;
		
		if (!isVisible && tempValue == 0f)
		{
			gameObject.SetActive(false);
		}
	}
}
