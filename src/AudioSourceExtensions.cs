/*
 * AudioSource extensions that play a one-shot clip at a random pitch, optionally picking that clip
 * at random from an array.
 */
using UnityEngine;

public static class AudioSourceExtensions
{
    public static void PlayOneShotFromClips( this AudioSource audio, AudioClip[] clips) 
	{
		int count = clips.Length;
        if(count == 0)
        {
            return;
        }
        PlayOneShotRandomized( audio, clips[Random.Range(0, count)] );
	}
    public static void PlayOneShotRandomized (this AudioSource audio, AudioClip clip) 
	{
        if(clip == null)
        {
            return;
        }
		// The pitch stays set on the source, so it also affects the source's later playback.
		audio.pitch = Random.Range(0.85f, 1.15f);
		audio.PlayOneShot( clip );
	}
}
