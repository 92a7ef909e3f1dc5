// Stand-in for the Unity engine: runs coroutines once per frame after Update (host side).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): the running coroutines, in the order they were started.
    /// A coroutine stops when it ends, when it is stopped, when its behaviour is destroyed or
    /// when its GameObject is deactivated (disabling only the behaviour does not stop it).
    /// </summary>
    internal static class CoroutineScheduler
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            s_running.Add(coroutine);
            Advance(coroutine);
            // As in Unity, a routine that ended before its first yield gives no coroutine.
            return coroutine.Finished ? null : coroutine;
        }

        internal static void Stop(Coroutine coroutine)
        {
            coroutine.Finished = true;
            coroutine.Routines.Clear();
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in s_running)
            {
                if (ReferenceEquals(coroutine.Owner, owner))
                {
                    Stop(coroutine);
                }
            }
        }

        /// <summary>Forgets every coroutine (a new scene, entering or leaving Play mode).</summary>
        internal static void Clear()
        {
            foreach (Coroutine coroutine in s_running)
            {
                Stop(coroutine);
            }
            s_running.Clear();
        }

        /// <summary>Resumes, in start order, every coroutine whose wait is over.</summary>
        internal static void ResumeAll()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (coroutine.Finished)
                {
                    continue;
                }
                MonoBehaviour owner = coroutine.Owner;
                if (owner.IsDestroyed || !owner.gameObject.activeInHierarchy)
                {
                    Stop(coroutine);
                    continue;
                }
                if (!SceneRuntime.RunsNow(owner))
                {
                    continue;
                }
                if (coroutine.WaitingFor != null)
                {
                    if (!coroutine.WaitingFor.Finished)
                    {
                        continue;
                    }
                    coroutine.WaitingFor = null;
                }
                else if (Time.frameCount <= coroutine.YieldFrame)
                {
                    continue;
                }
                Advance(coroutine);
            }
            s_running.RemoveAll(coroutine => coroutine.Finished);
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine coroutine)
        {
            while (!coroutine.Finished)
            {
                if (coroutine.Routines.Count == 0)
                {
                    coroutine.Finished = true;
                    return;
                }
                IEnumerator current = coroutine.Routines.Peek();
                bool moved;
                try
                {
                    moved = current.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogScriptException(exception);
                    Stop(coroutine);
                    return;
                }
                if (coroutine.Finished)
                {
                    // Stopped from inside its own step.
                    return;
                }
                if (!moved)
                {
                    // The nested routine ended: the one that yielded it goes on at once.
                    coroutine.Routines.Pop();
                    continue;
                }
                object yielded = current.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.Routines.Push(nested);
                    continue;
                }
                if (yielded is Coroutine other)
                {
                    if (!other.Finished)
                    {
                        coroutine.WaitingFor = other;
                        return;
                    }
                    continue;
                }
                // null (or anything else): resume in the next frame.
                coroutine.YieldFrame = Time.frameCount;
                return;
            }
        }
    }
}
