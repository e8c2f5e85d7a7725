using UnityEngine;

/// <summary>
/// Base of the modal dialogs (GUIPauseMenu): subclasses extend OnEnable/OnDisable to pause and resume the game.
/// </summary>
public class GUIModal : MonoBehaviour
{
    public virtual void OnEnable()
    {
    }

    public virtual void OnDisable()
    {
    }
}
