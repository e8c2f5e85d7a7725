/*
 * A Unity component describing one spawn point in a level: what kind of thing it spawns (a
 * player's wizard or creature, an arcane fulcrum or a level object), the nav nodes it uses and the
 * data for that kind. Most members only expose serialized fields; the node getters and the tier
 * lookups add the choices. GetSpawnNode and GetWalkToNode pick nodes by type. GetCreatureAbilities
 * and CreateWizardSetup(int) fall back to tier 0 when the requested tier is empty. Before
 * serialization, fields that do not belong to the current type are cleared. Group and GameMode are
 * read from the nearest SpawnInfoGroup ancestor, with Campaign as the default.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpawnInfo : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// Values are given explicit numbers because Unity stores serialized enums as integers, so
    /// renumbering would change the meaning of saved spawns.
    /// </summary>
    public enum SpawnInfoType
    {
        Player1SelectedWizard = 0,
        Player2SelectedWizard = 1,
        Player1Creature = 2,
        Player2Creature = 3,
        ArcaneFulcrum = 4,
        LevelObject = 5
    }

    [System.Serializable]
    public struct WizardData
    {
        public CreatureData Wizard;
        public ActionData[] Spells;

        /// <summary>
        /// The wizard must be non-null because its SpellSlotCount sizes Spells; every slot starts
        /// empty.
        /// </summary>
        public WizardData(CreatureData wizard)
        {
            Wizard = wizard;
            Spells = new ActionData[Wizard.SpellSlotCount];
        }

        /// <summary>
        /// True as soon as one slot holds a spell; CreateWizardSetup(int) uses this to decide
        /// whether a tier is usable.
        /// </summary>
        public bool HasSpells
        {
            get {
                foreach (var spell in Spells) {
                    if (spell != null) {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Matches the four _creatureAbilities lists and is the exclusive upper bound on the tier that
    /// CreateWizardSetup(int) accepts.
    /// </summary>
    public const int ABILITY_TIERS = 4;

    [SerializeField]
    private int _id;

    [SerializeField]
    private SpawnInfoType _type;

    [SerializeField]
    private int _arenaID = -1;

    [SerializeField]
    private List<NavNode> _nodes;

    [SerializeField]
    private CreatureData _creature;

    /// <summary>
    /// One list per tier, selected by GetCreatureAbilities; OnBeforeSerialize clears all four for
    /// wizards, fulcrums and level objects.
    /// </summary>
    [SerializeField]
    private List<CreatureAbility> _creatureAbilities0;
    [SerializeField]
    private List<CreatureAbility> _creatureAbilities1;
    [SerializeField]
    private List<CreatureAbility> _creatureAbilities2;
    [SerializeField]
    private List<CreatureAbility> _creatureAbilities3;

    [SerializeField]
    private ArcaneFulcrumData _arcaneFulcrum;

    /// <summary>
    /// Wizard options, indexed by tier in CreateWizardSetup(int) and searched by wizard in
    /// GetUniqueCreature and CreateWizardSetup(CreatureData).
    /// </summary>
    [SerializeField]
    private WizardData[] _wizardData;

    [SerializeField]
    private LevelObjectData _levelObject;

    [SerializeField]
    private Vector3 _rotation;

    [SerializeField]
    private bool _wait = true;

    [SerializeField]
    private float _waitTime = 1f;

    [SerializeField]
    private bool _triggerSFX = true;

    [SerializeField]
    private bool _hasFixedCameraRotation;

    [SerializeField]
    private float _cameraRotation;

    /// <summary>
    /// Looked up again on each access, so it is null when no ancestor has a SpawnInfoGroup.
    /// </summary>
    public SpawnInfoGroup Group { get { return GetComponentInParent<SpawnInfoGroup>(); } }

    public SpawnInfoType Type { get { return _type; } }

    public GameMode GameMode { get { return Group != null ? Group.GameMode : GameMode.Campaign; } }

    public List<NavNode> Nodes { get { return _nodes; } }

    public CreatureData Creature { get { return _creature; } }

    /// <summary>
    /// A new array is built on each call, but its elements are the serialized lists themselves, so
    /// changing a list changes this spawn.
    /// </summary>
    public List<CreatureAbility>[] CreatureAbilities { get { return new List<CreatureAbility>[] { _creatureAbilities0, _creatureAbilities1, _creatureAbilities2, _creatureAbilities3 }; } }

    public WizardData[] WizardDatas { get { return _wizardData; } }

    public ArcaneFulcrumData ArcaneFulcrum { get { return _arcaneFulcrum; } }

    public LevelObjectData LevelObject { get { return _levelObject; } }

    public int ID { get { return _id; } }

    public bool IsWizardSpawn { get { return Type == SpawnInfoType.Player1SelectedWizard || Type == SpawnInfoType.Player2SelectedWizard; } }

    public int ArenaID { get { return _arenaID; } }

    public Vector3 Rotation { get { return _rotation; } }

    public bool Wait { get { return _wait; } }

    /// <summary>
    /// Reports 0 whenever Wait is off, whatever _waitTime holds.
    /// </summary>
    public float WaitTime { get { return Wait ? _waitTime : 0f; } }

    public bool TriggerSFX { get { return _triggerSFX; } }

    public bool HasFixedCameraRotation { get { return _hasFixedCameraRotation; } }

    public float CameraRotation { get { return _cameraRotation; } }

    /// <summary>
    /// Any playerID other than 1 is checked against the player 2 types, e.g. 0 or 3 behave like 2.
    /// </summary>
    public bool IsValidPlayer(int playerID)
    {
        if (playerID == 1) {
            return Type == SpawnInfoType.Player1Creature || Type == SpawnInfoType.Player1SelectedWizard;
        } else {
            return Type == SpawnInfoType.Player2Creature || Type == SpawnInfoType.Player2SelectedWizard;
        }
    }

    /// <summary>
    /// Unit spawns with two or more nodes appear at Nodes[1] and, through GetWalkToNode, walk to
    /// Nodes[0]; with a single node they appear at Nodes[0]. Fulcrums and level objects take a
    /// random node, since the integer Random.Range excludes its maximum and yields 0 to Count-1.
    /// </summary>
    public NavNode GetSpawnNode()
    {
        if (Nodes.Count == 0) {
            return null;
        }

        NavNode node = null;
        switch (Type) {
            case SpawnInfoType.Player1Creature:
            case SpawnInfoType.Player2Creature:
            case SpawnInfoType.Player1SelectedWizard:
            case SpawnInfoType.Player2SelectedWizard:
                node = Nodes.Count > 1 ? Nodes[1] : Nodes[0];
                break;
            case SpawnInfoType.ArcaneFulcrum:
            case SpawnInfoType.LevelObject:
                node = Nodes[Random.Range(0, Nodes.Count)];
                break;
        }

        return node;
    }

    /// <summary>
    /// Only unit types with at least two nodes get a target, Nodes[0]; other types and single-node
    /// spawns get null, meaning no walk.
    /// </summary>
    public NavNode GetWalkToNode()
    {
        NavNode node = null;
        switch (Type) {
            case SpawnInfoType.Player1Creature:
            case SpawnInfoType.Player2Creature:
            case SpawnInfoType.Player1SelectedWizard:
            case SpawnInfoType.Player2SelectedWizard:
                node = Nodes.Count > 1 ? Nodes[0] : null;
                break;
        }

        return node;
    }

    /// <summary>
    /// An out-of-range tier matches no case and stays null; for any tier other than 0 a null or
    /// empty list falls back to tier 0. E.g. tier 2 with an empty list returns _creatureAbilities0,
    /// and so does tier 7. Tier 0 is returned as stored, even if null.
    /// </summary>
    public List<CreatureAbility> GetCreatureAbilities(int tier)
    {
        List<CreatureAbility> abilities = null;
        switch (tier) {
            case 0:
                abilities = _creatureAbilities0;
                break;
            case 1:
                abilities = _creatureAbilities1;
                break;
            case 2:
                abilities = _creatureAbilities2;
                break;
            case 3:
                abilities = _creatureAbilities3;
                break;
            default:
                break;
        }

        if (tier != 0) {
            if (abilities == null || abilities.Count == 0) {
                abilities = _creatureAbilities0;
            }
        }

        return abilities;
    }

    /// <summary>
    /// Non-wizard spawns return _creature unchanged. For wizards the first entry whose wizard ID is
    /// not in playerWizardIds wins; if every entry is taken, FirstOrDefault returns the default
    /// struct and the result is null.
    /// </summary>
    public CreatureData GetUniqueCreature(int[] playerWizardIds)
    {
        if (_wizardData == null || _creature == null || _creature.Type != CreatureType.Wizard) {
            return _creature;
        }

        var data = _wizardData.FirstOrDefault(wd => wd.Wizard != null && !playerWizardIds.Contains(wd.Wizard.ID));
        return data.Wizard;
    }

    /// <summary>
    /// Finds the entry whose wizard equals the argument using ==; no match gives the default struct
    /// with a null Wizard and so null. Spells are copied by slot up to the shorter of the two
    /// arrays, and empty slots are skipped.
    /// </summary>
    public WizardSetup CreateWizardSetup(CreatureData wizardData)
    {
        if (_wizardData == null || wizardData == null) {
            return null;
        }

        var data = _wizardData.FirstOrDefault(wd => wd.Wizard == wizardData);
        if (data.Wizard == null) {
            return null;
        }

        var setup = new WizardSetup(data.Wizard);
        for (int i = 0; i < data.Spells.Length && i < setup.SpellCards.Length; ++i) {
            if (data.Spells[i] == null) {
                continue;
            }

            setup.SpellCards[i] = new SpellCard(data.Spells[i]);
        }

        return setup;
    }

    /// <summary>
    /// Tiers outside 0 to 3 return null. A tier beyond the array or with no spells falls back to
    /// entry 0, e.g. tier 2 with only two entries builds tier 0.
    /// </summary>
    public WizardSetup CreateWizardSetup(int tier)
    {
        if (_wizardData == null || tier < 0 || tier >= ABILITY_TIERS) {
            return null;
        }

        if (tier != 0 && (tier >= _wizardData.Length || !_wizardData[tier].HasSpells)) {
            tier = 0;
        }

        var data = _wizardData[tier];
        var setup = new WizardSetup(data.Wizard);
        for (int i = 0; i < data.Spells.Length && i < setup.SpellCards.Length; ++i) {
            if (data.Spells[i] == null) {
                continue;
            }

            setup.SpellCards[i] = new SpellCard(data.Spells[i]);
        }

        return setup;
    }

    /// <summary>
    /// Ensures Nodes is never null, so Nodes.Count in GetSpawnNode and GetWalkToNode can be read
    /// without a check.
    /// </summary>
    public void Awake()
    {
        if (_nodes == null) {
            _nodes = new List<NavNode>();
        }
    }

    /// <summary>
    /// Runs before Unity saves the component and nulls data unused by the current type, so only the
    /// relevant fields are written. Unit spawns keep wizard data for wizard creatures and the
    /// ability lists otherwise; with no creature set, both are kept.
    /// </summary>
    public void OnBeforeSerialize()
    {
        switch (_type) {
            case SpawnInfoType.Player1Creature:
            case SpawnInfoType.Player2Creature:
            case SpawnInfoType.Player1SelectedWizard:
            case SpawnInfoType.Player2SelectedWizard:
                _arcaneFulcrum = null;
                _levelObject = null;
                if (Creature != null) {
                    if (Creature.Type == CreatureType.Wizard) {
                        _creatureAbilities0 = null;
                        _creatureAbilities1 = null;
                        _creatureAbilities2 = null;
                        _creatureAbilities3 = null;
                    } else {
                        _wizardData = null;
                    }
                }
                break;
            case SpawnInfoType.ArcaneFulcrum:
                _levelObject = null;
                _creature = null;
                _creatureAbilities0 = null;
                _creatureAbilities1 = null;
                _creatureAbilities2 = null;
                _creatureAbilities3 = null;
                _wizardData = null;
                break;
            case SpawnInfoType.LevelObject:
                _arcaneFulcrum = null;
                _creature = null;
                _creatureAbilities0 = null;
                _creatureAbilities1 = null;
                _creatureAbilities2 = null;
                _creatureAbilities3 = null;
                _wizardData = null;
                break;
        }
    }

    /// <summary>
    /// Required by ISerializationCallbackReceiver; nothing is rebuilt after loading.
    /// </summary>
    public void OnAfterDeserialize()
    {
    }
}
