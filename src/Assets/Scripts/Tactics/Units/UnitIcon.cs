/*
 * Keeps a sprite icon facing the camera and sets its colour, hiding it whenever that colour is
 * fully transparent.
 */
using UnityEngine;

public class UnitIcon : MonoBehaviour
{
    [SerializeField] SpriteRenderer Sprite;

    Quaternion r;

    public bool RendererEnabled { get => Sprite.enabled; set => Sprite.enabled = value; }

    public void Initialize(Battle battle)
    {
        var cameraTransform = battle.CameraController.GameCamera.transform;
        // The camera's rotation is captured once here and applied every LateUpdate, so the icon
        // ignores its parent's rotation.
        r = Quaternion.LookRotation(cameraTransform.forward, cameraTransform.up);
    }

    private void Reset()
    {
        Sprite = GetComponent<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        transform.rotation = r;
    }

    public void SetColor(Color color)
    {
        this.Sprite.color = color;
        // An alpha of zero turns the renderer off.
        this.Sprite.enabled = color.a > 0;
    }
}
