/*
 * Spawns a random number of mice at the hole and counts the mice hidden in it. Mice reserve a
 * place with HideMouse and free it with LeaveMouse.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO;

public class MouseHole : MonoBehaviour
{
    [SerializeField]
    protected MouseProp mousePrefab = null;

    [SerializeField]
    protected NumericPair miceSpawned;

    [SerializeField]
    protected int maxMice = 3;

    protected HashSet<MouseProp> miceHidden = new HashSet<MouseProp>();
    
	void Start ()
    {
        if (mousePrefab != null)
        {
            // Mathf.RoundToInt rounds halves to even, so a random value of 2.5 spawns 2 mice and
            // 3.5 spawns 4.
            int mice = Mathf.RoundToInt(miceSpawned.random);
            var position = transform.position;
            // Flattening z puts every spawned mouse on the z = 0 plane, whatever depth the hole
            // sits at.
            position.z = 0.0f;
            for (int i=0; i<mice; i++)
            {
                var prop = GameObjectUtils.Instantiate(mousePrefab.gameObject, true, null);
                prop.transform.position = position;
            }            
        }
	}
	
	/// <summary>
	/// Refuses once maxMice mice are hidden, and the refused mouse keeps wandering. The set
	/// makes a repeated add count once.
	/// </summary>
	public bool HideMouse(MouseProp mouse)
    {
        if (miceHidden.Count >= maxMice)
        {
            return false;
        }

        miceHidden.Add(mouse);

        return true;
    }

    public void LeaveMouse(MouseProp mouse)
    {
        if (miceHidden.Contains(mouse))
        {
            miceHidden.Remove(mouse);
        }
    }
}
