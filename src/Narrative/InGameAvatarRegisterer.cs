/*
 * Registers an avatar component with NarrativeAvatarHub under the InGame, UI and WorldUI provider
 * types, and unregisters it from all three on destroy. When any registration fails the component
 * stays enabled, and Update retries the whole set each frame until all succeed, then disables
 * itself. Awake disables the component when registerOnEnable is off, so nothing registers until
 * RegisterAll is called directly.
 */
using UnityEngine;
using Narrative;

namespace Narrative
{
    public class InGameAvatarRegisterer : MonoBehaviour
    {
        [SerializeField]
        protected Component avatarComponent;

        [SerializeField]
        protected bool registerOnEnable = true;

        [SerializeField]
        protected bool unregisterOnDestroy = true;

        /// <summary>
        /// True while at least one provider type refused the avatar; Update keeps calling
        /// RegisterAll until it clears.
        /// </summary>
        protected bool needsToRegister = false;

        void Awake()
        {
            enabled = registerOnEnable;
        }

        void OnEnable()
        {
            RegisterAll();
        }

        void OnDestroy()
        {
            if (unregisterOnDestroy)
            {
                UnregisterAll();
            }
        }

        void Update()
        {
            if (needsToRegister)
            {
                RegisterAll();
            }
            else
            {
                enabled = false;
            }
        }

        public void RegisterAll()
        {
            // Cleared first so a component that isn't an avatar doesn't keep retrying.
            needsToRegister = false;

            IInGameNarrativeAvatar avatar = avatarComponent as IInGameNarrativeAvatar;
            if (avatar == null)
            {
                return;
            }

            needsToRegister = true;
            // Each call is combined with the previous results, so a failure in any provider
            // causes a retry.
            needsToRegister &= RegisterInProviderType(avatar, NarrativeProviderType.InGame);
            // The non-short-circuit &= still attempts every provider after a failure.
            needsToRegister &= RegisterInProviderType(avatar, NarrativeProviderType.UI);
            needsToRegister &= RegisterInProviderType(avatar, NarrativeProviderType.WorldUI);
            // Inverted so the flag means a retry is needed: results true, false, true give false,
            // which becomes true.
            needsToRegister = !needsToRegister;
        }

        public bool RegisterInProviderType(IInGameNarrativeAvatar avatar, NarrativeProviderType providerType)
        {
            return NarrativeAvatarHub.RegisterAvatar(avatar, providerType);
        }

        public void UnregisterAll()
        {
            IInGameNarrativeAvatar avatar = avatarComponent as IInGameNarrativeAvatar;
            if (avatar == null)
            {
                return;
            }

            // Unregisters from all three, including any that refused registration.
            NarrativeAvatarHub.UnregisterAvatar(avatar, NarrativeProviderType.InGame);
            NarrativeAvatarHub.UnregisterAvatar(avatar, NarrativeProviderType.UI);
            NarrativeAvatarHub.UnregisterAvatar(avatar, NarrativeProviderType.WorldUI);
        }
    }
}
