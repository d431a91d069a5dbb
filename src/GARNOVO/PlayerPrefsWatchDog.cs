using System;
using UnityEngine;

namespace GARNOVO
{
    /// <summary>
    /// Calls the registered callbacks when the application quits (Application.quitting).
    /// </summary>
    public static class PlayerPrefsWatchDog
    {
        static event Action callbacks;

        static PlayerPrefsWatchDog()
        {
            Application.quitting += () => callbacks?.Invoke();
        }

        /// <summary>
        /// Registers callback to run at quit; registering it again does not make it run twice.
        /// </summary>
        public static void RegisterCallback(Action callback)
        {
            callbacks -= callback;
            callbacks += callback;
        }

        /// <summary>
        /// Removes callback.
        /// </summary>
        public static void UnregisterCallback(Action callback)
        {
            callbacks -= callback;
        }
    }
}
