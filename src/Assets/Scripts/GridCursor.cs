/*
 * Drives a grid cursor that fades in and out and shows an action-point meter. Show places the
 * cursor at a cell and switches the object on. Hide only clears a flag, and Update then fades the
 * ring out and switches the object off once it is fully transparent. Each frame, Update runs three
 * steps in order: the fade, then easing the meter value toward its target, then turning the meter
 * to face the way the current cop visual faces.
 */
using UnityEngine;

public class GridCursor : MonoBehaviour
{
    [SerializeField]
    private Renderer Cell;

    [SerializeField]
    private Renderer Ring;

    [SerializeField]
    private SpriteRenderer ActionPointsSprite;

    [SerializeField]
    private Transform ActionPointsOrigin;

    [SerializeField]
    private PathVisualizer PathVisualizer;

    [SerializeField]
    private float FadeSpeed = 5;

    /// <summary>
    /// Half the value passed to SetActionPoints; the cell highlight only fades in while this is
    /// above zero.
    /// </summary>
    private float targetActionPoints = 0;

    /// <summary>
    /// World height captured in Awake and added to every cell position given to Show, so the cursor
    /// keeps its authored height above the grid.
    /// </summary>
    private float offsetY;

    private float ringAlpha;
	private float cellAlpha;
    private bool isVisible;

    /// <summary>
    /// Property blocks are created lazily on the first Update and let each renderer get its own
    /// alpha without changing the shared material.
    /// </summary>
    private MaterialPropertyBlock ringPropretyBlock;
	private MaterialPropertyBlock cellPropretyBlock;
    private static int AlphaId;

	/// <summary>
	/// Forces UpdateActionPoints to write the property block at least once, even when the target
	/// and the current value both start at zero.
	/// </summary>
	private bool initialUpdate = false;
    private float actionPoints;
    private MaterialPropertyBlock actionPointsPropertyBlock;
    private static int PositionId;

    public void SetSize(float size)
    {
        transform.localScale = new Vector3(size, size, size);
    }

    public void SetActionPoints(int points)
    {
        // For example, 1 point gives a target of 0.5 and 2 points gives 1.
        targetActionPoints = points / 2f;
    }

    public void Show(Vector3 cellPosition, Vector3 cursorPosition)
    {
        isVisible = true;
        gameObject.SetActive (true);

        cellPosition.y += offsetY;
        // Only the root is raised by offsetY; the ring goes to the exact cursor position.
        transform.position = cellPosition;

        Ring.transform.position = cursorPosition;
    }

    public void Hide()
    {
        isVisible = false;
    }

    private void Awake()
    {
        gameObject.SetActive(false);
        offsetY = transform.position.y;
    }

    private void Update()
    {
        UpdateVisiblity();
        UpdateActionPoints();
        UpdateActionPointsRotation();
    }

    private void UpdateVisiblity()
    {
        if(ringPropretyBlock == null)
        {
            ringPropretyBlock = new MaterialPropertyBlock();
			cellPropretyBlock = new MaterialPropertyBlock();
            AlphaId = Shader.PropertyToID("_Alpha");
        }

        if (isVisible)
        {
            ringAlpha = Mathf.Clamp01(ringAlpha + Time.deltaTime * FadeSpeed);
        }
        else
        {
            ringAlpha = Mathf.Clamp01(ringAlpha - Time.deltaTime * FadeSpeed);

            // Clamp01 makes the fade land on exactly 0, so this equality check is reached; after
            // that Update stops running until Show switches the object back on.
            if (ringAlpha == 0)
            {
                gameObject.SetActive(false);
            }
        }
        ringPropretyBlock.SetFloat(AlphaId, ringAlpha);
        Ring.SetPropertyBlock(ringPropretyBlock);

		// The cell fades out again when the cursor is hidden or the target action points drop to
		// zero, and it is switched off at zero alpha.
		if (isVisible && targetActionPoints > 0)
		{
			cellAlpha = Mathf.Clamp01(cellAlpha + Time.deltaTime * FadeSpeed);
			Cell.gameObject.SetActive(true);
		}
		else
		{
			cellAlpha = Mathf.Clamp01(cellAlpha - Time.deltaTime * FadeSpeed);

			if (cellAlpha == 0)
			{
				Cell.gameObject.SetActive(false);
			}
		}
		cellPropretyBlock.SetFloat(AlphaId, cellAlpha);
		Cell.SetPropertyBlock(cellPropretyBlock);
	}

    private void UpdateActionPointsRotation()
    {
        // Rotation is skipped when there is no path visualizer or no current cop visual, so the
        // meter keeps its last orientation.
        if (PathVisualizer == null)
        {
            return;
        }

        if (PathVisualizer.currentCopVisual == null)
        {
            return;
        }

        ActionPointsOrigin.forward = PathVisualizer.currentCopVisual.transform.forward;
        // When the local x angle is below 180 and not an even number of degrees, 45 is taken off;
        // the next check adds 45 when the angle is above 180.
        if(ActionPointsOrigin.localEulerAngles.x < 180 && ActionPointsOrigin.localEulerAngles.x % 2 != 0)
        {
            ActionPointsOrigin.localEulerAngles = new Vector3(ActionPointsOrigin.localEulerAngles.x - 45, ActionPointsOrigin.localEulerAngles.y, ActionPointsOrigin.localEulerAngles.z);
        }
        if (ActionPointsOrigin.localEulerAngles.x > 180 && ActionPointsOrigin.localEulerAngles.x % 2 != 0)
        {
            ActionPointsOrigin.localEulerAngles = new Vector3(ActionPointsOrigin.localEulerAngles.x + 45, ActionPointsOrigin.localEulerAngles.y, ActionPointsOrigin.localEulerAngles.z);
        }
    }

    private void UpdateActionPoints()
    {
        if(targetActionPoints == actionPoints && initialUpdate)
        {
            return;
        }

        if(!initialUpdate)
        {
            initialUpdate = true;
        }

        float absDelta = Mathf.Abs(targetActionPoints - actionPoints);
        // Uses the same FadeSpeed as the alpha fade. For example, with FadeSpeed 5 and a 0.02 s
        // frame, the step is 0.1, so moving from 0 to 0.5 takes five frames.
        float frameSpeed = Time.deltaTime * FadeSpeed;
        // When the remaining gap fits in one step, the value snaps to the target exactly, so the
        // equality check at the top can return early on later frames.
        if (absDelta <= frameSpeed)
        {
            actionPoints = targetActionPoints;
        }
        else
        {
            // Update over time.
            float sign = Mathf.Sign(targetActionPoints - actionPoints);
            actionPoints += sign * frameSpeed;
            // Keeps the value written to _Position within 0 to 1.
            actionPoints = Mathf.Clamp01(actionPoints);
        }

        if(actionPointsPropertyBlock == null)
        {
            actionPointsPropertyBlock = new MaterialPropertyBlock();
            PositionId = Shader.PropertyToID("_Position");
        }

        actionPointsPropertyBlock.SetFloat(PositionId, actionPoints);
        ActionPointsSprite.SetPropertyBlock(actionPointsPropertyBlock);
    }
}
