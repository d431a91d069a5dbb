/*
 * Blinks a warning object faster as the nearest player comes closer. Each frame it measures the
 * shortest distance to any player, horizontal only by default. Inside the threshold it sets the
 * blink interval and starts a toggling coroutine. Outside it, it stops blinking and leaves the
 * object shown.
 */
using UnityEngine;
using GARNOVO;

public class Prop_WarningSign : MonoBehaviour
{
    protected bool blinking;
    public GameObject objectToBlink;
    public float threshold = 10.0f;
    protected float blinkRate = 0.5f;
    protected float currentBlinkTime = 0.5f;
    public float minDistance = 5.0f;
    public float minBlinkRate = 0.1f;

    public bool considerXOnly = true;

    private void OnDestroy()
    {
        StopBlinking();
    }

    private void Update()
    {
        float shortestDistance = float.MaxValue;
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        for (int i = 0; i < players.Length; i++)
        {
            Vector3 delta = players[i].transform.position - transform.position;
            shortestDistance = Mathf.Min(shortestDistance, considerXOnly ? Mathf.Abs(delta.x) : delta.magnitude);
        }

        if (shortestDistance <= threshold)
        {
            // The interval is blinkRate times the distance, divided by threshold plus distance.
            // With 0.5 and 10, a distance of 5 gives 0.5*5/15, about 0.17 s. A distance of 0 falls
            // back to minBlinkRate, giving 0.5*0.1/10 = 0.005 s.
            currentBlinkTime = (blinkRate * Mathf.Max(shortestDistance, minBlinkRate)) / (threshold + shortestDistance);
            StartToBlink();
        }
        else
        {
            StopBlinking();
        }
    }

    public void StartToBlink()
    {
        // This guard keeps a single coroutine running; Blink reads currentBlinkTime every frame,
        // so interval changes apply at once.
        if (blinking) return;

        blinking = true;
        StartCoroutine( Blink() );
    }

    public void StopBlinking()
    {
        if (!blinking) return;

        blinking = false;
        // Re-activating the object makes sure it is not left hidden in the middle of a blink.
        objectToBlink.SetActive(true);

        StopAllCoroutines();
    }

    protected System.Collections.IEnumerator Blink()
    {
        float currentTime = 0.0f;

        while (true)
        {
            // Uses in-game time, so the blinking follows that clock.
            currentTime += InGameTime.deltaTime;
            if (currentTime >= currentBlinkTime)
            {
                objectToBlink.SetActive(!objectToBlink.activeInHierarchy);
                currentTime = 0;
            }
            yield return null;
        }
    }
}
