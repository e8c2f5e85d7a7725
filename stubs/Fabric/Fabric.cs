// Stand-in for Fabric (audio middleware): no sound here; posted events play nothing.
using UnityEngine;

namespace Fabric
{
    public enum EventAction { PlaySound, StopSound }

    /// <summary>A node of the Fabric hierarchy, e.g. a volume group ("Master/Music") under the FabricManager.</summary>
    public class Component : MonoBehaviour
    {
        public float _volume = 1f;
        public bool _mute;

        public float Volume { get { return _volume; } }

        public bool Mute { get { return _mute; } set { _mute = value; } }

        public void SetVolume(float volume)
        {
            _volume = Mathf.Clamp01(volume);
        }
    }

    /// <summary>The root of the audio hierarchy (the "Audio" scene); it brings its EventManager with it.</summary>
    public class FabricManager : MonoBehaviour
    {
        public static FabricManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            if (GetComponent<EventManager>() == null)
                gameObject.AddComponent<EventManager>();
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }

    public class EventManager : MonoBehaviour
    {
        public static EventManager Instance { get; private set; }

        public void PostEvent(string eventName, EventAction action)
        {
        }

        public void PostEvent(string eventName, EventAction action, GameObject parent)
        {
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }

    /// <summary>Posts its event when told to (by EffectSettingsCollisionEventTrigger).</summary>
    public class EventTrigger : MonoBehaviour
    {
        public string _eventName = "";
        public EventAction _eventAction;

        public void PostEvent()
        {
            if (EventManager.Instance != null && !string.IsNullOrEmpty(_eventName))
                EventManager.Instance.PostEvent(_eventName, _eventAction, gameObject);
        }
    }
}
