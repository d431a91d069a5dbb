/*
 * Draws a scrolling minimap: a texture of the city layout, kept centered on one tracked transform,
 * with icons for other transforms placed over their world positions. The primary minimap is the
 * one that is not delegated. It registers itself as the static instance when the city decorator
 * finishes, or at once if decoration is already complete. It then raises readyListeners, and each
 * delegated copy initializes by copying the primary's decorator, tracked target and icons. Each
 * frame Update shifts the texture's UV rect under the target and moves the shared icon parent by
 * the matching offset. Icons are added and removed through ShowTarget, which keeps targetsToShow
 * and objectsToShow index-aligned.
 */
using System.Collections.Generic;
using GARNOVO;
using UnityEngine;

public class CityMinimapUI : MonoBehaviour
{
	public delegate void MinimapEvent(CityMinimapUI minimap);

	public CityDecorator cityDecorator;

	public GameObject defaultObjectShown;

	/// <summary>
	/// Set in Initialize from levelBounds.min, together with topLeftPosition, which takes
	/// levelBounds.max. The two corners define the world area that maps onto UV 0..1.
	/// </summary>
	protected Vector3 bottomLeftPosition;

	protected Vector3 topLeftPosition;

	public UITexture levelTextureUI;

	[SerializeField]
	protected Material levelMaterial;

	protected Transform targetsParent;

	protected Transform mapTransform;

	public Transform mapParent;

	protected Transform target;

	protected Rigidbody2D rigidbody;

	protected GameObject targetIconObject;

	public GameObject targetIconObjectPrefab;

	/// <summary>
	/// Set in Initialize to the UITexture size times zoomFactor, with height also multiplied by the
	/// texture's height-to-width ratio. PositionInMinimap uses it to turn UV offsets into local
	/// units.
	/// </summary>
	public Vector3 scale;

	public float zoomFactor = 1f;

	protected float angle;

	[Tooltip("Delegated minimaps fetch info from the current minimap instance, instead of getting from other gameplay elements")]
	[SerializeField]
	protected bool isDelegated;

	[SerializeField]
	protected bool doNotUpdate;

	/// <summary>
	/// Parallel to objectsToShow: entry i here is the transform whose icon is entry i there.
	/// ShowTarget adds to and removes from both lists at the same index.
	/// </summary>
	protected List<Transform> targetsToShow = new List<Transform>();

	protected List<GameObject> objectsToShow = new List<GameObject>();

	/// <summary>
	/// Only icons that have a SpriteRenderer somewhere in their children get an entry.
	/// </summary>
	protected Dictionary<GameObject, SpriteRenderer> spritesToShow = new Dictionary<GameObject, SpriteRenderer>();

	public static CityMinimapUI instance;

	public static MinimapEvent readyListeners;

	private void Start()
	{
		// Every shown icon is reparented under this object, so moving it in Update carries all
		// icons together.
		GameObject gameObject = new GameObject("TargetsParent");
		targetsParent = gameObject.transform;
		targetsParent.localScale = Vector3.one;
		targetsParent.parent = mapParent;
		if (cityDecorator == null && !isDelegated)
		{
			cityDecorator = UnityEngine.Object.FindObjectOfType<CityDecorator>();
		}
		// The primary map initializes once the city is decorated, delegated copies once it is ready.
		if (isDelegated)
		{
			readyListeners += OnMinimapReady;
		}
		else if (cityDecorator != null)
		{
			cityDecorator.decorationEndListeners += OnCityDecorated;
			PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
			// A city rebuilt from the session's data is decorated before this Start runs.
			if (cityDecorator.progress >= 1f)
			{
				Initialize();
			}
		}
		// With doNotUpdate set, the per-frame scroll is switched off.
		base.enabled = !doNotUpdate;
	}

	private void OnCityDecorated(CityDecorator decorator)
	{
		Initialize();
	}

	private void OnMinimapReady(CityMinimapUI minimap)
	{
		Initialize();
	}

	private void OnPlayerJoined(PlayerActionManager player)
	{
		// The first player to join is tracked only if nothing is tracked yet.
		if (target == null)
		{
			TrackTarget(player.transform, null);
		}
	}

