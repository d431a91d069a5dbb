using System;
using System.Collections;
using System.Collections.Generic;
using GARNOVO;
using UnityEngine;
using EZCameraShake;

/// <summary>
/// Camera shake built on EZ Camera Shake instances. The shake on the main camera is the static
/// target and is scaled by the saved player setting.
/// </summary>
public class Shake : MonoBehaviour
{
	public const string SCREENSHAKE_PREF = "SCREENSHAKE_SCALE";
	public bool timeScaleIndependent;
	protected Transform tempParent;
	protected Transform transformToMove;
	protected Vector3 initialPosition;
	/// <summary>
	/// Set only by a Shake on the main camera's own object; the static helpers do nothing while it
	/// is null.
	/// </summary>
	protected static Shake cameraShake = null;
	protected CameraShaker shaker;
	private Vector3 posAddShake;
	private Vector3 rotAddShake;

	[HideInInspector]
	public float shakeScale = 1.0f;

	public Vector3 defaultPosInfluence = new Vector3(0.15f, 0.15f, 0f);
	public Vector3 defaultRotInfluence = new Vector3(0f, 0f, 0f);
	public float defaultFadeIn = 0.1f;
	public float defaultFadeOut = 0.1f;
	public float defaultRoughness = 0.5f;

	/// <summary>
	/// Active shakes; finished ones move to the queue for reuse so shaking does not allocate each
	/// time.
	/// </summary>
	private List<CameraShakeInstance> cameraShakeInstances = new List<CameraShakeInstance>();
	private Queue<CameraShakeInstance> deactivatedShakes = new Queue<CameraShakeInstance>();

	private void Awake()
	{
		// Only the Shake on the main camera becomes the static target; the others shake only their
		// own object.
		if (Camera.main.gameObject == this.gameObject)
		{
			cameraShake = this;
		}
	}

	private void OnEnable()
	{
		if(cameraShake == this)
		{
			// Reloads the saved scale each time it is enabled, so a value changed while it was
			// disabled still applies.
			UpdateScreenShakePref();
		}
	}

	private void OnDisable()
	{
		// Disabling ends every shake and puts the transform back in its place.
		this.StopShake();
	}

	/// <summary>
	/// Starts the shake.
	/// </summary>
	public void StartShake(float intensity_)
	{
		ShakeOnce(intensity_, defaultRoughness, defaultFadeIn, defaultFadeOut);
	}

	public void HoldShake(float intensity_)
	{
		CameraShakeInstance shake = GetShakeInstance(intensity_, defaultRoughness, defaultFadeIn, defaultFadeOut, defaultPosInfluence, defaultRotInfluence);
		shake.StartFadeIn(defaultFadeIn);
		ShakeWithShakeInstance(shake);
	}

	public void InstanceStartShake(float intensity_)
	{
		ShakeOnce(intensity_, defaultRoughness, defaultFadeIn, defaultFadeOut);
	}

	public static void StartCameraShake(float _intensity)
	{
		if (cameraShake == null)
			return;
		cameraShake.StartShake(_intensity);
	}
	public void InstanceStartCameraShake(float _intensity)
	{
		StartCameraShake(_intensity);
	}
	public void InstanceHoldCameraShake(float _intensity)
	{
		if (cameraShake == null)
			return;
		// Unlike InstanceStartCameraShake, this fades in and is held until the shake is stopped.
		cameraShake.StartShake(_intensity, defaultRoughness, defaultFadeIn);
	}
	/// <summary>
	/// Stops the shake.
	/// </summary>
	public void InstanceStopCameraShake()
	{
		if (cameraShake == null)
			return;
		cameraShake.StopShake();
	}

	public void InstanceDirectionalCameraShake(Vector3 force)
	{
		ScreenDirectionalShake(force);
	}

	public void InstanceLandingCameraShake(float magnitude)
	{
		ScreenLandingShake(magnitude);
	}

