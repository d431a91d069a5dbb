/*
 * Finds or adds a CRTImageEffect on this object's camera, then has CRTEffectSettingsController
 * load its settings into that effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class CRTEffectLoader : MonoBehaviour
{
    [SerializeField]
    protected Camera camera;
    [UnityEngine.SerializeField]
    protected CRTImageEffect crtEffect;

    private void Start() {
        // Reset also runs as Unity's editor callback; calling it here fills references left empty
        // before settings load.
        Reset();
        CRTEffectSettingsController.StaticLoadSettingsToEffect(crtEffect);
    }

    private void Reset() {
        if(camera == null) {
            camera = GetComponent<Camera>();
        }

        if(camera != null && crtEffect == null) {
            crtEffect = camera.GetComponent<CRTImageEffect>();

            if(crtEffect == null) {
                crtEffect = camera.gameObject.AddComponent<CRTImageEffect>();
            }
        }
    }
}
