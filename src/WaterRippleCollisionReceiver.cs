/*
 * Passes trigger and collision entry events from its GameObject on to the assigned WaterModule,
 * and does nothing while Owner is unset.
 */
namespace UltimateProceduralUnderwaterAndIslands
{
    using UnityEngine;
    using UnityEngine.InputSystem;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.Universal;
    using UnityEngine.SceneManagement;
    /// <summary>
    /// Only one receiver fits on a GameObject, so each trigger or collision is forwarded once.
    /// </summary>
    [DisallowMultipleComponent]
    internal sealed class WaterRippleCollisionReceiver : MonoBehaviour
    {
        public WaterModule Owner;

        private void OnTriggerEnter(Collider other)
        {
            if (Owner != null) { Owner.NotifyTrigger(other); }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (Owner != null) { Owner.NotifyCollision(collision); }
        }

    }
}
