// Stand-in for the Unity engine: Behaviour (a component that can be enabled and disabled).
namespace UnityEngine
{
    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        bool _enabled = true;

        /// <summary>Whether the behaviour is enabled (a script gets OnEnable/OnDisable when this changes).</summary>
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour script && !IsDestroyed)
                {
                    SceneRuntime.EnabledChanged(script);
                }
            }
        }

        // Host side (not Unity API): sets the flag without messages (Instantiate copies it).
        internal void SetEnabledQuietly(bool value)
        {
            _enabled = value;
        }
    }
}
