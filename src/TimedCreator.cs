/*
 * Every secondsBetweenSpawns seconds of in-game time, asks one randomly chosen registered creator
 * to spawn and passes any entity it returns to the delegate. Creators join through
 * AddCattleCreator, which marks them as delegated, and OnDestroy resets that mark on each of them.
 */
using System.Collections.Generic;
using UnityEngine;

public interface TimedCreatorDelegate
{
	void OnEntityCreated(TimedCreator creator, GameObject entity);
}

public class TimedCreator:MonoBehaviour
{
	protected float nextSpawnTime;

	[SerializeField] protected float secondsBetweenSpawns = 4.0f;
	public float spawnSeconds { get { return secondsBetweenSpawns; } set { secondsBetweenSpawns = value; } }

	protected List<IDelegatedCreator> creators = new List<IDelegatedCreator>(2);
	/// <summary>
	/// With no creators registered this reports true.
	/// </summary>
	public bool creationEnded
	{
		get
		{
			foreach(var creator in creators)
			{
				if(!creator.CreationEnded()) { return false; }
			}

			return true;
		}
	}

	public TimedCreatorDelegate creatorDelegate;





    void Start()
	{
		nextSpawnTime = InGameTime.time + secondsBetweenSpawns;
	}

	void OnDestroy()
	{
		foreach(var creator in creators)
		{
			if(creator!=null)
			{
				creator.ResetDelegated();
			}
		}
	}

    void Update()
	{
		if(nextSpawnTime<=InGameTime.time)
		{
			Spawn();
			// The next time is measured from now, so a late frame delays later spawns instead of
			// catching up.
			nextSpawnTime = InGameTime.time + secondsBetweenSpawns;
		}
	}

	/// <summary>
	/// Disabling stops Update but keeps nextSpawnTime, so a Resume after that time has passed
	/// spawns on the next frame.
	/// </summary>
	public void Stop()
	{
		this.enabled = false;
	}
	
	public void Resume()
	{
		this.enabled = true;
	}

	protected void Spawn()
	{
		if(creators.Count==0)
		{
			return;
		}

		GameObject entity = null;
		var randomCreator = creators[UnityEngine.Random.Range(0, creators.Count)];
		if(randomCreator!=null)
		{
			entity = randomCreator.Spawn();

			if(creatorDelegate!=null && entity != null)
			{
				creatorDelegate.OnEntityCreated(this, entity);
			}
		}	
	}

	public void AddCattleCreator(IDelegatedCreator creator)
	{
		// Null and already registered creators are ignored.
		if(creator==null || creators.Contains(creator))
		{
			return;
		}

		creators.Add(creator);
		creator.SetDelegated(true);
	}
}
