// Stand-in for EZ Camera Shake (EZCameraShake.CameraShakeState): the same enum as src/EZCameraShake/CameraShakeState.cs, which the stand-in cannot see; one of the two must go.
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
