using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The slot under which characters are stored.
/// </summary>
public class GUICharacter3DSlot : MonoBehaviour
{
    [SerializeField]
    private int _slot;

    [SerializeField]
    private Vector3 _selectedPosition = Vector3.zero;

    [SerializeField]
    private Vector3 _unselectedPosition = Vector3.zero;

    [SerializeField]
    private GameObject _highlightedObject;

    [SerializeField]
    private float _tweenTime = 0.15f;

    private GameObject _activeModel;

    /// <summary>
    /// Models are created once per creature ID and reused, with -1 as the ghost entry; switching
    /// only toggles which one is active.
    /// </summary>
    private Dictionary<int, GameObject> _creatureModels = new Dictionary<int, GameObject>();

    /// <summary>
    /// Refreshes the currently showed model.
    /// </summary>
    public void Refresh()
    {
        var creature = GamePrefs.GetSelectedWizard(1, _slot);
        Show(creature);
    }

    /// <summary>
    /// Shows the model for the specified character.
    /// </summary>
    public void Show(CreatureData creature)
    {
        // If the creature data is null, use a special id to denote ghost model.
        var id = (creature != null) ? creature.ID : -1;
        if (!_creatureModels.ContainsKey(id))
        {
            var prefab = (creature != null) ? creature.FrontendPrefab : Resources.Load("Prefabs/Creatures/Wizards/Ghost") as GameObject;
            var model = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
            if (model != null)
            {
                // Parenting to the slot makes the model follow the slot's position changes from
                // SetSelected.
                model.transform.parent = transform;
                _creatureModels.Add(id, model);
            }
        }

        var activeModel = _creatureModels[id];
        // The requested model is already shown, so it is neither hidden nor re-shown.
        if (_activeModel == activeModel)
            return;

        // Hiding the previous model keeps at most one model active in the slot.
        if (_activeModel != null)
            _activeModel.SetActive(false);

        _activeModel = _creatureModels[id];
        _activeModel.SetActive(true);
    }

    /// <summary>
    /// Sets model sprite as selected or unselected.
    /// </summary>
    public void SetSelected(bool selected, bool showHighlight = true, bool immediate = false)
    {
        if (immediate)
        {
            transform.localPosition = selected ? _selectedPosition : _unselectedPosition;
        }
        else
        {
            TweenPosition.Begin(gameObject, _tweenTime, selected ? _selectedPosition : _unselectedPosition);
        }

        // The highlight appears only when the slot is selected and showHighlight is true.
        _highlightedObject.SetActive(showHighlight && selected);
    }
}