	/// <summary>
	/// Stops the shake.
	/// </summary>
	public void StopShake()
	{
		// The i--, i++ pair leaves i at 0, so each pass removes the first item until the list is
		// empty.
		for (int i = 0; i < cameraShakeInstances.Count; i--, i++)
		{
			if(i >= cameraShakeInstances.Count)
			{
				break;
			}

			deactivatedShakes.Enqueue(cameraShakeInstances[i]);
			cameraShakeInstances.RemoveAt(i);
		}

		if(tempParent != null)
		{
			// Puts the shake parent back where it started before the object is moved out of it.
			tempParent.position = initialPosition;
		}

		if (transform.parent != null && transform.parent.gameObject.activeInHierarchy)
		{
			// The object is moved out from under the temporary parent before that parent is
			// destroyed.
			if (transformToMove != tempParent && transformToMove != null && transformToMove != transform)
			{
				transform.parent = transformToMove.parent;
			}
			else if (tempParent != null && gameObject.activeInHierarchy)
			{
				// The main camera leaves the copy its temporary parent was put under as well.
				transform.parent = (cameraShake == this) ? tempParent.parent.parent : tempParent.parent;
			}

			if (tempParent != null && gameObject.activeInHierarchy)
			{
				// Destruction waits a frame, and only while active, because a coroutine cannot
				// start on an inactive object.
				StartCoroutine(WaitToDestroyParent(tempParent));
			}
		}
	}

	protected IEnumerator WaitToDestroyParent(Transform transformToDestroy)
	{
		// Cleared at once so a shake started during the wait builds a new parent.
		tempParent = null;
		
		yield return null;

		if (transformToDestroy != null)
		{
			Destroy((cameraShake == this) ? transformToDestroy.parent.gameObject : transformToDestroy.gameObject);
		}

		// A shake started during the wait has built a new parent, which now holds this object.
		if (tempParent != null)
		{
			yield break;
		}

		if (transformToMove != transformToDestroy)
		{
			Destroy(transformToMove.gameObject);
			transformToMove = null;
		}

		if (cameraShakeInstances.Count > 0)
		{
			cameraShakeInstances.Clear();
		}

		if (deactivatedShakes.Count > 0)
		{
			deactivatedShakes.Clear();
		}
    }

    // Update is called once per frame
    private void LateUpdate()
	{
		// With no shakes running, the transform is left where it is.
		if (cameraShakeInstances.Count == 0)
		{
			return;
		}

		posAddShake = Vector3.zero;
		rotAddShake = Vector3.zero;

		float deltaTime = timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
		for(int i = 0; i < cameraShakeInstances.Count; i++)
		{
			if(i >= cameraShakeInstances.Count)
			{
				break;
			}

			CameraShakeInstance shakeInstance = cameraShakeInstances[i];
			if (shakeInstance.CurrentState == CameraShakeState.Inactive)
			{
				// Finished shakes go to the reuse queue; i is stepped back so the next item is not
				// skipped.
				cameraShakeInstances.RemoveAt(i);
				i--;
				deactivatedShakes.Enqueue(shakeInstance);
				continue;
			}


			Vector3 posShake = shakeInstance.UpdateShake(deltaTime);
			posAddShake += Vector3.Scale(posShake, shakeInstance.PositionInfluence);
			// The rotation also comes from the position shake, scaled by its own influence.
			rotAddShake += Vector3.Scale(posShake, shakeInstance.RotationInfluence);
		}

		// add to position and rotation
		transformToMove.localPosition = posAddShake;
		transformToMove.localEulerAngles = rotAddShake;
	}

	/// <summary>
	/// This is the main function for shaking the camera with a custom shake instance.
	/// </summary>
	/// <param name="shake">Shake.</param>
	public CameraShakeInstance ShakeWithShakeInstance(CameraShakeInstance shake)
	{
		if (cameraShake == this)
		{
			// Only the main-camera shake applies the saved scale to new shakes.
			shake.ScaleMagnitude = shakeScale;
		}

		//start tracking the shake
		cameraShakeInstances.Add(shake);

		if (tempParent == null)
		{
			// The first shake inserts a temporary parent at the object's position, and the offsets
			// move that parent rather than the object itself.
			tempParent = new GameObject().transform;
			tempParent.position = transform.position;
			tempParent.parent = transform.parent;
			tempParent.localScale = Vector3.one;
			initialPosition = tempParent.position;

			if (cameraShake == this)
			{
				// For the main camera the temporary parent goes under a further copy of itself.
				Transform fixTransform = GARNOVO.GameObjectUtils.Instantiate(tempParent.gameObject, true, null).transform;
				tempParent.parent = fixTransform;
			}

			transformToMove = tempParent;
			transform.parent = tempParent;
		}

		// Turns the component on again in case it was disabled.
		enabled = true;
		return shake;
	}

