// Stand-in for the Unity engine: Coroutine (a running StartCoroutine; yield it to wait for it to end).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A coroutine started by MonoBehaviour.StartCoroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routines.Push(routine);
        }

        // Host side (not Unity API): the behaviour that started it.
        internal MonoBehaviour Owner { get; }

        // Host side (not Unity API): the running routine on top, the routines waiting for it below.
        internal Stack<IEnumerator> Routines { get; } = new Stack<IEnumerator>();

        // Host side (not Unity API): another coroutine this one waits for, or null.
        internal Coroutine WaitingFor { get; set; }

        // Host side (not Unity API): the frame in which it last yielded; it resumes in a later one.
        internal int YieldFrame { get; set; }

        // Host side (not Unity API): true once it has ended or was stopped.
        internal bool Finished { get; set; }
    }
}
