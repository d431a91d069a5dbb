/*
 * Camera shake phases.
 */
namespace EZCameraShake
{
	public enum CameraShakeState
	{
		FadingIn,
		FadingOut,
		Sustained,
		Inactive
	}
}
