using UnityEngine;

/// <summary>
/// Contains setup data for the ai player.
/// </summary>
[System.Serializable]
public class AISetup
{
    /// <summary>
    /// Matches the four tier arrays below. GetSpellsForTier treats any other tier as tier 0.
    /// </summary>
    public const int TIER_COUNT = 4;

    #region Variables

    [Resource(typeof(TextAsset))]
    [SerializeField]
    private Resource _aiGraph;

    [SerializeField]
    private CreatureData _wizard;

    [SerializeField]
    private ActionData[] _spellsTier0;
    [SerializeField]
    private ActionData[] _spellsTier1;
    [SerializeField]
    private ActionData[] _spellsTier2;
    [SerializeField]
    private ActionData[] _spellsTier3;

    #endregion

    #region Accessors

    /// <summary>
    /// Gets the TextAsset used to define the ai graph.
    /// </summary>
    public TextAsset AIGraphData
    {
        // Null when no resource is set or when the asset is not a TextAsset.
        get { return _aiGraph != null ? _aiGraph.Asset as TextAsset : null; }
    }

    /// <summary>
    /// Gets the wizard used by the AI.
    /// </summary>
    public CreatureData Wizard
    {
        get { return _wizard; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates the wizard setup using the data defined in this setup.
    /// </summary>
    /// <returns></returns>
    public WizardSetup CreateWizardSetup(int tier)
    {
        // With no wizard there is no setup, so callers must handle null.
        if (_wizard == null)
            return null;

        var setup = new WizardSetup(_wizard);
        var spells = this.GetSpellsForTier(tier);
        // IDs start at 1 and count only filled slots. For example, spells [A, null, B] get IDs 1
        // and 2, and slot 1 keeps its default card.
        int inventoryID = 1;

        // Fills up to the shorter of the card slots and the tier's spells, and spells past the
        // last slot are dropped. The tier's array must not be null.
        for (int i = 0; i < setup.SpellCards.Length && i < spells.Length; ++i)
        {
            if (spells[i] == null)
                continue;

            setup.SpellCards[i] = new SpellCard(spells[i]);
            setup.SpellCards[i].InventoryID = inventoryID++;
        }

        return setup;
    }

    /// <summary>
    /// Gets all the spells for the given tier.
    /// </summary>
    public ActionData[] GetSpellsForTier(int tier)
    {
        switch (tier)
        {
            case 1:
                return _spellsTier1;
            case 2:
                return _spellsTier2;
            case 3:
                return _spellsTier3;
            // Negative and unknown tiers fall back to tier 0.
            default:
                return _spellsTier0;
        }
    }

    #endregion
}
