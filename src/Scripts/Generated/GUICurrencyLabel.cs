/*
 * A label that counts to the inventory's gold or warpstone amount. Update polls the amount each
 * frame while no tween is running. On a change, Refresh starts iTween.ValueTo from the last shown
 * value with a random duration; it calls UpdateValue on each step and OnCompleted at the end,
 * which stores the new value and resumes polling.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class GUICurrencyLabel : MonoBehaviour
{
    #region Parameters

    public float MinTime = 0.5f;
    public float MaxTime = 1.0f;
    public iTween.EaseType EaseType = iTween.EaseType.easeInOutSine;

    public CurrencyType CurrencyType;
    /// <summary>
    /// Zero means no limit; otherwise the shown value is clamped to 0..MaxValue.
    /// </summary>
    public int MaxValue;

    #endregion

    #region Attributes

    private int _lastValue;
    private UILabel _label;

    /// <summary>
    /// While set, Update starts no new tween. A change made during a tween is caught on the first
    /// poll after it completes.
    /// </summary>
    private bool _isUpdating;
    private int _targetValue;

    #endregion

    #region Methods

    private void Refresh(int to)
    {
        _isUpdating = true;
        _targetValue = to;
        // Integer from and to values make iTween call UpdateValue with ints; the duration is
        // random between MinTime and MaxTime.
        iTween.ValueTo(gameObject, iTween.Hash("from", _lastValue, "to", to, "time", Random.Range(MinTime, MaxTime), "easetype", EaseType, "onupdate", "UpdateValue", "oncomplete", "OnCompleted"));
    }

    #endregion

    #region Callbacks

    protected void UpdateValue(int value)
    {
		if (MaxValue != 0)
        	value = Mathf.Clamp(value, 0, MaxValue);

		_label.text = string.Format("{0}", value);
    }

	protected void OnCompleted()
	{
	    _isUpdating = false;
        // If the inventory is gone, the last value resets to 0, so the next count starts from 0.
        if (Game.Inventory == null)
        {
            _lastValue = 0;
            return;
        }

	    _lastValue = _targetValue;
	}

	#endregion

    #region Unity Methods

    private int GetValue()
    {
        // Returns 0 with no inventory and 0 for any currency type other than gold and warpstones.
        if (Game.Inventory == null)
            return 0;

        switch (CurrencyType)
        {
            case CurrencyType.Gold: return Game.Inventory.Gold;
            case CurrencyType.Warpstone: return Game.Inventory.Warpstones;
            default: return 0;
        }
    }

    public void Start()
    {
        _label = GetComponent<UILabel>();
        // Shows the current amount at once, without counting up to it.
        _lastValue = GetValue();
        UpdateValue(_lastValue);
    }

    public void Update()
    {
		if (_isUpdating || Game.Inventory == null)
			return;

		switch (CurrencyType)
		{
            case CurrencyType.Gold:
                if (Game.Inventory.Gold != _lastValue)
                    Refresh(Game.Inventory.Gold);
                break;
            case CurrencyType.Warpstone:
                if (Game.Inventory.Warpstones != _lastValue)
                    Refresh(Game.Inventory.Warpstones);
			    break;
		}
	}

	#endregion
}
