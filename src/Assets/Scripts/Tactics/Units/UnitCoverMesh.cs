/*
 * Shows the full or half cover indicator on each grid side of a cop, using the cover that its
 * UnitCover last computed. UpdateCoverMesh is called after cover changes; it hides everything when
 * there is no usable cover, and otherwise starts a coroutine that waits for the cop to finish
 * rotating before switching the side objects on. The mesh's rotation is reset to identity so left,
 * right, front and back stay fixed to the grid axes.
 */
using System.Collections;
using UnityEngine;

public class UnitCoverMesh : MonoBehaviour
{
    [SerializeField] GameObject FullCoverLeft;
    [SerializeField] GameObject FullCoverRight;
    [SerializeField] GameObject FullCoverFront;
    [SerializeField] GameObject FullCoverBack;

    [SerializeField] GameObject HalfCoverLeft;
    [SerializeField] GameObject HalfCoverRight;
    [SerializeField] GameObject HalfCoverFront;
    [SerializeField] GameObject HalfCoverBack;

    /// <summary>
    /// The context menu entry lets Reset be run again from the inspector to find the child objects
    /// by name.
    /// </summary>
    [ContextMenu("Setup")]

    void Reset()
    {
        FullCoverLeft = transform.FindChildRecursive("FullCover Left").gameObject;
        FullCoverRight = transform.FindChildRecursive("FullCover Right").gameObject;
        FullCoverFront = transform.FindChildRecursive("FullCover Front").gameObject;
        FullCoverBack = transform.FindChildRecursive("FullCover Back").gameObject;
        HalfCoverLeft = transform.FindChildRecursive("HalfCover Left").gameObject;
        HalfCoverRight = transform.FindChildRecursive("HalfCover Right").gameObject;
        HalfCoverFront = transform.FindChildRecursive("HalfCover Front").gameObject;
        HalfCoverBack = transform.FindChildRecursive("HalfCover Back").gameObject;
    }

    private void LateUpdate()
    {
        // Runs after the parent has rotated each frame, so the indicators stay aligned to the grid
        // rather than to the cop's facing.
        transform.rotation = Quaternion.identity;
    }

    Cop cop;

    public void Initialize(Cop cop)
    {
        this.cop = cop;
    }

    /// <summary>
    /// Updates are skipped while the cop is moving, unless this is the end-of-movement call, and
    /// while it is executing an action. In those cases the previously shown meshes stay as they
    /// are.
    /// </summary>
    public void UpdateCoverMesh(bool atEndOfMovement = false)
    {
        if (!cop.Cover.IsInCover || cop.IsDead || cop.Injury == InjuryBodyParts.Torso || !cop.LegsIsAlright)
        {
            HideCoverMeshes();
            return;
        }

        if (cop.IsMoving && !atEndOfMovement)
        {
            return;
        }

        if (cop.IsExecutingAction)
        {
            return;
        }

        // Unity cannot start a coroutine on an inactive object, so the update is skipped when this
        // object is inactive.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateCoverMeshCoroutine());
        }
    }

    public void HideCoverMeshes()
    {
        FullCoverLeft.SetActive(false);
        HalfCoverLeft.SetActive(false);

        FullCoverRight.SetActive(false);
        HalfCoverRight.SetActive(false);

        FullCoverFront.SetActive(false);
        HalfCoverFront.SetActive(false);

        FullCoverBack.SetActive(false);
        HalfCoverBack.SetActive(false);
    }

    IEnumerator UpdateCoverMeshCoroutine()
    {
        HideCoverMeshes();
        // The cop's state can change while it rotates, so the cover and health conditions are
        // checked again after the wait.
        yield return new WaitWhile(() => cop.IsRotating);

        if (!cop.Cover.IsInCover || cop.IsDead || cop.Injury == InjuryBodyParts.Torso || !cop.LegsIsAlright)
        {
            HideCoverMeshes();
            yield break;
        }

        transform.rotation = Quaternion.identity;

        // Each side shows at most one of its two objects: full, half, or neither for None.
        var left = cop.Cover.GetCoverInLeft(cop.GridX, cop.GridY);
        FullCoverLeft.SetActive(left == CoverTypes.Full);
        HalfCoverLeft.SetActive(left == CoverTypes.Half);

        var right = cop.Cover.GetCoverInRight(cop.GridX, cop.GridY);
        FullCoverRight.SetActive(right == CoverTypes.Full);
        HalfCoverRight.SetActive(right == CoverTypes.Half);

        var front = cop.Cover.GetCoverInFront(cop.GridX, cop.GridY);
        FullCoverFront.SetActive(front == CoverTypes.Full);
        HalfCoverFront.SetActive(front == CoverTypes.Half);

        var back = cop.Cover.GetCoverInBack(cop.GridX, cop.GridY);
        FullCoverBack.SetActive(back == CoverTypes.Full);
        HalfCoverBack.SetActive(back == CoverTypes.Half);
    }
}
