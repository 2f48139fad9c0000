/*
 * Shows one objective row with an icon, a label and an opacity taken from an ObjectiveState, and
 * keeps a drop-shadow copy of the label lined up with it. UpdateFromObjective shows the final
 * state with the animator off. The Show*Animation methods reset the row to the unchecked look and
 * play an animator state, and OnAnimationEnded turns the animator off again. Update lines the
 * shadow up again each frame for one second after every text change.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveItem : MonoBehaviour
{
		public ObjectiveState Objective { get; set; }

		#region SerializedFields
		
#pragma warning disable 649

		[SerializeField]
		private CanvasGroup CanvasGroup;
		[SerializeField]
		private TextMeshProUGUI Text;
		[SerializeField]
		private RectTransform TextRect;
		[SerializeField]
		private TextMeshProUGUI TextShadow;
		[SerializeField]
		private RectTransform TextShadowRect;
		[SerializeField]
		private Image Icon;
		[SerializeField]
		private Sprite CheckedIcon;
		[SerializeField]
		private Sprite UnchekedIcon;
		[SerializeField]
		private Sprite FailedIcon;
		[SerializeField]
		private Animator Animator;

#pragma warning restore 649

		#endregion
		
		public void UpdateFromObjective()
		{
				// With the animator off, the sprite and alpha set below are not overwritten by
				// animated values.
				if (Animator != null)
						Animator.enabled = false;

				gameObject.SetActive( !Objective.IsHidden );

				// Failed wins if both flags are set.
				if(Objective.IsFailed)
						SetIcon( ObjectiveItemStates.Failed );
				else if(Objective.IsSuccessful)
						SetIcon( ObjectiveItemStates.Checked );
				else
						SetIcon( ObjectiveItemStates.Unchecked );

				SetText( Objective.Text );

				// Finished objectives, whether failed or successful, are dimmed to half opacity.
				CanvasGroup.alpha = (Objective.IsFailed || Objective.IsSuccessful) ? 0.5f : 1.0f;
		}

		public void ShowFailAnimation()
		{
				// Starts the clip from the look the row had before the outcome: full opacity and
				// the unchecked icon.
				CanvasGroup.alpha = 1.0f;
				Icon.sprite = UnchekedIcon;

				Animator.enabled = true;
				Animator.Play("Fail");
		}

		public void ShowSuccessAnimation()
		{
				CanvasGroup.alpha = 1.0f;
				Icon.sprite = UnchekedIcon;

				Animator.enabled = true;
				Animator.Play("Succeed");
		}

		public void OnAnimationEnded()
		{
				Animator.enabled = false;
		}
		
		public void SetIcon(ObjectiveItemStates icon)
		{
				switch (icon)
				{
						case ObjectiveItemStates.Unchecked:
								Icon.sprite = UnchekedIcon;
								break;
						case ObjectiveItemStates.Checked:
								Icon.sprite = CheckedIcon;
								break;
						case ObjectiveItemStates.Failed:
								Icon.sprite = FailedIcon;
								break;
						default:
								// Reached only for a value outside the three handled states, such
								// as an integer cast to the enum.
								throw new Exception($"Invalid icon: {icon}");
				}
		}

		public void SetText(string text)
		{
				Text.text = text;
				// Rebuilds the text mesh now, so the layout reflects the new string before the
				// shadow is sized from it.
				Text.ForceMeshUpdate();

				if (TextShadow != null)
						TextShadow.text = text;

				UpdateTextShadow();

				// Restarts the one-second window in which Update keeps lining up the shadow.
				timeSinceTextUpdate = 0;
		}

		private void OnEnable()
		{
				if (Animator != null)
						Animator.enabled = false;
		}

		private void Update()
		{
				timeSinceTextUpdate += Time.deltaTime;
				
				// After the first second the per-frame layout work stops until the next SetText.
				if (timeSinceTextUpdate < 1.0f)
				{
						UpdateTextShadow();
				}
		}

		private void UpdateTextShadow()
		{
				// Items with no TextRect skip the shadow. When TextRect is set, TextShadowRect and
				// TextShadow must be set too.
				if (TextRect == null)
						return;

				TextRect.ForceUpdateRectTransforms();
				// The shadow is 1.5 units right and 1.5 down, and it gets the text rect's width
				// and height.
				TextShadowRect.anchoredPosition = TextRect.anchoredPosition + new Vector2(1.5f, -1.5f);
				TextShadowRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, TextRect.rect.width);
				TextShadowRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, TextRect.rect.height);
				TextShadow.ForceMeshUpdate();
		}

		private float timeSinceTextUpdate;
}
