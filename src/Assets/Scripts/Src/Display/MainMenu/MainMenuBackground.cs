/*
 * Plays the main-menu background intro and then drives the parallax layers. Play starts the intro
 * animation and waits until OnAnimationEnded has been called, which also begins fading parallax
 * strength in. From then on, LateUpdate turns the current input into an offset in the range -1 to
 * 1 every frame and passes it to each layer.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class MainMenuBackground : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private MainMenuParallax[] Parallaxes;

    private bool animationEnded;
    private Vector2 gamepadMovement;
    private Vector2 accelerometerSmoothness;

    public IEnumerator Play()
    {
        this.Animator.Play("Animation");
        yield return new WaitUntil(() => this.animationEnded == true);
    }

    public void OnAnimationEnded()
    {
        this.animationEnded = true;
        this.StartCoroutine(this.Parallax());
    }

    private IEnumerator Parallax()
    {
        float amount = 0.0f;
        while (amount < 1.0f)
        {
            // At 0.5 per second, the fade-in lasts two seconds.
            amount = Mathf.Clamp01(amount + Time.deltaTime * 0.5f);
            foreach (var parallax in this.Parallaxes)
            {
                parallax.Amount = amount;
            }
            yield return null;
        }

        yield return null;
    }

    private void LateUpdate()
    {
        if (this.animationEnded == false)
        {
            return;
        }
        
        Vector2 movement;
        if (InputManager.UsingGamepad == true)
        {
            if (InputManager.CurrentDevice == InputDevices.NintendoController || InputManager.CurrentDevice == InputDevices.PlayStationController)
            {
                Vector2 current = Vector2.zero;
                // Motion-capable controllers tilt the view. The x acceleration is scaled by 4 and
                // the y minus z difference by 2, both are clamped, and the result is smoothed over
                // about 0.1 s; for example, accel x 0.1 gives 0.4.
                Vector3 accel = InputManager.GetAcceleration();

                current.x = accel.x * 4f;
                current.y = (accel.y - accel.z) * 2f;
                current.x = Mathf.Clamp(current.x, -1f, 1f);
                current.y = Mathf.Clamp(current.y, -1f, 1f);

                this.gamepadMovement = Vector2.SmoothDamp(this.gamepadMovement, current, ref this.accelerometerSmoothness, 0.1f);
            }
            else
            {
                Vector2 current = new Vector2(InputManager.GetAxisRaw(InputActions.MapHorizontal), InputManager.GetAxisRaw(InputActions.Mapvertical));
                // Other gamepads move the offset like a cursor, at 4 per second for each unit of
                // stick axis, so it stays where the stick leaves it.
                this.gamepadMovement += current * Time.deltaTime * 4.0f;

                this.gamepadMovement.x = Mathf.Clamp(this.gamepadMovement.x, -1.0f, 1.0f);
                this.gamepadMovement.y = Mathf.Clamp(this.gamepadMovement.y, -1.0f, 1.0f);
            }
            movement = this.gamepadMovement;
        }
        else
        {
            Vector2 mousePos = InputManager.MousePosition;
             Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            // The mouse offset from the screen centre is normalized so that the edges map to ±1;
            // for example, x 1440 on a screen 1920 wide gives 0.5.
            movement = mousePos - screenSize / 2.0f;
            movement /= screenSize / 2.0f;

            movement.x = Mathf.Clamp(movement.x, -1.0f, 1.0f);
            movement.y = Mathf.Clamp(movement.y, -1.0f, 1.0f);
            // Stored so that switching to a stick gamepad continues from the mouse offset instead
            // of jumping.
            this.gamepadMovement = movement;
        }

        foreach (var parallax in this.Parallaxes)
        {
            parallax.Movement = movement;
        }
    }
}
