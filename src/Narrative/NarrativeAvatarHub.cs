/*
 * Keeps a static registry of narrative avatars per provider type, with at most one avatar per
 * CharacterID in each list. Registering replaces an avatar with the same ID or appends it; lookups
 * and removals scan the list linearly by ID.
 */
using System;
using System.Collections.Generic;

namespace Narrative
{
    /// <summary>
    /// Keep track of the characters chatting
    /// </summary>
    public class NarrativeAvatarHub
    {
        /// <summary>
        /// Static, so it is shared by all instances and kept across scene loads until avatars are
        /// unregistered.
        /// </summary>
        protected static Dictionary<NarrativeProviderType, List<IInGameNarrativeAvatar>> avatarsPerProviderType = new Dictionary<NarrativeProviderType, List<IInGameNarrativeAvatar>>();
        public NarrativeAvatarHub()
        {
            
        }
        
		/// <summary>
		/// Returns false only for a null avatar.
		/// </summary>
		public static bool RegisterAvatar (IInGameNarrativeAvatar avatar, NarrativeProviderType providerType)
		{
            if (avatar == null)
            {
                return false;
            }

            List<IInGameNarrativeAvatar> avatars = null;

            if (!avatarsPerProviderType.TryGetValue(providerType, out avatars))
            {
                avatars = new List<IInGameNarrativeAvatar>();
            }

            CharacterID id = avatar.ID();
            int i = 0;

            for (; i < avatars.Count; ++i)
            {
                if (avatars[i].ID() == id)
                {
                    avatars[i] = avatar;
					break;
                }
            }

            // The loop reached the end without a match, so the avatar is new for this type.
            if (i == avatars.Count)
                avatars.Add(avatar);

            // Stores the list back so that a newly created list is kept in the dictionary.
            avatarsPerProviderType.AddOrReplace(providerType, avatars);

            return true;
		}

        public static void UnregisterAvatar (IInGameNarrativeAvatar avatar, NarrativeProviderType providerType)
        {
            if (avatar == null)
            {
                return;
            }

            List<IInGameNarrativeAvatar> avatars = null;
            if (!avatarsPerProviderType.TryGetValue(providerType, out avatars))
            {
                return;
            }

            CharacterID id = avatar.ID();
            for (int i = 0; i < avatars.Count; ++i)
            {
                if (avatars[i].ID() == id)
                {
                    // Removes the first avatar with the same ID, which need not be the same object
                    // that was passed in.
                    avatars.RemoveAt(i);
                    return;
                }
            }
        }

		public static IInGameNarrativeAvatar AvatarForID (CharacterID id, NarrativeProviderType providerType)
		{
            List<IInGameNarrativeAvatar> avatars = null;

            if (!avatarsPerProviderType.TryGetValue(providerType, out avatars))
            {
                return null;
            }

            for (int i = 0; i < avatars.Count; ++i)
            {
                if (avatars[i].ID() == id)
                {
                    return avatars[i];
                }
            }

            return null;
		}

        public static List<IInGameNarrativeAvatar> GetAvatars(NarrativeProviderType providerType)
        {
            List<IInGameNarrativeAvatar> avatars = null;
            if (!avatarsPerProviderType.TryGetValue(providerType, out avatars))
            {
                return new List<IInGameNarrativeAvatar>(0);
            }

            // Returns the stored list itself, so changes made by the caller alter the registry; an
            // unknown type gets a fresh empty list that is not stored.
            return avatars;
        }
    }
}
