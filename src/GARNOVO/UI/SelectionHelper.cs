using System.Collections.Generic;
using UnityEngine;

namespace GARNOVO.UI
{
    /// <summary>
    /// Finds which of a list of interactables lies next in a direction, from their navigable
    /// positions, for menu navigation by pad or keyboard.
    /// </summary>
    public class SelectionHelper
    {
        /// <summary>
        /// Weight of the sideways distance against the distance along the direction, so a
        /// candidate in line is preferred to a nearer one off to the side.
        /// </summary>
        const float SIDEWAYS_WEIGHT = 2f;

        /// <summary>
        /// The interactables that can be selected.
        /// </summary>
        public List<UIInteractableComponent> candidates { get; protected set; }

        public SelectionHelper(List<UIInteractableComponent> candidates_)
        {
            candidates = candidates_;
        }

        /// <summary>
        /// Replaces the candidates with the given list.
        /// </summary>
        public void UpdateCandidates(List<UIInteractableComponent> candidates_)
        {
            candidates = candidates_;
        }

        /// <summary>
        /// True when the interactable is one of the candidates.
        /// </summary>
        public bool ContainsInteractable(UIInteractableComponent interactable)
        {
            return interactable != null && candidates != null && candidates.Contains(interactable);
        }

        /// <summary>
        /// The candidate that is the object itself or holds it in its hierarchy, or null.
        /// </summary>
        public UIInteractableComponent SelectObject(GameObject selectedObject)
        {
            if (selectedObject == null || candidates == null)
            {
                return null;
            }

            for (Transform t = selectedObject.transform; t != null; t = t.parent)
            {
                for (int i = 0; i < candidates.Count; i++)
                {
                    if (candidates[i] != null && candidates[i].transform == t)
                    {
                        return candidates[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The candidate furthest towards the given side, e.g. the leftmost one for Left; the
        /// first candidate for None.
        /// </summary>
        public UIInteractableComponent SelectFirst(Directions side, bool visibleOnly)
        {
            Vector2 towards = DirectionUtilities.DirectionToVector2(side);
            UIInteractableComponent best = null;
            float bestScore = float.MinValue;
            int count = candidates != null ? candidates.Count : 0;
            for (int i = 0; i < count; i++)
            {
                UIInteractableComponent candidate = candidates[i];
                if (!IsSelectable(candidate, visibleOnly))
                {
                    continue;
                }

                float score = Vector2.Dot(candidate.position, towards);
                if (best == null || score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }
            return best;
        }

        /// <summary>
        /// The candidate next to the current one in the direction. reachedEnd is true when no
        /// candidate lies that way: then, with cycle, the one furthest the other way is returned
        /// (the selection wraps), else the current one. With no current candidate the first one
        /// on the side opposite the direction is returned.
        /// </summary>
        public UIInteractableComponent SelectNext(UIInteractableComponent current, Vector3 direction, bool cycle, bool visibleOnly, out bool reachedEnd)
        {
            reachedEnd = false;
            Vector2 towards = new Vector2(direction.x, direction.y);
            if (!ContainsInteractable(current))
            {
                Directions from = DirectionUtilities.GetOpposite(DirectionUtilities.VectorToDirectionStrict(towards, 0f));
                UIInteractableComponent first = SelectFirst(from, visibleOnly);
                reachedEnd = first == null;
                return first != null ? first : current;
            }

            if (towards.sqrMagnitude <= float.Epsilon)
            {
                return current;
            }
            towards.Normalize();

            UIInteractableComponent next = Closest(current, towards, visibleOnly, false);
            if (next != null)
            {
                return next;
            }

            reachedEnd = true;
            if (cycle)
            {
                next = Closest(current, towards, visibleOnly, true);
            }
            return next != null ? next : current;
        }

        /// <summary>
        /// Nearest candidate ahead of the current one, weighing its sideways offset; with
        /// furthestBehind, the one furthest behind it instead.
        /// </summary>
        protected UIInteractableComponent Closest(UIInteractableComponent current, Vector2 towards, bool visibleOnly, bool furthestBehind)
        {
            Vector2 origin = current.position;
            UIInteractableComponent best = null;
            float bestScore = float.MaxValue;
            for (int i = 0; i < candidates.Count; i++)
            {
                UIInteractableComponent candidate = candidates[i];
                if (candidate == current || !IsSelectable(candidate, visibleOnly))
                {
                    continue;
                }

                Vector2 offset = (Vector2)candidate.position - origin;
                float along = Vector2.Dot(offset, towards);
                float sideways = Mathf.Abs(towards.x * offset.y - towards.y * offset.x);
                if (furthestBehind ? along >= -Mathf.Epsilon : along <= Mathf.Epsilon)
                {
                    continue;
                }

                float score = along + SIDEWAYS_WEIGHT * sideways;
                if (best == null || score < bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }
            return best;
        }

        protected static bool IsSelectable(UIInteractableComponent candidate, bool visibleOnly)
        {
            return candidate != null && candidate.isActiveAndEnabled && (!visibleOnly || candidate.IsVisible());
        }
    }
}
