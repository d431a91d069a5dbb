// Stand-in for NGUI (UITweener): moves a 0..1 factor over its duration after its delay and hands it to the subclass.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;
    public bool ignoreTimeScale = true;

    protected float mFactor;
    protected float mDirection = 1f;
    protected float mWait;

    public void PlayForward()
    {
        Play(1f);
    }

    public void PlayReverse()
    {
        Play(-1f);
    }

    void Play(float direction)
    {
        mDirection = direction;
        mWait = delay;
        enabled = true;
    }

    protected void Start()
    {
        mWait = delay;
    }

    protected void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (mWait > 0f)
        {
            mWait -= delta;
            return;
        }

        mFactor = duration > 0f ? Mathf.Clamp01(mFactor + mDirection * delta / duration) : (mDirection > 0f ? 1f : 0f);
        bool finished = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
        OnUpdate(mFactor, finished);
        if (finished)
            enabled = false;
    }

    /// <summary>Applies the tween at the given factor (0 at the start, 1 at the end).</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);
}
