/*
 * Animates a set of lights while enough entities stand in a detection area. The detector count is
 * normalized between `minEntities` and `maxEntities` into `partyValue`. The `partyValue` setter
 * starts the light coroutine when the value rises above zero and stops it, disabling the lights,
 * when it falls to zero or below. While it runs, the coroutine recolors and rotates the lights
 * every `timeToChangeLights` seconds and recomputes the value itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PartyZone : MonoBehaviour
{
    public AreaRangeDetector areaDetector;
    public int minEntities = 6;
    public int maxEntities = 14;

    protected float mPartyValue;
    public float partyValue
    {
        get
        {
            return mPartyValue;
        }
        protected set
        {
            // Acts only on a crossing of zero, so repeated positive values never start a second
            // coroutine. Example: with min 6 and max 14, ten targets give 0.5 and six or fewer
            // give a value of zero or less. Eighteen targets give 1.5, since nothing caps the
            // value at 1.
            bool mustStart = partyValue <= 0;
            mPartyValue = value;
            if (mustStart)
            {
                if (partyValue > 0)
                    StartParty();
            }
            else
            {
                if (value <= 0)
                    StopParty();
            }
        }
    }

    private void Start()
    {
        areaDetector.listeners += OnEntitiesDetected;
        // Starting from zero with zero starts nothing; this only seeds the value.
        partyValue = 0;
    }

    private void OnDestroy()
    {
        if(areaDetector != null)
        {
            areaDetector.listeners -= OnEntitiesDetected;
        }
    }

    protected void OnEntitiesDetected(AreaRangeDetector detector)
    {
        partyValue = (detector.targetsDetected - minEntities) / (float)(maxEntities - minEntities);
    }

    public void StartParty()
    {
        StartCoroutine(InternalParty());
    }

    public void StopParty()
    {
        // Stops every coroutine on this component, including the light loop.
        StopAllCoroutines();
        for (int i = 0; i < lightCasters.Length; i++)
        {
            VisibilityCaster2D light = lightCasters[i];
            light.enabled = false;
        }
    }

    public float minRotation = -45f;
    public int maxRotation = 45;
    public float timeToChangeLights = 1f;

    public VisibilityCaster2D[] lightCasters = new VisibilityCaster2D[0];
    protected IEnumerator InternalParty()
    {
        while(partyValue > 0)
        {
            for (int i = 0; i < lightCasters.Length; i++)
            {
                VisibilityCaster2D light = lightCasters[i];
                light.enabled = true;
                // Lights without a `Renderer` are only enabled, not recolored or rotated.
                if (light.GetComponent<Renderer>() != null)
                {
                    Material lightMaterial = light.GetComponent<Renderer>().material;

                    HSBColor color = HSBColor.FromColor(lightMaterial.color);
                    color.h = Random.value;
                    // The alpha follows `partyValue`, so a larger crowd gives more opaque lights.
                    color.a = partyValue;
                    lightMaterial.color = HSBColor.ToColor(color);

                    float angle = Random.Range(minRotation, maxRotation);
                    light.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                }
            }
            yield return Yielders.Seconds(timeToChangeLights);

            // If this drops to zero or below, the setter calls `StopParty`, which also ends this
            // coroutine.
            partyValue = (areaDetector.targetsDetected - minEntities) / (float)(maxEntities - minEntities);
        }
    }
}
