/*
 * On Start, posts the named event to play and then its _STOP_SOUND variant, optionally with the
 * loaded scene name appended first.
 */
using Fabric;
using UnityEngine;

public class AudioTrigger : MonoBehaviour
{
    public string Trigger;
    public bool AppendLevelName;

    public void Start()
    {
        if (!string.IsNullOrEmpty(Trigger))
        {
            var postfix = Trigger;
            if (AppendLevelName)
            {
                postfix += Application.loadedLevelName;
            }
            
            Audio.TriggerEvent(postfix);
            // With Trigger "amb_" in scene "Forest", this posts amb_Forest_STOP_SOUND as a stop
            // event.
            Audio.TriggerEvent(string.Format("{0}_STOP_SOUND", postfix), EventAction.StopSound);
        }
    }
}
