// Stand-in for the Unity engine: QueryTriggerInteraction (whether physics queries hit trigger colliders).

namespace UnityEngine
{
    /// <summary>Whether a physics query hits trigger colliders.</summary>
    public enum QueryTriggerInteraction
    {
        /// <summary>Follows <see cref="Physics.queriesHitTriggers"/>.</summary>
        UseGlobal = 0,

        /// <summary>Trigger colliders are never hit.</summary>
        Ignore = 1,

        /// <summary>Trigger colliders are always hit.</summary>
        Collide = 2
    }
}
