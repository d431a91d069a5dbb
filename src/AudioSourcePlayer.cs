/*
 * Plays a clip as a one-shot on the assigned AudioSource, through PlayOneShotRandomized when
 * randomized is set; does nothing without a source.
 */
using UnityEngine;

public class AudioSourcePlayer : MonoBehaviour
{
    public AudioSource audio;

    public bool randomized = true;

    public void PlayClip(AudioClip clip)
    {
        if (audio != null)
        {
            if (randomized)
            {
                audio.PlayOneShotRandomized(clip);
            }
            else
            {
                audio.PlayOneShot(clip);
            }
        }
    }
}
