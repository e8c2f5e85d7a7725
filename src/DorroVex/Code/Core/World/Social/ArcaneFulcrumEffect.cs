/*
 * Wraps one effect GameObject whose visibility follows a fulcrum's active state.
 */
using UnityEngine;

public class ArcaneFulcrumEffect : MonoBehaviour
{
    #region Fields

    public GameObject Effect;

    #endregion
    #region ArcaneFulcrumEffect

    public void SetActive(bool isActive)
    {
        Effect.SetActive(isActive);
    }

    #endregion
}
