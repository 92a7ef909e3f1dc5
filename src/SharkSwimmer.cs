/*
 * Turns FishSwimmer into a fast, wide-roaming shark by overwriting speed, roam radius, depth
 * wander range, body radius and the flee setting in Start before the base setup runs. All other
 * base fields keep their configured values.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>Large, fast predator that roams widely and does not flee from the player.</summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Northwind Studio/Ultimate Procedural Underwater And Islands/Shark Swimmer")]
    public sealed class SharkSwimmer : FishSwimmer
    {
        protected override CreatureSwimMotionPreset MotionPreset =>
            CreatureSwimMotionPreset.Shark;

        protected override void Start()
        {
            fleeFromPlayer = false;
            swimSpeed = 3.4f;
            roamRadius = 18f;
            depthWanderRange = 4f;
            bodyRadius = 0.42f;
            base.Start();
        }
    }
}
