// Stand-in for the Unity engine: MonoBehaviour (the base of scripts; messages and coroutines).
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Base class of scripts. The frame loop calls their messages (Awake, OnEnable, Start,
    /// Update, LateUpdate, OnRenderObject, OnGUI, OnDisable, OnDestroy, OnApplicationQuit,
    /// OnValidate, Reset) by name, private ones included.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        MessageSet _messages;

        /// <summary>
        /// Starts a coroutine: it runs at once up to its first yield, and null is returned if it ends
        /// before one. "yield return null" resumes it in the next frame after Update; yielding an
        /// IEnumerator runs that as a nested coroutine and resumes this one when it ends; yielding
        /// a Coroutine waits for that one to end.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (IsDestroyed)
            {
                return null;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!", this);
                return null;
            }
            return CoroutineScheduler.Start(this, routine);
        }

        /// <summary>Stops a coroutine started by this behaviour.</summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.Owner, this))
            {
                CoroutineScheduler.Stop(routine);
            }
        }

        // Host side (not Unity API): the messages this script's type declares.
        internal MessageSet Messages => _messages ?? (_messages = MessageSet.ForType(GetType()));

        // Host side (not Unity API): Awake has been called.
        internal bool Awoken { get; set; }

        // Host side (not Unity API): OnEnable has been called and OnDisable not since.
        internal bool EnableCalled { get; set; }

        // Host side (not Unity API): Start has been called.
        internal bool Started { get; set; }
    }
}
