// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip): keeps settings; plays no sound.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;

        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
