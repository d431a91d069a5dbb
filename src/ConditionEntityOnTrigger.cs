/*
 * Passes on frames where a collider was seen entering or staying in this trigger, if it is the
 * target object or, with no target, carries a component of the named type. LateUpdate clears the
 * flag, so each frame needs fresh contact. With oneTimeOnly set, a passing Test stops any further
 * detection. With destroyOnCheck also set, the object destroys itself at the end of that frame.
 */
using UnityEngine;

public class ConditionEntityOnTrigger : ICondition
{
    public string className;
    public bool oneTimeOnly = true;
    public bool destroyOnCheck = true;
    public GameObject objectToCheck;
    protected bool entityInside = false;
    protected bool conditionRevisited = false;

    public override bool Test()
    {
        conditionRevisited = entityInside && oneTimeOnly;

        return entityInside;
    }

    void LateUpdate()
    {
        if(conditionRevisited && destroyOnCheck)
        {
            Destroy(gameObject);
        }

        entityInside = false;
    }

    void OnTriggerStay(Collider other)
    {
        if (conditionRevisited || other == null || (objectToCheck == null && (className == null || className.Equals(string.Empty))))
        {
            return;
        }

        if (other != null)
        {
            if(objectToCheck != null)
            {
                if(other.gameObject == objectToCheck)
                {
                    entityInside = true;
                }
            }
            else if(className == null || className.Equals(string.Empty) || other.GetComponent(className) != null)
            {
                entityInside = true;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        OnTriggerStay(other);
    }
}
