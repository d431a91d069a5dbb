/*
 * Hands out one narrative provider per provider type from a lazily loaded singleton hub.
 * GetProvider reuses a registered provider that still exists; otherwise it builds one from the
 * matching inspector prefab and registers it, going through UIStack for the UI type when
 * pushUIProviders is set. Providers can also register and unregister through the static methods,
 * and CurrentProvider returns a registered provider that has not ended.
 */
using System;
using System.Collections.Generic;
using GARNOVO;
using UnityEngine;

namespace Narrative
{
    /// <summary>
    /// Provider hub that can load from the resources any of the available
    /// providers
    /// </summary>
    public class NarrativeProviderHub : MonoBehaviour
    {
        /// <summary>
        /// Wrapper to export the providers prefabs to the inspector
        /// </summary>
        [Serializable]
        public struct TypeToProviderPrefab
        {
            public NarrativeProviderType type;
            public GameObject providerPrefab;
        }

        protected static NarrativeProviderHub mInstance = null;

        /// <summary>
        /// Each entry maps a provider type to its prefab; the first entry with a matching type is
        /// used.
        /// </summary>
        [SerializeField]
        protected TypeToProviderPrefab[] defaultProviderTypes = new TypeToProviderPrefab[3];  // Set from inspector

        [Tooltip("Push the UI narrative providers to the UIStack?")]
        [SerializeField]
        protected bool pushUIProviders = true;

        /// <summary>
        /// Holds one provider per type; registering a second provider of the same type replaces the
        /// first.
        /// </summary>
        protected Dictionary<NarrativeProviderType, IInGameNarrativeProvider> typesToProviders = new Dictionary<NarrativeProviderType, IInGameNarrativeProvider>(0);

        public static NarrativeProviderHub instance
        {
            get
            {
                if (mInstance == null)
                {
                    // The loaded prefab's Awake sets mInstance during Instantiate, which is what
                    // lets the getter return the new hub.
                    GameObject.Instantiate(Resources.Load("NarativeProviderHub"));
                }
                return mInstance;
            }

            protected set
            {
                mInstance = value;
            }
        }

        public static bool instanceAvailable
        {
            get
            {
                return mInstance != null;
            }
        }

        void Awake ()
        {
            // The first hub to wake becomes the instance; a later one destroys its own component.
            if (mInstance == null)
            {
                instance = this;
            }
            else if(mInstance != this)
            {
                Destroy(this);
                return;
            }
        }

        void OnDestroy ()
        {
            // Only the current instance clears the static reference, so a destroyed duplicate
            // leaves it in place.
            if (mInstance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Get a provider and instantiates it for this game scene
        /// </summary>
        /// <param name="type">Type of provider.</param>
        protected IInGameNarrativeProvider InstanceGetProvider(NarrativeProviderType type)
        {
            IInGameNarrativeProvider prov;
            // The extra cast check catches a provider whose Unity object was destroyed: the
            // interface reference is non-null, but Unity's equality reports it as null, so a new
            // provider is built.
            if (typesToProviders.TryGetValue(type, out prov) && prov != null && !(prov is UnityEngine.Object && (UnityEngine.Object)prov == null))
            {
                // A provider already exists, return it
                return prov;
            }

            // If not available, instantiate a new one and register it
            for (int i = 0; i < defaultProviderTypes.Length; ++i)
            {
                TypeToProviderPrefab def = defaultProviderTypes[i];
                if (def.type == type)
                {
                    IInGameNarrativeProvider provider = null;
					// If UIStack returns no object, nothing is registered and null is returned.
					if (pushUIProviders && type == NarrativeProviderType.UI) {
						GameObject created = UIStack.instance.PushUI (def.providerPrefab);
						if (created == null) {
							return null;
						}
						provider = created.GetComponent<IInGameNarrativeProvider> ();
					} else {
						provider = GameObjectUtils.Instantiate<IInGameNarrativeProvider> (def.providerPrefab, false, transform);
					}

                    // Registers under the type the provider reports, not under the requested type.
                    RegisterProvider(provider);
                    return provider;
                }
            }

            return null;
        }

        /// <summary>
        /// Register the provider for being retrieved via the common request method
        /// </summary>
        /// <param name="provider">Provider.</param>
        protected void InstanceRegisterProvider(IInGameNarrativeProvider provider)
        {
            if (provider == null)
            {
                return;
            }
            typesToProviders.AddOrReplace(provider.GetProviderType(), provider);
        }

        /// <summary>
        /// Indicate the provider should not be requested anymore
        /// </summary>
        /// <param name="provider">Provider.</param>
        protected void InstanceUnregisterProvider(IInGameNarrativeProvider provider)
        {
            if (provider == null)
            {
                return;
            }
            NarrativeProviderType type = provider.GetProviderType();
            // Removes whatever provider is registered for that type, even if it is a different
            // object than the one passed in.
            if (typesToProviders.ContainsKey(type))
            {
                typesToProviders.Remove(type);
            }
        }

        public static IInGameNarrativeProvider GetProvider(NarrativeProviderType type)
        {
            if (instance == null)
                return null;
            return instance.InstanceGetProvider(type);
        }

        public static void RegisterProvider(IInGameNarrativeProvider provider)
        {
            if (instance == null)
                return;
            instance.InstanceRegisterProvider(provider);
        }

        public static void UnregisterProvider(IInGameNarrativeProvider provider)
        {
            if (instance == null)
                return;
            instance.InstanceUnregisterProvider(provider);
        }

        public static IInGameNarrativeProvider CurrentProvider()
        {
            if (instance == null)
                return null;
            return instance.FirstActiveProvider();
        }

        public IInGameNarrativeProvider FirstActiveProvider()
        {
            // Returns the first provider in dictionary enumeration order whose HasEnded is false,
            // or null when all have ended.
            foreach (KeyValuePair<NarrativeProviderType, IInGameNarrativeProvider> regProvs in typesToProviders)
            {
                if (!regProvs.Value.HasEnded())
                {
                    return regProvs.Value;
                }
            }
            return null;
        }
    }
}
