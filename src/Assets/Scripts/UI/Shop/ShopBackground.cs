/*
 * Forwards its AnimationEnded call to the ShopWindow's OnIntroAnimationEnded.
 */
using UnityEngine;

public class ShopBackground : MonoBehaviour
{
    [SerializeField]
    private ShopWindow ShopWindow;

    public void AnimationEnded()
    {
        ShopWindow.OnIntroAnimationEnded();
    }
}
