/*
 * Describes an arcane fulcrum asset. It holds the model and wizard-entry effect prefabs as
 * resources, and it builds a live ArcaneFulcrumInstance on a new GameObject from spawn info.
 */
using UnityEngine;

public class ArcaneFulcrumData : AssetData
{
    #region Fields

    [Resource(typeof(GameObject)),
     SerializeField]
    private Resource _modelPrefab;

    [Resource(typeof(GameObject)),
     SerializeField]
    private Resource _wizardEnterEffect;

    #endregion

    #region Properties

    public GameObject ModelPrefab
    {
        get { return _modelPrefab != null ? _modelPrefab.Asset as GameObject : null; }
    }

    public GameObject WizardEnterEffect
    {
        get { return _wizardEnterEffect != null ? _wizardEnterEffect.Asset as GameObject : null; }
    }

    #endregion
    #region Create

    /// <summary>
    /// Returns null when the instance's Init rejects the data or spawn, and destroys the empty
    /// GameObject first so nothing is left in the scene.
    /// </summary>
    public ArcaneFulcrumInstance CreateInstance(SpawnInfo spawn)
    {
        var instance = new GameObject().AddComponent<ArcaneFulcrumInstance>();
        if (!instance.Init(this, spawn))
        {
            GameObject.Destroy(instance.gameObject);
            return null;
        }

        return instance;
    }

    #endregion

    #region Network

    public void Init(IOArcaneFulcrumData data)
    {
    }

    /// <summary>
    /// The check passes only when the IDs are equal; no other field is compared.
    /// </summary>
    public bool Validate(IOArcaneFulcrumData ioArcaneFulcrum)
    {
        if (ID != ioArcaneFulcrum.ID)
            return false;

        return true;
    }

    #endregion
}