	/// <summary>
	/// Shake the specified magnitude.
	/// </summary>
	/// <param name="magnitude">Magnitude.</param>
	public CameraShakeInstance ShakeOnce(float magnitude)
	{
		CameraShakeInstance shakeInstance = GetShakeInstance(magnitude, defaultRoughness, defaultFadeIn, defaultFadeOut, defaultPosInfluence, defaultRotInfluence);
		return ShakeWithShakeInstance(shakeInstance);
	}

	/// <summary>
	/// Shake the specified magnitude, roughness, fadeInTime and fadeOutTime.
	/// </summary>
	/// <param name="magnitude">Magnitude.</param>
	/// <param name="roughness">Roughness.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	/// <param name="fadeOutTime">Fade out time.</param>
	public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
	{
		CameraShakeInstance shakeInstance = GetShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime, defaultPosInfluence, defaultRotInfluence);
		return ShakeWithShakeInstance(shakeInstance);
	}

	/// <summary>
	/// Shake the specified magnitude, roughness, fadeInTime, fadeOutTime and posInfluence.
	/// </summary>
	/// <param name="magnitude">Magnitude.</param>
	/// <param name="roughness">Roughness.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	/// <param name="fadeOutTime">Fade out time.</param>
	/// <param name="posInfluence">Position influence.</param>
	public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime, Vector3 posInfluence, Vector3 rotInfluence)
	{
		CameraShakeInstance shakeInstance = GetShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime, posInfluence, rotInfluence);
		return ShakeWithShakeInstance(shakeInstance);
	}

	/// <summary>
	/// Start the specified magnitude, roughness and fadeInTime.
	/// </summary>
	/// <param name="magnitude">Magnitude.</param>
	/// <param name="roughness">Roughness.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime)
	{
		// Uses the default fade times, then starts the given fade-in so the shake holds until
		// stopped.
		CameraShakeInstance shakeInstance = GetShakeInstance(magnitude, roughness, defaultFadeIn, defaultFadeOut, defaultPosInfluence, defaultRotInfluence);
		shakeInstance.StartFadeIn(fadeInTime);
		return ShakeWithShakeInstance(shakeInstance);
	}

	/// <summary>
	/// Gets a new camera instance and sets the appropriate variables.
	/// </summary>
	/// <returns>The shake instance.</returns>
	/// <param name="magnitude">Magnitude.</param>
	/// <param name="roughness">Roughness.</param>
	/// <param name="fadeIn">Fade in.</param>
	/// <param name="fadeOut">Fade out.</param>
	/// <param name="posInfluence">Position Influence.</param>
	protected CameraShakeInstance GetShakeInstance(float magnitude, float roughness, float fadeIn, float fadeOut, Vector3 posInfluence, Vector3 rotInfluence)
	{
		CameraShakeInstance shakeInstance = null;
		
		if (deactivatedShakes.Count == 0)
		{
			shakeInstance = new CameraShakeInstance(magnitude, roughness);
		}
		else
		{
			shakeInstance = deactivatedShakes.Dequeue();
			// Recycled instances are reset before their magnitude and roughness are set again.
			shakeInstance.Reset(100f);
			shakeInstance.Magnitude = magnitude;
			shakeInstance.Roughness = roughness;
		}

		shakeInstance.PositionInfluence = posInfluence;
        shakeInstance.RotationInfluence = rotInfluence;
		shakeInstance.fadeInDuration = fadeIn;
		shakeInstance.fadeOutDuration = fadeOut;
		return shakeInstance;
	}

	/// <summary>
	/// A small shake for effect when small explosions go off around the camera.
	/// </summary>
	/// <param name="magnitude">Magnitude.</param>
	public static void ScreenExplosionShake(float magnitude = 1f)
	{
		if (cameraShake == null)
			return;

		// Fixed roughness and fade values for each helper; magnitude scales both the strength and
		// the position influence.
		CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(5f * magnitude, 15f, 0f, 1f);
		shakeInstance.PositionInfluence = new Vector3(0.25f, 0.25f, 0f) * magnitude;
		shakeInstance.RotationInfluence = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// A small shake for effect when bullet hits.
	/// </summary>
	public static void ScreenBulletShake(float magnitude = 1f)
	{
		if (cameraShake == null)
			return;

		CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(0.5f * magnitude, 15f, 0.1f, 0.15f);
		shakeInstance.PositionInfluence = new Vector3(0.15f, 0.15f, 0f) * magnitude;
		shakeInstance.RotationInfluence = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// A shake to be used for showing damage.
	/// </summary>
	public static void ScreenDamageShake(float magnitude = 1f)
	{
		if (cameraShake == null)
			return;

		CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(3f * magnitude, 12f, 0.1f, 0.15f);
		shakeInstance.PositionInfluence = new Vector3(0.3f, 0.3f, 0f) * magnitude;
		shakeInstance.RotationInfluence = new Vector3(0f, 0f, 0f);
	}
    /// <summary>
    /// Shake the screen given a force vector.
    /// </summary>
    public static void ScreenDirectionalShake(Vector3 force)
    {
        if (cameraShake == null)
            return;

        // The force sets both the strength and the axis, so a longer vector shakes harder along
        // itself.
        CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(force.magnitude, 2f, 0.1f, 0.2f);
        shakeInstance.PositionInfluence = force;
        shakeInstance.RotationInfluence = new Vector3(0f, 0f, 0f);
		shakeInstance.Reset(0f);
	}
	public static void ScreenLandingShake(float magnitude)
	{
		if (cameraShake == null)
			return;

		CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(magnitude, 0.2f, 0.05f, 0.25f);
		// The landing shake moves only vertically.
		shakeInstance.PositionInfluence = Vector3.up;
		shakeInstance.RotationInfluence = new Vector3(0f, 0f, 0f);
		shakeInstance.Reset(0f);
	}
	public static void ScreenLandingShake(Vector3 force)
	{
		if (cameraShake == null)
			return;

		CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(force.magnitude, 0.2f, 0.05f, 0.25f);
		// Normalizing keeps the direction, leaving the strength to the magnitude.
		shakeInstance.PositionInfluence = force.normalized;
		shakeInstance.RotationInfluence = new Vector3(0f, 0f, 0f);
		shakeInstance.Reset(0f);
	}
	public static void ScreenLandingShake(Vector3 direction, float magnitude)
	{
		if (cameraShake == null)
			return;

		CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(magnitude, 0.2f, 0.05f, 0.25f);
		shakeInstance.PositionInfluence = direction;
		shakeInstance.RotationInfluence = new Vector3(0f, 0f, 0f);
		shakeInstance.Reset(0f);
	}

	/// <summary>
	/// When all else fails, just shake the camera.
	/// </summary>
	/// <param name="magnitude">Magnitude.</param>
	/// <param name="roughness">Roughness.</param>
	/// <param name="positionInfluence">Position influence.</param>
	/// <param name="fadeIn">Fade in.</param>
	/// <param name="fadeOut">Fade out.</param>
	public static void ScreenShake(float magnitude, float roughness, Vector3 positionInfluence, float fadeIn, float fadeOut)
	{
		if (cameraShake == null)
			return;

		CameraShakeInstance shakeInstance = cameraShake.ShakeOnce(magnitude, roughness, fadeIn, fadeOut, positionInfluence, Vector3.zero);
		shakeInstance.Reset(0f);
	}

	public static void UpdateScreenShakePref()
    {
		if (cameraShake == null)
			return;

		// 1.0 is the default when no value has been saved.
		cameraShake.shakeScale = BasePlayerPrefs<CustomPlayerPrefs>.GetFloat(SCREENSHAKE_PREF, 1.0f);
	}

	public static void SetScreenShakeScale(float scale)
    {
		// Saves the scale and applies it at once to shakes started from now on.
		BasePlayerPrefs<CustomPlayerPrefs>.SetFloat(SCREENSHAKE_PREF, scale);

		if (cameraShake != null)
		{
			cameraShake.shakeScale = scale;
		}
    }
	
	/// <summary>
	/// Editor preset that copies the explosion values into the defaults.
	/// </summary>
	[ContextMenu("Configure for Explosion")]
	private void ConfigureExplosion()
    {
		defaultPosInfluence = new Vector3(0.25f, 0.25f, 0.0f);
		defaultRotInfluence = Vector3.zero;

		defaultFadeIn = 0.0f;
		defaultFadeOut = 1.0f;
		defaultRoughness = 15.0f;
    }
}
