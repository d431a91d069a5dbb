/*
 * Tints a renderer in response to a Damageable by writing colours into a MaterialPropertyBlock.
 * Awake finds the renderer and the Damageable, subscribes to damage events, and removes the
 * component if either is missing. A hit switches to the damaged state and sets a deadline; once
 * InGameTime passes that deadline, Update switches to the enabled or disabled state to match the
 * Damageable. Disabling or destroying the component writes originalColor back as the overlay.
 */
using GARNOVO;
using GARNOVO.Math;
using UnityEngine;

/// <summary>
/// Tints the renderer through a MaterialPropertyBlock: State_Enabled restores the overlay and
/// clears the darken colour, State_Disabled darkens while the Damageable is disabled, State_Damaged
/// overlays the damage colour for changeDuration.
/// </summary>
public class ChangeColorOnDamage : MonoBehaviour
{
	private void Awake()
	{
		// The IDs are static, so the lookup runs only for the first instance; -1 marks them as not
		// yet resolved.
		if (overlayColorID == -1)
		{
			overlayColorID = Shader.PropertyToID("_OverlayColor");
			darkenColorID = Shader.PropertyToID("_DarkenColor");
		}
		if (rendererToChange == null)
		{
			// Searches the whole hierarchy from the root, so the renderer found may sit on a
			// sibling object rather than on this one.
			rendererToChange = transform.root.GetComponentInChildren<Renderer>();
		}
		if (rendererToChange != null)
		{
			propertyBlock = new MaterialPropertyBlock();
			// Starts from the renderer's current block so that its other properties survive later
			// SetPropertyBlock calls.
			rendererToChange.GetPropertyBlock(propertyBlock);
		}
		if (damageable == null)
		{
			damageable = GetComponent<Damageable>();
		}
		if (damageable == null || propertyBlock == null)
		{
			Object.Destroy(this);
			return;
		}
		damageable.listenersDamage += OnEntityDamaged;
	}

	private void OnDestroy()
	{
		if (damageable != null)
		{
			damageable.listenersDamage -= OnEntityDamaged;
		}
		if (rendererToChange != null)
		{
			propertyBlock.SetColor(overlayColorID, originalColor);
			rendererToChange.SetPropertyBlock(propertyBlock);
		}
	}

	private void OnEnable()
	{
		// Resetting to -1 makes the following assignment always write the block, even when the
		// state is the same as before the component was disabled.
		mState = -1;
		if (damageable == null || propertyBlock == null)
		{
			return;
		}
		state = (damageable.enabled ? State_Enabled : State_Disabled);
	}

	private void OnDisable()
	{
		if (rendererToChange != null)
		{
			propertyBlock.SetColor(overlayColorID, originalColor);
			rendererToChange.SetPropertyBlock(propertyBlock);
		}
	}

	private void Update()
	{
		// deactivateTime starts at 0, so this runs every frame from the start; the state setter
		// ignores repeated values, so only real changes reach the renderer.
		if (deactivateTime < InGameTime.time)
		{
			state = (damageable.enabled ? State_Enabled : State_Disabled);
		}
	}

	protected int state
	{
		get
		{
			return mState;
		}
		set
		{
			// Skipping an unchanged state avoids calling SetPropertyBlock on every frame.
			if (mState == value)
			{
				return;
			}
			mState = value;
			switch (mState)
			{
			case State_Enabled:
				// Entering the enabled state resets both colours, while State_Disabled and
				// State_Damaged each set only one, so the other keeps its last value.
				propertyBlock.SetColor(overlayColorID, originalColor);
				propertyBlock.SetColor(darkenColorID, Constants.COLOR_WHITE);
				break;
			case State_Disabled:
				propertyBlock.SetColor(darkenColorID, disableColor);
				break;
			case State_Damaged:
				propertyBlock.SetColor(overlayColorID, damageColor);
				break;
			}
			rendererToChange.SetPropertyBlock(propertyBlock);
		}
	}

	public void OnEntityDamaged(Damageable damaged, int amount, Vector3 position, Vector3 vectorToDamage)
	{
		// Hits with zero damage are ignored.
		if (amount == 0 || (rendererToChange == null && !updateMaterialBeforeUse))
		{
			return;
		}
		if (updateMaterialBeforeUse && rendererToChange != null)
		{
			// Re-reads the block so that any changes made to the renderer since Awake are kept.
			rendererToChange.GetPropertyBlock(propertyBlock);
		}
		state = State_Damaged;
		// Each hit pushes the deadline back; for example, a hit at time 5.0 with the default 0.1
		// keeps the damage colour until Update sees a time past 5.1.
		deactivateTime = InGameTime.time + changeDuration;
	}

	protected static int overlayColorID = -1;

	protected static int darkenColorID = -1;

	protected Color originalColor;

	public Color damageColor = new Color(1f, 1f, 1f, 0.5f);

	public Color disableColor = new Color(0f, 0f, 0.1256f, 0.25f);

	public float changeDuration = 0.1f;

	public Renderer rendererToChange;

	public bool updateMaterialBeforeUse;

	public Damageable damageable;

	protected float deactivateTime;

	protected MaterialPropertyBlock propertyBlock;

	public const int State_Enabled = 0;

	public const int State_Disabled = 1;

	public const int State_Damaged = 2;

	protected int mState = -1;
}