	private void OnDestroy()
	{
		readyListeners -= OnMinimapReady;
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
		if (cityDecorator != null)
		{
			cityDecorator.decorationEndListeners -= OnCityDecorated;
		}
		if (targetsParent != null)
		{
			UnityEngine.Object.Destroy(targetsParent.gameObject);
		}
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Initialize()
	{
		// Initialize may run more than once, so icons from an earlier run are destroyed before the
		// map is rebuilt.
		targetsToShow.Clear();
		for (int i = 0; i < objectsToShow.Count; i++)
		{
			GameObject gameObject = objectsToShow[i];
			if (!(gameObject == null))
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
		objectsToShow.Clear();
		mapTransform = levelTextureUI.transform;
		if (isDelegated && instance != null)
		{
			cityDecorator = instance.cityDecorator;
		}
		if (!isDelegated)
		{
			// A second primary removes only its own component and stops, which leaves exactly one
			// registered instance.
			if (instance != null && instance != this)
			{
				UnityEngine.Object.Destroy(this);
				return;
			}
			instance = this;
		}
		if (cityDecorator != null)
		{
			bottomLeftPosition = cityDecorator.levelBounds.min;
			topLeftPosition = cityDecorator.levelBounds.max;
			if (cityDecorator.structureCreator != null)
			{
				Texture2D textureMap = cityDecorator.structureCreator.GetTextureMap();
				// With a 256x128 texture the ratio is 0.5. A 400x400 UITexture at zoom 1 then
				// gives a scale of (400, 200).
				float heightToWidth = (float)textureMap.height / textureMap.width;
				levelTextureUI.mainTexture = textureMap;
				if (levelMaterial != null)
				{
					levelMaterial.SetTexture("_MainTex", textureMap);
				}
				scale = new Vector2(levelTextureUI.width * zoomFactor, levelTextureUI.height * zoomFactor * heightToWidth);
			}
		}
		if (isDelegated)
		{
			InitializeDelegatedData();
		}
		else if (readyListeners != null)
		{
			// Only the primary raises this event, and each delegated copy's OnMinimapReady then
			// runs its own Initialize.
			readyListeners(this);
		}
	}

	private void InitializeDelegatedData()
	{
		if (!(instance == null))
		{
			targetsParent.localPosition = Vector3.zero;
			TrackTarget(instance.target, targetIconObjectPrefab);
			// A copy that does not update each frame never scrolls. Its target icon is therefore
			// placed once at the negated minimap position of the target, and it takes the primary
			// icon's rotation.
			if ((!base.enabled || doNotUpdate) && target != null)
			{
				Transform transform = targetIconObject.transform;
				transform.localPosition = -PositionInMinimap(target.position);
				if (instance.targetIconObject != null)
				{
					transform.localEulerAngles = transform.parent.InverseTransformVector(instance.targetIconObject.transform.localEulerAngles);
				}
			}
			// Stopping at the shorter list, and skipping destroyed or null entries, keeps the loop
			// inside both of the primary's lists.
			for (int i = 0; i < instance.targetsToShow.Count && i < instance.objectsToShow.Count; i++)
			{
				GameObject gameObject = instance.objectsToShow[i];
				if (gameObject == null)
				{
					continue;
				}
				Transform transformToShow = instance.targetsToShow[i];
				if (!(transformToShow == null))
				{
					ShowTarget(transformToShow, gameObject, hideInstead: false);
				}
			}
		}
	}

	private void Update()
	{
		if (target == null)
		{
			return;
		}
		if (mapTransform != null)
		{
			// The map is scaled by zoomFactor. ShowTarget scales icons by 1/zoomFactor so they
			// keep their on-screen size.
			mapTransform.localScale = Vector3.one * zoomFactor;
		}
		if (targetIconObject != null && rigidbody != null)
		{
			// Points the target icon along the rigidbody's velocity, measured as a signed angle
			// from the right axis about -forward.
			angle = AngleDirection.AngleSigned(rigidbody.velocity, Vector3.right, -Vector3.forward);
			targetIconObject.transform.rotation = Quaternion.Euler(0f, 0f, angle);
		}
		Rect uvRect = levelTextureUI.uvRect;
		// Centering the UV rect on the target's UV scrolls the texture so the target stays in the
		// middle.
		uvRect.center = UVPositionInMinimap(target.position);
		levelTextureUI.uvRect = uvRect;
		targetsParent.localPosition = PositionInMinimap(target.position);
	}

	/// <summary>
	/// Subtracting 0.5 turns the UV into an offset from the map center. For example, with scale
	/// (400, 200), UV (0.75, 0.5) gives (0.25, 0), then (-100, 0) after scaling, minus the map's
	/// own local position.
	/// </summary>
	protected Vector3 PositionInMinimap(Vector3 worldPosition)
	{
		Vector3 vector = UVPositionInMinimap(worldPosition);
		vector -= Vector3.one * 0.5f;
		return Vector3.Scale(vector, -scale) - mapTransform.localPosition;
	}

	/// <summary>
	/// Gives the target's fraction of the way across the level bounds on each axis, and z stays 0.
	/// Mathf.Lerp clamps its t to 0..1, so positions outside the bounds pin to the edge. With
	/// bounds x from 0 to 200, x = 50 gives 0.25.
	/// </summary>
	protected Vector3 UVPositionInMinimap(Vector3 worldPosition)
	{
		Vector3 result = Vector3.zero;
		Vector3 offsetFromBottomLeft = worldPosition - bottomLeftPosition;
		Vector3 boundsSize = topLeftPosition - bottomLeftPosition;
		result.x = Mathf.Lerp(0f, 1f, offsetFromBottomLeft.x / boundsSize.x);
		result.y = Mathf.Lerp(0f, 1f, offsetFromBottomLeft.y / boundsSize.y);
		return result;
	}

	public void ShowTarget(Transform transformToShow, GameObject iconObject_, bool hideInstead)
	{
		if (transformToShow == null)
		{
			return;
		}
		bool isShown = targetsToShow.Contains(transformToShow);
		// Showing a transform that is already shown, or hiding one that is not, does nothing, so
		// the lists never hold duplicates.
		if ((!hideInstead && isShown) || (hideInstead && !isShown))
		{
			return;
		}
		if (hideInstead)
		{
			// The index is read before Remove so the icon at the same position in objectsToShow
			// can be removed too.
			int index = targetsToShow.IndexOf(transformToShow);
			targetsToShow.Remove(transformToShow);
			GameObject gameObject = objectsToShow[index];
			if (spritesToShow.ContainsKey(gameObject))
			{
				spritesToShow.Remove(gameObject);
			}
			if (gameObject != null)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
			objectsToShow.RemoveAt(index);
			return;
		}
		targetsToShow.Add(transformToShow);
		// A null iconObject_ falls back to defaultObjectShown.
		GameObject icon = GameObjectUtils.Instantiate((!(iconObject_ == null)) ? iconObject_ : defaultObjectShown, worldPositionStays: true, mapParent);
		icon.transform.localScale = Vector3.one * (1f / zoomFactor);
		objectsToShow.Add(icon);
		// The position is computed relative to targetsParent's current offset. Setting
		// transform.parent afterwards keeps the world position, so the icon sits over the target
		// and then moves with targetsParent.
		icon.transform.localPosition = targetsParent.localPosition - PositionInMinimap(transformToShow.position);
		icon.transform.parent = targetsParent;
		SpriteRenderer componentInChildren = icon.GetComponentInChildren<SpriteRenderer>();
		if (componentInChildren != null)
		{
			spritesToShow.Add(icon, componentInChildren);
		}
		// Icons take the minimap's layer, so the camera that renders the minimap also renders
		// them.
		icon.layer = base.gameObject.layer;
	}

	public void TrackTarget(Transform transformToTrack, GameObject iconObject_)
	{
		// Only one target icon exists at a time, so any previous icon is destroyed before a new
		// one is made.
		if (targetIconObject != null)
		{
			UnityEngine.Object.Destroy(targetIconObject);
		}
		GameObject gameObject = iconObject_;
		if (gameObject == null)
		{
			gameObject = targetIconObjectPrefab;
		}
		if (gameObject != null)
		{
			targetIconObject = GameObjectUtils.Instantiate(gameObject, worldPositionStays: true, mapParent);
			targetIconObject.transform.localPosition = new Vector3(0f, 0f, -1f);
		}
		target = transformToTrack;
		if (target != null)
		{
			// Only a Rigidbody2D on the target lets Update rotate the icon.
			rigidbody = target.GetComponent<Rigidbody2D>();
		}
	}

	/// <summary>
	/// The static helpers act on the primary instance and do nothing until one exists.
	/// </summary>
	public static void ShowOnMinimap(Transform transform, GameObject iconObject_, bool hideInstead = false)
	{
		if (!(instance == null))
		{
			instance.ShowTarget(transform, iconObject_, hideInstead);
		}
	}

	public static void TrackOnMinimap(Transform transform, GameObject iconObject_ = null)
	{
		if (!(instance == null))
		{
			instance.TrackTarget(transform, iconObject_);
		}
	}

	public static bool MinimapAvailable()
	{
		return instance != null;
	}
}
