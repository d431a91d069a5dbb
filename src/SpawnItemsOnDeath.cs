using UnityEngine;
using GARNOVO;
using GARNOVO.FMODExtensions;
using System;

/// <summary>
/// Logic to spawn items when the referenced damagable game object is dead
/// </summary>
public class SpawnItemsOnDeath : MonoBehaviour 
{
	/// <summary>
	/// Reference of the damagable object that has a group. This is when it is lost
	/// </summary>
	[SerializeField]
    protected Damageable damageable;

	/// <summary>
	/// Prefab that creates the items
	/// </summary>
    [SerializeField]
    protected PickableItem itemPrefab;

	/// <summary>
	/// If the repel force is greater than 0.0f, the items created are repelled when created
	/// </summary>
	[Tooltip("If the repel force is greater than 0.0f, the items created are repelled when created")]
    [SerializeField]
    protected float repelForce = -1.0f;

	/// <summary>
	/// Amount of items to be generated randomized by this
	/// </summary>
    [SerializeField]
    protected NumericPair amount = new NumericPair(1f, 2f);

	// Use this for initialization
	void Start ()
    {
		if(damageable != null)
        {
            damageable.listeners += OnEntityDead;
        }
	}

    void OnDestroy()
    {
        if (damageable != null)
        {
            damageable.listeners -= OnEntityDead;
        }
    }

    protected void OnEntityDead(Damageable damaged)
    {
        // Rounded to a whole count. A result of 0 or less spawns nothing.
        int amountSpawned = Mathf.RoundToInt(amount.random);

        for (int i = 0; i < amountSpawned; i++)
        {
            SpawnItem();
        }
    }

	/// <summary>
	/// Tries to spawn the items. 
	/// <para>Can be called outside when the desired item is destroyed</para>
	/// </summary>
    public void SpawnItem()
    {
        if (itemPrefab == null)
        {
            return;
        }

        PickableItem itemCreated = GameObjectUtils.Instantiate<PickableItem>(itemPrefab.gameObject, true, null);

        if (itemCreated == null)
        {
            return;
        }

        // Placed half a unit from this object's pivot along its up axis.
        itemCreated.transform.position = transform.position + transform.up * 0.5f;

        if (repelForce > 0.0f)
        {
            Rigidbody2D rbody = itemCreated.GetComponent<Rigidbody2D>();

            if (rbody != null)
            {
                // The horizontal part lies in -1 to 1 and the vertical part in 0.5 to 1.5, so
                // items always pop upward. Both are scaled by repelForce.
                rbody.AddForce(new Vector2((UnityEngine.Random.value - 0.5f) * 2, UnityEngine.Random.value + 0.5f) * repelForce, ForceMode2D.Impulse);
            }
        }
    }
}
