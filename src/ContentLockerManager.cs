using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks and unlocks content locked in game
/// </summary>
public class ContentLockerManager : MonoBehaviour
{
	/// <summary>
	/// Receives the lockers unlocked in one check pass.
	/// </summary>
	public delegate void ContentUnlockedEvent(ContentLocker[] contentLocked);

	protected static ContentLockerManager mInstance;

	/// <summary>
	/// Static, so listeners survive manager replacement.
	/// </summary>
	public static ContentUnlockedEvent unlockListeners;

	/// <summary>
	/// Map and list hold the same entries; the map gives lookup by object, the list keeps order for
	/// passes.
	/// </summary>
	protected Dictionary<GameObject, LockedContent> lockedObjectsToContent = new Dictionary<GameObject, LockedContent>(64);
	protected List<LockedContent> lockedContents = new List<LockedContent>(64);

	public static ContentLockerManager instance
	{
		get
		{
			// Created on first access when no manager is in the scene, named ProgressionManager.
			if (mInstance == null)
			{
				var container = new GameObject("ProgressionManager");
				mInstance = container.AddComponent<ContentLockerManager>();
			}

			return mInstance;
		}
		protected set
		{
			mInstance = value;
		}
	}

	private void Awake()
	{
		if (mInstance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (mInstance != this)
		{
			// Only the duplicate component is removed, not its GameObject.
			Destroy(this);
		}

		return;
	}

	private void OnDestroy()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}

	private void Start()
	{
		// The first pass unlocks silently, so listeners do not hear about content already open at
		// start.
		CheckContentUnlocked(false);
	}

	private void Initialize()
	{

	}

	public void CheckContentUnlocked(bool shouldNotify=true)
	{
		bool doNotify = shouldNotify && unlockListeners != null;
		var contentLockerList = new List<ContentLocker>(10);

		for (int i = 0; i < lockedContents.Count; i++)
		{
			var content = lockedContents[i];
			if (content.CheckUnlocked())
			{
				if (content.gameObject != null & lockedObjectsToContent.ContainsKey(content.gameObject))
				{
					lockedObjectsToContent.Remove(content.gameObject);
				}
					
				// Removing while iterating forward; decrementing i keeps the next entry from being
				// skipped.
				lockedContents.Remove(content);
				--i;

				// UnlockContent on the locker calls back into UnlockContent here, which finds the
				// entry gone and returns.
				content.UnlockContent();

                if (doNotify && content.contentLocker != null)
				{
					contentLockerList.Add(content.contentLocker);
				}
			}
		}

		if (doNotify)
		{
			// Listeners are called even with an empty array when nothing unlocked.
			unlockListeners(contentLockerList.ToArray());
		}
	}

	/// <summary>
	/// Checks if content is unlocked or not
	/// </summary>
	/// <param name="contentObject"> The unlokcedable object </param>
	/// <returns></returns>
	public bool IsUnlocked(GameObject contentObject)
	{
		// A null object counts as unlocked; anything not registered does too.
		if (contentObject == null)
		{
			return true;
		}

		return !lockedObjectsToContent.ContainsKey(contentObject);
	}

	/// <summary>
	/// Adds an object to be checked for unlocking
	/// </summary>
	/// <param name="contentLocker"> Locker to INITIALIZE to the object </param>
	/// <returns> True if added, False if not added or already in the system </returns>
	public bool AddLockedContent(ContentLocker contentLocker)
	{
		if (contentLocker == null)
		{
			return false;
		}

		var gObject = contentLocker.gameObject;
		// One locker per GameObject; a second locker on the same object is refused.
		if (lockedObjectsToContent.ContainsKey(gObject))
		{
			return false;
		}

		var locked = new LockedContent(contentLocker);
        lockedObjectsToContent.Add(gObject, locked);
		lockedContents.Add(locked);
		return true;
	}

	/// <summary>
	/// Adds an object to be checked for unlocking
	/// </summary>
	/// <param name="objectToLock"> Object to add to the system </param>
	/// <returns> True if added, False if not added or already in the system </returns>
	public bool CheckAddLockedContent(GameObject objectToLock)
	{
		if (objectToLock == null)
		{
			return false;
		}

		// Returns false when the object has no ContentLocker.
		var locker = objectToLock.GetComponent<ContentLocker>();
		return AddLockedContent(locker);
	}

	public void UnlockContent(GameObject lockedObject)
	{
		if (lockedObject == null)
		{
			return;
		}

		var gObject = lockedObject;
		if (!lockedObjectsToContent.ContainsKey(gObject))
		{
			return;
		}

		// Removed from both collections before unlocking, so a re-entrant call finds nothing and
		// stops.
		var handler = lockedObjectsToContent[gObject];
		lockedObjectsToContent.Remove(gObject);
		lockedContents.Remove(handler);

		handler.UnlockContent();
	}

	//==================================================================

	public class LockedContent
	{
		public GameObject gameObject;
		public ContentLocker contentLocker;

		public LockedContent(ContentLocker locker)
		{
			contentLocker = locker;
			if (locker != null)
			{
				gameObject = locker.gameObject;
			}
			else
			{
				gameObject = null;
			}
		}
	
		public bool CheckUnlocked()
		{
			if (contentLocker == null)
			{
				return true;
			}

			return contentLocker.CheckUnlocked();
		}

		public void UnlockContent()
		{
			if (contentLocker == null)
			{
				return;
			}

			contentLocker.UnlockContent();
		}
	}
}
