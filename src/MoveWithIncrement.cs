/*
 * Scrolls groups of objects to the left at a speed that grows over time. Static calls control
 * every live instance. Each instance joins a shared static list in Awake and leaves it in
 * OnDestroy, so StopMoves, ResumeMoves and RestoreMoves reach all of them. Update moves each
 * group's parent by the current speed times its speedFactor, then raises the speed by
 * speedIncrementPerSecond, capped at maximumSpeed.
 */
using GARNOVO;
using System.Collections.Generic;
using UnityEngine;

public class MoveWithIncrement : MonoBehaviour
{

    static protected List<MoveWithIncrement> scripts = new List<MoveWithIncrement>();

    [System.Serializable]
    public struct MovementGroup
    {
        public float speedFactor;
        public GameObject parent;
        public Vector3 initialPosition;
    }

    protected bool mIsStopped = false;
    public bool isStopped
    {
        get
        {
            return mIsStopped;
        }
    }

    public float baseSpeed = 2;
    public float speedIncrementPerSecond = 0.001f;
    public float maximumSpeed = 18;

    protected float currentSpeed = 2;

    [SerializeField]
    public MovementGroup[] groups = new MovementGroup[0];

    void Awake()
    {
        scripts.Add(this);

        for (int i=0; i< groups.Length; i++)
        {
            // MovementGroup is a struct, so the local variable is a copy. It must be written back
            // for the recorded start position to stay in the array.
            MovementGroup group = groups[i];
            group.initialPosition = group.parent.transform.position;
            groups[i] = group;
        }

        Reset();
    }

    void OnDestroy()
    {
        scripts.Remove(this);
    }

    public void Reset()
    {
        currentSpeed = baseSpeed;
        mIsStopped = false;
    }
    
    // Update is called once per frame
    void Update ()
    {
        if (isStopped)
        {
            return;
        }

		Vector3 translate = currentSpeed * InGameTime.deltaTime * Vector3.left;

        for (int i=0; i<groups.Length; i++)
        {
            MovementGroup group = groups[i];
            Vector3 position = group.parent.transform.position;
            // A speedFactor of 0.5 moves that group at half the base scroll, and 0 holds it still.
            position += translate * group.speedFactor;            
            group.parent.transform.position = position;
        }

        // The speed rises after the move, so the new value takes effect next frame. At 0.001 per
        // second, going from 2 to 18 takes 16000 seconds of in-game time.
        currentSpeed += InGameTime.deltaTime * speedIncrementPerSecond;
        currentSpeed = Mathf.Min(maximumSpeed, currentSpeed);
    }

    static public void RestoreMoves()
    {
        for (int i=0; i< scripts.Count; i++)
        {
            scripts[i].RestoreTranslations();
        }
    }

    static public void StopMoves()
    {
        for (int i = 0; i < scripts.Count; i++)
        {
            scripts[i].mIsStopped = true;           
        }
    }

    static public void ResumeMoves()
    {
        for (int i = 0; i < scripts.Count; i++)
        {
            scripts[i].mIsStopped = false;
        }
    }

    public void ModifySpeed(float amount)
    {
        // The amount is added without the maximumSpeed cap. Update applies the cap only on its
        // next frame that is not stopped.
        currentSpeed += amount;
    }

    public void RestoreTranslations()
    {
        for (int i = 0; i < groups.Length; i++)
        {
            MovementGroup group = groups[i];

            // Returns each parent to its recorded start while its direct children keep their world
            // positions. If a parent drifted from x 0 to -100, each child first moves by -100,
            // then rides the parent's +100 back, for a net change of zero.
            var translatePosition = group.parent.transform.position - group.initialPosition;

            var root = group.parent.transform;
            for (int c=0; c<root.childCount; c++)
            {
                root.GetChild(c).position += translatePosition;                
            }

            root.position = group.initialPosition;
        }
    }
}
