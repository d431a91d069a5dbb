// Stand-in for NGUI (UI2DSpriteAnimation): steps through sprite frames on the UI2DSprite beside it.
using UnityEngine;

public class UI2DSpriteAnimation : MonoBehaviour
{
    public int framerate = 20;
    public bool ignoreTimeScale = true;
    public bool loop = true;
    public Sprite[] frames;

    protected int mIndex;
    protected float mElapsed;

    protected void Update()
    {
        if (frames == null || frames.Length == 0 || framerate <= 0)
            return;

        mElapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float frameTime = 1f / framerate;
        while (mElapsed >= frameTime)
        {
            mElapsed -= frameTime;
            if (mIndex + 1 >= frames.Length && !loop)
            {
                enabled = false;
                return;
            }
            IncreaseIndexLooping(1);
        }
    }

    /// <summary>Moves the animation by count frames (either way), wrapping around the frame list.</summary>
    public void IncreaseIndexLooping(int count)
    {
        if (frames == null || frames.Length == 0)
            return;

        mIndex = ((mIndex + count) % frames.Length + frames.Length) % frames.Length;
        UI2DSprite sprite = GetComponent<UI2DSprite>();
        if (sprite != null)
            sprite.sprite2D = frames[mIndex];
    }
}
