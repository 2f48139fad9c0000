/*
 * Shows a window on a grid edge and drives its animator through open, closed and broken states,
 * running a stored callback once when an animation reports its end. One break-effect object,
 * loaded by CreateWindowBreakAnimation into a static field, is shared by every window. Break
 * parents it to the breaking window and OnWindowBreakAnimationEnded detaches it, so
 * CreateWindowBreakAnimation must have finished before any Break.
 */
using System;
using System.Collections;
using UnityEngine;

public class TacticsDoorWindow : MonoBehaviour
{
    public static GameObject WindowBreak = null;

    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private Vector3 WindowBreakPosition;
    [SerializeField]
    private Vector3 WindowBreakRotation;

    private static string WindowBreakPrefabName = "window_frame009";

    private Action callback;

    public int EdgeIndex { get; private set; }

    public WindowStates State { get; private set; }

    public void Initialize(BattleGrid grid, int edgeIndex, bool isRised)
    {
        EdgeIndex = edgeIndex;
        EdgePosition edge = grid.GetEdgeByIndex(edgeIndex);
        transform.position = edge.GetWorldPosition3D();

        if (isRised == true)
        {
            var pos = transform.position;
            pos.y += 0.7f;
            transform.position = pos;
        }

        // S edges keep the default rotation; every other edge direction is turned 90 degrees.
        transform.rotation = edge.Direction == EdgeDirection.S ? Quaternion.identity : Quaternion.Euler(0f, 90, 0f);


        EdgeTypes edgeType = grid.Edges[edgeIndex];
        // Edges already open on the grid, whether door or window, start in the open pose with no
        // callback.
        if (edgeType == EdgeTypes.DoorOpen || edgeType == EdgeTypes.WindowOpen)
        {
            Animator.SetTrigger("OpenInstantly");
        }
    }

    public static IEnumerator CreateWindowBreakAnimation()
    {
        yield return GameAssetBundleManager.WaitWhileLoading();
        
        // Initialize our loader to load prefabs for window.
        AssetBundleLoadAssetOperation windowBreakPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, WindowBreakPrefabName);
        yield return windowBreakPrefabRequest;

        WindowBreak = UnityEngine.GameObject.Instantiate(windowBreakPrefabRequest.asset) as GameObject;
        WindowBreak.name = WindowBreakPrefabName;
    }

    public void Open(Action callback)
    {
        this.callback = callback;
        Animator.SetTrigger("Open");
        State = WindowStates.Open;
    }

    public void Break(Action callback)
    {
        WindowBreak.transform.parent = base.gameObject.transform;
        WindowBreak.transform.localPosition = WindowBreakPosition;
        WindowBreak.transform.localRotation = Quaternion.identity;
        WindowBreak.transform.Rotate(WindowBreakRotation);

        this.callback = callback;
        // Rebind resets the animator before the break trigger, so the break plays from the start
        // whatever state the window was in.
        Animator.Rebind();
        Animator.SetTrigger("Break");
        State = WindowStates.Broken;
    }

    public void OnWindowBreakAnimationEnded()
    {
        WindowBreak.transform.parent = null;
        Animator.Rebind();
        // Rebinding again and jumping to Broken leaves the window in its final pose once the
        // shared effect is detached.
        Animator.Play(Animator.StringToHash("Broken"));
    }

    public void Close()
    {
        Animator.SetTrigger("Close");
        State = WindowStates.Closed;
    }

    public void OnActionEnded()
    {
        Action action = callback;
        callback = null;
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Restores a saved state and updates the grid edge to match, with no callbacks. Closed goes
    /// through CloseWindow, while Open and Broken go through OpenDoorOrWindow. A call with the
    /// current state returns early.
    /// </summary>
    public void LoadState(BattleGrid grid, WindowStates state)
    {
        if (state == State)
        {
            return;
        }

        State = state;

        switch (state)
        {
            case WindowStates.Closed:
                Close();
                grid.CloseWindow(EdgeIndex);
                break;

            case WindowStates.Open:
                Open(null);
                grid.OpenDoorOrWindow(EdgeIndex);
                break;

            case WindowStates.Broken:
                Break(null);
                grid.OpenDoorOrWindow(EdgeIndex);
                break;

            default:
                throw new Exception("Invalid State");
        }
    }
}
