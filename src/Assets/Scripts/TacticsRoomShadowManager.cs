/*
 * Draws room shadows for the renderers currently in view, on a camera's command buffer that runs
 * before forward transparent rendering. TacticsRoomShadow components report to one static
 * instance, which keeps a list of visible renderers. Before each render, the buffer is
 * re-recorded: each visible renderer on a grid cell inside a room is drawn again with the shadow
 * material, and _LightPosition is set to its room's centre. Nothing is drawn until Initialize
 * provides a Battle.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class TacticsRoomShadowManager : MonoBehaviour
{
    [SerializeField]
    private Shader RoomShadowShader;

    [SerializeField]
    private Camera Camera;

    private Battle battle;

    private List<Renderer> renderers = new List<Renderer>();
    private List<Renderer> visibleRenderers = new List<Renderer>();

    /// <summary>
    /// The static calls below do nothing while no manager has woken, and Awake lets the most recent
    /// manager replace any earlier one.
    /// </summary>
    private static TacticsRoomShadowManager instance;

    private CommandBuffer commandBuffer;
    private Material material;
    private MaterialPropertyBlock tempPropertyBlock;
    private static int LightPositionId = -1;

    public void Initialize(Battle battle)
    {
        this.battle = battle;
    }

    public static void RegisterObject(Renderer renderer)
    {
        if(instance == null)
        {
            return;
        }
        instance.renderers.Add(renderer);
    }

    public static void OnObjectVisible(Renderer renderer)
    {
        if(instance == null)
        {
            return;
        }
        instance.visibleRenderers.Add(renderer);
    }

    public static void OnObjectInvisible(Renderer renderer)
    {
        if(instance == null)
        {
            return;
        }
        instance.visibleRenderers.Remove(renderer);
    }

    private void Reset()
    {
        Camera = GetComponent<Camera>();
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if(instance == this)
        {
            instance = null;
        }
    }

    private void OnPreRender()
    {
        if(battle == null)
        {
            return;
        }

        // The buffer is created and added to the camera only once; after that it is cleared and
        // refilled every frame.
        if(commandBuffer == null)
        {
            commandBuffer = new CommandBuffer();
            commandBuffer.name = "Tactics Room Shadow";
            Camera.AddCommandBuffer(CameraEvent.BeforeForwardAlpha, commandBuffer);

            if(LightPositionId == -1)
            {
                LightPositionId = Shader.PropertyToID("_LightPosition");
            }

            tempPropertyBlock = new MaterialPropertyBlock();
        }

        commandBuffer.Clear();

        if(material == null)
        {
            material = new Material(RoomShadowShader);
        }

        for (int i=0; i<visibleRenderers.Count; i++)
        {
            Renderer renderer = visibleRenderers[i];
            // Reads the renderer's existing block first, so setting _LightPosition keeps any other
            // per-renderer properties.
            renderer.GetPropertyBlock(tempPropertyBlock);
            Vector3? lightPos = GetObjectRoomLightPos(renderer);
            // Renderers outside the grid or in a cell with no room are left out of the buffer.
            if (lightPos != null)
            {
                tempPropertyBlock.SetVector(LightPositionId, lightPos.Value);
                renderer.SetPropertyBlock(tempPropertyBlock);
                commandBuffer.DrawRenderer(renderer, material);
            }
        }
    }

    private Vector3? GetObjectRoomLightPos(Renderer renderer)
    {
        Vector3 v = renderer.transform.position;
        CellData c = battle.grid.GetCellByWorldCoords(v);
        if (c == null)
        {
            return null;
        }
        int index = battle.grid.GetCellIndex(c.PositionX, c.PositionY);
        // Room IDs start at 1 and index RoomBounds with an offset of one; 0 means the cell belongs
        // to no room.
        int roomId = battle.grid.CellRoomIds[index];

        // No room
        if(roomId == 0)
        {
            return null;
        }

        GridBounds bounds = battle.grid.RoomBounds[roomId - 1];
        v = bounds.Center;
        // The light sits at the room's centre at a fixed height of 4.
        v.y = 4;
        return v;
    }
}
