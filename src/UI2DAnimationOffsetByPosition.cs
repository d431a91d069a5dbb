/*
 * On enable, shifts the looping index by factor times local x; for example, x 0.32 gives 3.
 */
using UnityEngine;

public class UI2DAnimationOffsetByPosition : MonoBehaviour {

    [SerializeField]
    protected UI2DSpriteAnimation spriteAnimation;

    public static float factor = 10f;

    void OnEnable() {
        if(spriteAnimation == null) {
            return;
        }

        spriteAnimation.IncreaseIndexLooping(Mathf.RoundToInt(factor * transform.localPosition.x));
    }

}
