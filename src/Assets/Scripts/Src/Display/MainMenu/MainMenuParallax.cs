/*
 * Moves a transform away from its first recorded position by Movement, scaled by Amount, this
 * layer's Parallax factor and one half.
 */
using UnityEngine;

public class MainMenuParallax : MonoBehaviour
{
    [SerializeField]
    private float Parallax;

    public float Amount { get; set; }
    public Vector2 Movement { get; set; }

    private Vector3? position;

    private void LateUpdate()
    {
        if (this.Amount == 0.0f)
        {
            return;
        }

        // The rest position is captured on the first frame where Amount is no longer zero.
        if (this.position == null)
        {
            this.position = this.transform.position;
        }

        var targetPos = this.position.Value;
        targetPos += this.Amount * this.Parallax * (Vector3)this.Movement * 0.5f;
        this.transform.position = targetPos;
    }
}
