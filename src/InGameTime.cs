/*
 * Keeps a game clock with its own time scale and supports short freezes: AddStopTime queues real
 * seconds during which Unity's time scale is 0 and the game delta is 0. A single instance persists
 * across scenes, and CheckInstance creates one when it is missing.
 */
using UnityEngine;

public class InGameTime : MonoBehaviour
{
    protected static float mDeltaTime;

    public static float deltaTime
    {
        get
        {
            return mDeltaTime;
        }
    }

    protected static float mTime;

    public static float time
    {
        get
        {
            return mTime;
        }
    }

    public static float timeScale
    {
        set
        {
            mTimeScale = value;
        }

        get
        {
            return mTimeScale;
        }
    }

    protected static float mTimeScale = 1;


    protected static InGameTime mInstance;

    private void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            if (mInstance != this)
            {
                // Destroy(this) removes only this duplicate component, not its GameObject.
                Destroy(this);
            }
        }

    }
    // Use this for initialization
    void OnEnable()
    {
        Time.timeScale = 1;
    }

    protected static float stoppedTime;

    // Update is called once per frame
    void Update()
    {

        if (stoppedTime > 0)
        {
            stoppedTime -= Time.unscaledDeltaTime;
            Time.timeScale = 0;
            mDeltaTime = 0;
            if (stoppedTime < 0)
            {
                Time.timeScale = 1;
                // The overshoot past zero becomes this frame's delta: with 0.01 s queued and a
                // 0.016 s real frame, stoppedTime reaches -0.006 and the game advances 0.006 s.
                mDeltaTime = -stoppedTime;
                mTime += mDeltaTime;
                stoppedTime = 0;
            }
        }
        else
        {
            // Normal frames scale Unity's delta by the custom timeScale.
            mDeltaTime = Time.deltaTime * timeScale;
            mTime += mDeltaTime;
        }


    }

    public static void CheckInstance()
    {
        if (mInstance == null)
        {
            GameObject newObject = new GameObject();
            mInstance = newObject.AddComponent<InGameTime>();
        }
    }

    public static void AddStopTime(float realTimeDuration = 0.01f)
    {
        stoppedTime += realTimeDuration;
    }
}
