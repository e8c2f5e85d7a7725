/*
 * Holds the state of one match and the rules that move it forward. Awake creates every list and
 * the command queue and registers the object as Current. Init(GameData) loads the level, takes its
 * win conditions and spawn triggers, and creates the players. Init(IOGameInstance) then restores a
 * save by removing live objects the save lacks, creating empty objects for IDs it has, and filling
 * each from its saved record. Turns alternate between the players with IDs 1 and 2, and win
 * conditions are checked at each turn start and after kills, moves and fulcrum entries.
 * GameCommands run one at a time, in order, on a coroutine started in Start.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class GameInstance : MonoBehaviour
{
	/// <summary>
	/// Every player made by CreatePlayer is initialised with this power; players restored from a
	/// save get their values later from their saved records.
	/// </summary>
	public const int PLAYER_STARTING_POWER = 10;

	/// <summary>
	/// Static, so listeners hear of any instance. It fires only when the reference actually
	/// changes, and that includes the change to null in OnDestroy.
	/// </summary>
	public static event Action<GameInstance> CurrentChanged;
	/// <summary>
	/// Raised only through ChangeState; assigning the public State property directly does not raise
	/// it.
	/// </summary>
	public event Action<GameInstance, GameState> StateChanged;
	public event Action<GameInstance> GameStarted;
	public event Action<GameInstance> TurnEnded;
	public event Action<GameInstance> TurnStarted;
	public event Action<GameInstance, PlayerInstance, WinCondition> WinConditionCompleted;
	public event Action<GameInstance, PlayerInstance, WinCondition> WinConditionReopened;
	/// <summary>
	/// Raised for both kinds of unit: creature kills come through OnCreatureKilled and vortex kills
	/// through OnVortexKilled.
	/// </summary>
	public event Action<GameInstance, UnitInstance> UnitKilled;
	public event Action<GameInstance, CreatureInstance, NavNode> CreaturePushed;
	public event Action<GameInstance, CreatureInstance, NavNode> CreatureTeleported;
	public event Action<GameInstance, CreatureInstance> CreatureKilled;
	public event Action<GameInstance, CreatureInstance, int> CreatureDamaged;
	public event Action<GameInstance, CreatureInstance, int> CreatureHealed;
	public event Action<GameInstance, CreatureInstance, int> CreatureRevived;
	public event Action<GameInstance, CreatureInstance, CreatureModifier> CreatureModifierChanged;
	public event Action<GameInstance, CreatureInstance, ActionPerformData> CreaturePerformingAction;
	public event Action<GameInstance, LevelObjectInstance, UnitInstance> LevelObjectEntered;
	public event Action<GameInstance, CreatureInstance, CreatureInstance> CreatureBoundByChanged;
	public event Action<GameInstance, ArcaneFulcrumInstance, CreatureInstance> WizardEnteredArcaneFulcrum;
	public event Action<GameInstance, DropItemInstance, UnitInstance> DropItemEntered;

	/// <summary>
	/// Created at field initialisation rather than in Awake. Entries leave the list in OnTurnEnded
	/// once their RemainingTurns reaches zero or below, or through Remove.
	/// </summary>
	private readonly List<DropItemInstance> _dropItems = new List<DropItemInstance>();
	/// <summary>
	/// The running command stays at the head of the queue until its run and its end wait are both
	/// done. That is why IsCommandsRunning is true while it runs and why StopMoveCommand can Peek
	/// at it.
	/// </summary>
	private Queue<GameCommand> _commandQueue;
	/// <summary>
	/// Filled from a save in CreateObjects. It is cleared when a local human's turn starts, and by
	/// Init(IOGameInstance) when none of that player's creatures has moved or acted.
	/// </summary>
	private List<GameCommand> _playbackCommands;
	private List<WinCondition> _winConditions;
	private Transform _winConditionsParent;
	private PlayerInstance _currentPlayer;
	private PlayerInstance _localHumanPlayer;
	private List<SpawnTrigger> _spawnTriggers;
	private static GameInstance _current;
	private Coroutine _processRoutine;

	/// <summary>
	/// Awake assigns this, so the last instance to wake becomes Current. OnDestroy clears it only
	/// if it still points at the instance being destroyed.
	/// </summary>
	public static GameInstance Current
	{
		get { return _current; }
		private set
		{
			if (_current != value)
			{
				_current = value;

				if (CurrentChanged != null)
					CurrentChanged.Invoke(_current);
			}
		}
	}

	public GameState State { get; set; }
	public bool IsCommandsRunning { get { return _commandQueue.Count > 0; } }
	public int NextInstanceId { get; set; }
	public int CurrentTurn { get; set; }
	/// <summary>
	/// Two turns make one round. Turn 1 gives (0)/2+1 = 1, turn 2 gives (1)/2+1 = 1 through integer
	/// division, and turn 3 gives (2)/2+1 = 2.
	/// </summary>
	public int CurrentRound { get { return (CurrentTurn - 1) / 2 + 1; } }

	public PlayerInstance CurrentPlayer
	{
		get { return _currentPlayer; }
		// The fog-of-war logic player always follows the current player, even when that is null.
		// The visual player changes only when a local human takes over, so during an AI turn the
		// view stays with the human.
		set
		{
			_currentPlayer = value;

			FoWManager fowManager = FoWManager.FindInstance();
			if (fowManager != null)
			{
				fowManager.LogicPlayer = _currentPlayer;

				if (_currentPlayer != null && _currentPlayer.IsLocalHuman)
					fowManager.VisualPlayer = _currentPlayer;
			}
		}
	}

	public PlayerInstance CurrentEnemyPlayer { get { return CurrentPlayer.EnemyPlayer; } }

	public PlayerInstance LocalHumanPlayer
	{
		// A player that has been found is cached. A null result is not cached, so the search runs
		// again on every read until a local human exists.
		get
		{
			if (_localHumanPlayer == null)
				_localHumanPlayer = Players.FirstOrDefault(p => p.IsLocalHuman);

			return _localHumanPlayer;
		}
	}

	public AIPlayerInstance AIPlayer { get { return Players.FirstOrDefault(p => p.IsAI) as AIPlayerInstance; } }
	/// <summary>
	/// Returns 0 when no player is current, for example before StartGame.
	/// </summary>
	public int CurrentPlayerID { get { return (CurrentPlayer != null) ? CurrentPlayer.ID : 0; } }
	public WindsOfMagic CurrentWindDirection { get; set; }
	public GameData Data { get; private set; }
	public LevelInstance Level { get; private set; }
	public CampaignScenarioInstance Scenario { get; private set; }
	/// <summary>
	/// Gives an empty array when no level is loaded, so callers such as GetNavNode can search
	/// without a null check.
	/// </summary>
	public NavNode[] NavNodes { get { return (Level != null) ? Level.NavNodes : new NavNode[0]; } }
	public List<PlayerInstance> Players { get; private set; }
	public List<CreatureInstance> Creatures { get; private set; }
	public List<VortexInstance> Vortexes { get; private set; }
	public List<UnitInstance> Units
	{
		// Builds a new list on every read, creatures first and then vortexes. Changes to the
		// returned list do not reach Creatures or Vortexes.
		get
		{
			List<UnitInstance> units = new List<UnitInstance>(Creatures.ConvertAll(c => c as UnitInstance));
			units.AddRange(Vortexes.ConvertAll(v => v as UnitInstance));
			return units;
		}
	}
	public List<ActionInstance> Actions { get; private set; }
	public List<PassiveActionInstance> PassiveActions { get; private set; }
	public List<ActionEffectInstance> ActionEffects { get; private set; }
	public List<ArcaneFulcrumInstance> ArcaneFulcrums { get; private set; }
	public List<LevelObjectInstance> LevelObjects { get; private set; }
	public List<AuraInstance> Auras { get; private set; }
	/// <summary>
	/// EndTurn alternates only between Player1 and Player2, so a game expects players with exactly
	/// these IDs.
	/// </summary>
	public PlayerInstance Player1 { get { return Players.FirstOrDefault(p => p.ID == 1); } }
	public PlayerInstance Player2 { get { return Players.FirstOrDefault(p => p.ID == 2); } }
	/// <summary>
	/// Winner and Loser stay null until CheckWinConditions, or another caller, sets MatchOutcome.
	/// </summary>
	public PlayerInstance Winner { get { return Players.FirstOrDefault(p => p.MatchOutcome == GameMatchOutcome.Won); } }
	public PlayerInstance Loser { get { return Players.FirstOrDefault(p => p.MatchOutcome == GameMatchOutcome.Lost); } }
	public ReadOnlyCollection<GameCommand> PlaybackCommands { get { return _playbackCommands.AsReadOnly(); } }
	public GameMode GameMode { get { return Data.GameMode; } }
	public ReadOnlyCollection<WinCondition> WinConditions { get { return _winConditions.AsReadOnly(); } }

	public Transform WinConditionsParent
	{
		// The container is found or created on first use, as a child named "Win Conditions" under
		// this object, and reused after that.
		get
		{
			if (_winConditionsParent == null)
			{
				_winConditionsParent = transform.FindChild("Win Conditions");
				if (_winConditionsParent == null)
				{
					_winConditionsParent = new GameObject("Win Conditions").transform;
					_winConditionsParent.parent = transform;
				}
			}
			return _winConditionsParent;
		}
	}

	public ReadOnlyCollection<SpawnTrigger> SpawnTriggers { get { return _spawnTriggers.AsReadOnly(); } }
	public Arena[] Arenas { get { return Level.Arenas; } }
	public GameStats Stats { get; private set; }
	/// <summary>
	/// Filters LevelObjects again on every read and returns a new list.
	/// </summary>
	public List<LevelObjectInstance> PlunderPacks { get { return LevelObjects.FindAll(o => o.Data.Type == LevelObjectType.PlunderPack); } }
	public ReadOnlyCollection<DropItemInstance> DropItems { get { return _dropItems.AsReadOnly(); } }

	/// <summary>
	/// Returns false when data is null or when the scene holds no LevelInstance. Data is assigned
	/// before either check, so it can stay set after a failed call.
	/// </summary>
	public bool Init(GameData data)
	{
		if (data == null)
			return false;

		Data = data;

		// Load level from data
		if (Application.loadedLevelName != data.Level.SceneName)
			Application.LoadLevel(data.Level.SceneName);

		Level = LevelInstance.Current;
		if (Level == null)
		{
			Debug.LogError("No Level found in scene!");
			return false;
		}

		Scenario = CampaignScenarioInstance.Current;

		// Win conditions are taken from the level only the first time. A Skirmish level that has
		// none of its own uses its Campaign conditions. They are moved under this object's
		// container so that the level's container below can be destroyed without taking them with
		// it.
		if (_winConditions == null)
		{
			// Get win conditions from Level
			_winConditions = new List<WinCondition>(Level.GetWinConditions(GameMode));
			if (_winConditions.Count == 0 && GameMode == GameMode.Skirmish)
			{
				_winConditions = new List<WinCondition>(Level.GetWinConditions(GameMode.Campaign));
			}
			foreach (WinCondition winCondition in _winConditions)
			{
				winCondition.transform.parent = WinConditionsParent;
			}
		}

		// Destroy the win conditions game object, since we don't need them anymore.
		if (Level.WinConditionsParent != null)
			Destroy(Level.WinConditionsParent.gameObject);

		// Only Campaign and Skirmish use the level's spawn triggers; every other mode gets an
		// empty list.
		if (_spawnTriggers == null)
		{
			// Get spawn trigger from Level.
			if (GameMode == GameMode.Campaign || GameMode == GameMode.Skirmish)
				_spawnTriggers = new List<SpawnTrigger>(Level.SpawnTriggers);
			else
				_spawnTriggers = new List<SpawnTrigger>();
		}


		// Players
		foreach (PlayerData playerData in data.Players)
		{
			// A player is created only when its ID is not yet known, so calling Init again does
			// not create the players twice.
			PlayerInstance player = GetPlayer(playerData.PlayerID);
			if (player == null)
				CreatePlayer(playerData);
		}

		// Update FoWManager
		FoWManager fowManager = FoWManager.FindInstance();
		if (fowManager != null)
			fowManager.Initialize();

		return true;
	}

	/// <summary>
	/// The order matters. Objects missing from the save are removed first and empty objects are
	/// created for the saved IDs. After io.Init, InitializeObjects copies the saved state into
	/// them. NextInstanceId is restored afterwards, so any IDs handed out during these steps are
	/// overwritten by the saved counter.
	/// </summary>
	public bool Init(IOGameInstance io)
	{
		GameData data = new GameData(io.Data);
		if (Init(data))
		{
			State = (GameState)io.State;
			CurrentTurn = io.CurrentTurn;

			DestroyObjects(io);
			CreateObjects(io);
			io.Init(this);
			InitializeObjects(io);

			NextInstanceId = io.NextInstanceID;
			CurrentPlayer = GetPlayer(io.CurrentPlayerID);
			CurrentWindDirection = (WindsOfMagic)io.CurrentWindDirection;

			if (CurrentPlayer.IsLocalHuman)
			{
				if (!CurrentPlayer.Creatures.Any(c => c.HasMoved || c.ActionCount > 0))
				{
					// Clear the playback file because all creatures are sitting at their start pos and didn't perform any
					// actions since start of round. Playback won't do anything here.
					_playbackCommands.Clear();
				}
			}

			FoWManager fowManager = FoWManager.FindInstance();
			if (fowManager != null)
				fowManager.OnParameterChanges(true);

			// Without saved stats, the empty GameStats created in Awake is kept.
			if (io.Stats != null)
				Stats = new GameStats(io.Stats);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Works only from the Init state. It calls the player's OnTurnStarted directly rather than the
	/// private OnTurnStarted, so the first turn raises no TurnStarted event, runs no win-condition
	/// check and does not clear playback. Only creatures present at this moment are added to Stats.
	/// </summary>
	public void StartGame()
	{
		if (State != GameState.Init)
		{
			Debug.LogWarning("Game already started");
			return;
		}

		CurrentPlayer = Player1;
		CurrentTurn = 1;
		CurrentPlayer.OnTurnStarted();
		ChangeState(GameState.Running);

		foreach (CreatureInstance creature in Creatures)
			Stats.AddCreature(creature);

		if (GameStarted != null)
			GameStarted.Invoke(this);
	}

	public void EndGame()
	{
		// CheckWinConditions sets both outcomes before it calls this method, so its path always
		// passes this guard.
		if (Players.Any(p => p.MatchOutcome == GameMatchOutcome.None))
		{
			Debug.LogError("Set MatchOutcome for all players before ending game!");
			return;
		}

		ChangeState(GameState.GameOver);
	}

	/// <summary>
	/// Does nothing once the game is over. TurnEnded handlers still see the outgoing player. Any
	/// player other than Player1 hands over to Player1. For example, turn 3 held by Player1 becomes
	/// turn 4 for Player2, which is still round 2.
	/// </summary>
	public void EndTurn()
	{
		if (State == GameState.GameOver)
			return;

		OnTurnEnded();

		// Flip the players
		CurrentPlayer = (CurrentPlayer == Player1) ? Player2 : Player1;
		CurrentTurn++;

		OnTurnStarted();
	}

	/// <summary>
	/// Only enqueues. The command runs later on the ProcessCommandQueue coroutine, after all
	/// commands queued before it.
	/// </summary>
	public void RunCommand(GameCommand command)
	{
		_commandQueue.Enqueue(command);
	}

	public void RunCommand(IEnumerator routine, float startWait = 0, float endWait = 0)
	{
		// The waits are in seconds and are applied before and after the routine by
		// ProcessCommandQueue.
		GenericCommand command = new GenericCommand(routine);
		command.StartWait = startWait;
		command.EndWait = endWait;
		RunCommand(command);
	}

	public void RunCommand(Action action, float startWait = 0, float endWait = 0)
	{
		GenericCommand command = new GenericCommand(action);
		command.StartWait = startWait;
		command.EndWait = endWait;
		RunCommand(command);
	}

	/// <summary>
	/// During playback, EndRound requests are dropped so that replaying commands cannot end the
	/// round.
	/// </summary>
	public void RunCommand(SpecificCommandType specificCommand)
	{
		// Indicates that a command will not be run.
		if (State == GameState.Playback && specificCommand == SpecificCommandType.EndRound)
			return;

		SpecificCommand command = new SpecificCommand(specificCommand);
		RunCommand(command);
	}

	public List<CreatureInstance> GetCreatures(PlayerInstance player)
	{
		// Deactivated creatures are left out of this method and of GetMonsters and GetWizards.
		// GetTransformedWizards below does not filter on activeSelf.
		return Creatures.Where(c => c.Player == player && c.gameObject.activeSelf).ToList();
	}

	public List<CreatureInstance> GetMonsters(PlayerInstance player)
	{
		return Creatures.Where(c => c.Player == player && c.IsMonster && c.gameObject.activeSelf).ToList();
	}

	public List<CreatureInstance> GetWizards(PlayerInstance player)
	{
		return Creatures.Where(c => c.Player == player && c.IsWizard && c.gameObject.activeSelf).ToList();
	}

	public List<CreatureInstance> GetTransformedWizards(PlayerInstance player)
	{
		return Creatures.Where(c => c.Player == player && c.IsWizard && c.TransformedForm != null).ToList();
	}

	public bool IsTransformedCreature(CreatureInstance creature)
	{
		// True when the creature is the TransformedForm of any creature in the list.
		return Creatures.Any(c => c.TransformedForm == creature);
	}

	public PlayerInstance GetEnemyPlayer(PlayerInstance player)
	{
		// With two players this returns the other one. It returns null if player is the only one,
		// and the first player if player is null or not in the list.
		return Players.FirstOrDefault(p => p != player);
	}

	public PlayerInstance GetPlayer(int playerID)
	{
		return Players.FirstOrDefault(p => p.ID == playerID);
	}

	public CreatureInstance GetCreature(int instanceID)
	{
		// ID 0 means no ID has been assigned: Add(ObjectInstance) hands out IDs from
		// NextInstanceId, which starts at 1. Every typed lookup below returns null for 0 without
		// searching.
		if (instanceID == 0)
			return null;

		return Creatures.FirstOrDefault(c => c.InstanceID == instanceID);
	}

	public VortexInstance GetVortex(int instanceID)
	{
		if (instanceID == 0)
			return null;

		return Vortexes.FirstOrDefault(v => v.InstanceID == instanceID);
	}

	public ActionInstance GetAction(int instanceID)
	{
		if (instanceID == 0)
			return null;

		return Actions.FirstOrDefault(a => a.InstanceID == instanceID);
	}

	public PassiveActionInstance GetPassiveAction(int instanceID)
	{
		if (instanceID == 0)
			return null;

		return PassiveActions.FirstOrDefault(pa => pa.InstanceID == instanceID);
	}

	public ActionEffectInstance GetActionEffect(int instanceID)
	{
		if (instanceID == 0)
			return null;

		return ActionEffects.FirstOrDefault(ae => ae.InstanceID == instanceID);
	}

	public ArcaneFulcrumInstance GetArcaneFulcrum(int instanceID)
	{
		if (instanceID == 0)
			return null;

		return ArcaneFulcrums.FirstOrDefault(af => af.InstanceID == instanceID);
	}

	public LevelObjectInstance GetLevelObject(int instanceID)
	{
		if (instanceID == 0)
			return null;

		return LevelObjects.FirstOrDefault(af => af.InstanceID == instanceID);
	}

	public AuraInstance GetAura(int instanceID)
	{
		if (instanceID == 0)
			return null;

		return Auras.FirstOrDefault(a => a.InstanceID == instanceID);
	}

	public NavNode GetNavNode(int id)
	{
		// Here int.MaxValue is the value that means no node; 0 is searched like any other ID.
		if (id == int.MaxValue)
			return null;

		return NavNodes.FirstOrDefault(n => n.Id == id);
	}

	public DropItemInstance GetDropItem(int id)
	{
		if (id == 0)
			return null;

		return DropItems.FirstOrDefault(d => d.InstanceID == id);
	}

	public void Add(PlayerInstance player)
	{
		// Null and already-listed players are ignored, so the player's data is added to Data only
		// once.
		if (player != null && !Players.Contains(player))
		{
			Players.Add(player);
			Data.Add(player.Data);
		}
	}

	/// <summary>
	/// The ID is assigned before dispatch so the typed Add sees it, for example in its GetAction
	/// duplicate check. A call whose argument is statically typed as a creature, action or similar
	/// binds directly to the private overload and skips this assignment. An object of a type not
	/// tested here gets an ID but is stored nowhere.
	/// </summary>
	public void Add(ObjectInstance obj)
	{
		if (obj.InstanceID == 0)
			obj.InstanceID = NextInstanceId++;

		if (obj is ActionInstance)
			Add((ActionInstance)obj);
		else if (obj is CreatureInstance)
			Add((CreatureInstance)obj);
		else if (obj is ActionEffectInstance)
			Add((ActionEffectInstance)obj);
		else if (obj is VortexInstance)
			Add((VortexInstance)obj);
		else if (obj is ArcaneFulcrumInstance)
			Add((ArcaneFulcrumInstance)obj);
		else if (obj is PassiveActionInstance)
			Add((PassiveActionInstance)obj);
		else if (obj is AuraInstance)
			Add((AuraInstance)obj);
		else if (obj is LevelObjectInstance)
			Add((LevelObjectInstance)obj);
	}

	/// <summary>
	/// There is no duplicate or null check and no ID assignment, unlike Add(ObjectInstance).
	/// </summary>
	public void Add(DropItemInstance item)
	{
		item.DropItemEntered += OnDropItemEntered;
		_dropItems.Add(item);
		Data.Add(item.Data);
	}

	public void Remove(PlayerInstance player)
	{
		// Data keeps the player's data; only the list entry is removed.
		Players.Remove(player);
	}

	/// <summary>
	/// Only unregisters the object. The caller destroys its game object, as DestroyObjects does.
	/// </summary>
	public void Remove(ObjectInstance obj)
	{
		if (obj is ActionInstance)
			Remove((ActionInstance)obj);
		else if (obj is CreatureInstance)
			Remove((CreatureInstance)obj);
		else if (obj is ActionEffectInstance)
			Remove((ActionEffectInstance)obj);
		else if (obj is VortexInstance)
			Remove((VortexInstance)obj);
		else if (obj is ArcaneFulcrumInstance)
			Remove((ArcaneFulcrumInstance)obj);
		else if (obj is PassiveActionInstance)
			Remove((PassiveActionInstance)obj);
		else if (obj is AuraInstance)
			Remove((AuraInstance)obj);
		else if (obj is LevelObjectInstance)
			Remove((LevelObjectInstance)obj);
	}

	public void Remove(DropItemInstance item)
	{
		// The handler is removed only when the item was actually in the list.
		if (_dropItems.Remove(item))
			item.DropItemEntered -= OnDropItemEntered;
	}

	public List<WinCondition> GetWinConditions(int playerID)
	{
		return _winConditions.Where(win => win.PlayerID == playerID).ToList();
	}

	public List<WinCondition> GetWinConditions(PlayerInstance player)
	{
		if (player == null)
			return new List<WinCondition>();

		return GetWinConditions(player.ID);
	}

	/// <summary>
	/// Returns false while the queue is empty, while an arena is active, or when the head command
	/// is not a GroupMoveCommand. Otherwise it returns that command's own Stop result.
	/// </summary>
	public bool StopMoveCommand()
	{
		if (!IsCommandsRunning || Arena.IsActive)
			return false;

		GroupMoveCommand command = _commandQueue.Peek() as GroupMoveCommand;
		if (command == null)
			return false;

		return command.Stop();
	}

	#region Private Methods
	/// <summary>
	/// Instance types are matched to their saved records by InstanceID, and records with no live
	/// object are skipped. Win conditions, spawn triggers, arenas and drop items are matched by
	/// list position, so their order must follow the save. CreateObjects resizes those lists before
	/// this runs. Every saved player must already exist, since GetPlayer's result is used without a
	/// check.
	/// </summary>
	private void InitializeObjects(IOGameInstance io)
	{
		// NavNodes
		foreach (IONavNode ionobj in io.NavNodes)
		{
			NavNode navNode = GetNavNode(ionobj.Id);
			if (navNode != null)
				navNode.Init(ionobj);
		}

		// Players
		foreach (IOPlayerInstance ioplayer in io.Players)
		{
			PlayerInstance player = GetPlayer(ioplayer.ID);
			player.Init(ioplayer);
		}

		// Creatures
		foreach (IOCreatureInstance ioobj in io.Creatures)
		{
			CreatureInstance creature = GetCreature(ioobj.InstanceID);
			if (creature != null)
				creature.Init(ioobj);
		}

		// Vortexes
		foreach (IOVortexInstance ioobj in io.Vortexes)
		{
			VortexInstance vortex = GetVortex(ioobj.InstanceID);
			if (vortex != null)
				vortex.Init(ioobj);
		}

		// Actions
		foreach (IOActionInstance ioobj in io.Actions)
		{
			ActionInstance action = GetAction(ioobj.InstanceID);
			if (action != null)
				action.Init(ioobj);
		}

		// PassiveActions
		foreach (IOPassiveActionInstance ioobj in io.PassiveActions)
		{
			PassiveActionInstance passiveAction = GetPassiveAction(ioobj.InstanceID);
			if (passiveAction != null)
				passiveAction.Init(ioobj);
		}

		// ActionEffects
		foreach (IOActionEffectInstance ioobj in io.ActionEffects)
		{
			ActionEffectInstance actionEffect = GetActionEffect(ioobj.InstanceID);
			if (actionEffect != null)
				actionEffect.Init(ioobj);
		}

		// ArcaneFulcrums
		foreach (IOArcaneFulcrumInstance ioobj in io.ArcaneFulcrums)
		{
			ArcaneFulcrumInstance arcaneFulcrum = GetArcaneFulcrum(ioobj.InstanceID);
			if (arcaneFulcrum != null)
				arcaneFulcrum.Init(ioobj);
		}

		// LevelObjects
		foreach (IOLevelObjectInstance ioobj in io.LevelObjects)
		{
			LevelObjectInstance levelObj = GetLevelObject(ioobj.InstanceID);
			if (levelObj != null)
				levelObj.Init(ioobj);
		}

		// Auras
		foreach (IOAuraInstance ioobj in io.Auras)
		{
			AuraInstance aura = GetAura(ioobj.InstanceID);
			if (aura != null)
				aura.Init(ioobj);
		}

		// WinConditions
		for (int i = 0; i < _winConditions.Count && i < io.WinConditions.Count; i++)
		{
			WinCondition winCondition = _winConditions[i];
			IOWinCondition ioWinCondition = io.WinConditions[i];
			winCondition.Init(ioWinCondition);
		}

		// SpawnTriggers
		for (int i = 0; i < _spawnTriggers.Count && i < io.SpawnTriggers.Count; i++)
		{
			SpawnTrigger spawnTrigger = _spawnTriggers[i];
			IOSpawnTrigger ioSpawnTrigger = io.SpawnTriggers[i];
			spawnTrigger.Init(ioSpawnTrigger);
		}

		// Arenas
		for (int i = 0; i < Arenas.Length && i < io.Arenas.Count; i++)
		{
			Arena arena = Arenas[i];
			IOArena ioArena = io.Arenas[i];
			arena.Init(ioArena);
		}

		// DropItems
		for (int i = 0; i < _dropItems.Count && i < io.DropItems.Count; i++)
		{
			DropItemInstance dropItem = _dropItems[i];
			IODropItemInstance ioDropItem = io.DropItems[i];
			dropItem.Init(ioDropItem);
		}
	}

	/// <summary>
	/// Makes empty objects that carry only the saved InstanceID; InitializeObjects fills in their
	/// state later. The sections run in dependency order: an action is created only if its owner
	/// creature exists, and a passive action only if its action exists.
	/// </summary>
	private void CreateObjects(IOGameInstance io)
	{
		// Creatures
		foreach (IOCreatureInstance ioobj in io.Creatures)
		{
			if (GetCreature(ioobj.InstanceID) != null)
				continue;

			CreatureInstance creature = new GameObject().AddComponent<CreatureInstance>();
			creature.InstanceID = ioobj.InstanceID;
			Add(creature);
		}

		// Vortexes
		foreach (IOVortexInstance ioobj in io.Vortexes)
		{
			if (GetVortex(ioobj.InstanceID) != null)
				continue;

			VortexInstance vortex = new GameObject().AddComponent<VortexInstance>();
			vortex.InstanceID = ioobj.InstanceID;
			Add(vortex);
		}

		// Actions
		foreach (IOActionInstance ioobj in io.Actions)
		{
			if (GetAction(ioobj.InstanceID) != null)
				continue;

			if (GetCreature(ioobj.OwnerInstanceID) == null)
				continue;

			ActionInstance action = new GameObject().AddComponent<ActionInstance>();
			action.InstanceID = ioobj.InstanceID;
			Add(action);
		}

		// PassiveActions
		foreach (IOPassiveActionInstance ioobj in io.PassiveActions)
		{
			if (GetPassiveAction(ioobj.InstanceID) != null)
				continue;

			if (GetAction(ioobj.ActionInstanceID) == null)
				continue;

			PassiveActionInstance passiveAction = new GameObject().AddComponent<PassiveActionInstance>();
			passiveAction.InstanceID = ioobj.InstanceID;
			Add(passiveAction);
		}

		// ActionEffects
		foreach (IOActionEffectInstance ioobj in io.ActionEffects)
		{
			if (GetActionEffect(ioobj.InstanceID) != null)
				continue;

			ActionEffectInstance actionEffect = new GameObject().AddComponent<ActionEffectInstance>();
			actionEffect.InstanceID = ioobj.InstanceID;
			Add(actionEffect);
		}

		// ArcaneFulcrums
		foreach (IOArcaneFulcrumInstance ioobj in io.ArcaneFulcrums)
		{
			if (GetArcaneFulcrum(ioobj.InstanceID) != null)
				continue;

			ArcaneFulcrumInstance arcaneFulcrum = new GameObject().AddComponent<ArcaneFulcrumInstance>();
			arcaneFulcrum.InstanceID = ioobj.InstanceID;
			Add(arcaneFulcrum);
		}

		// LevelObjects
		foreach (IOLevelObjectInstance ioobj in io.LevelObjects)
		{
			if (GetLevelObject(ioobj.InstanceID) != null)
				continue;

			LevelObjectInstance levelObj = new GameObject().AddComponent<LevelObjectInstance>();
			levelObj.InstanceID = ioobj.InstanceID;
			Add(levelObj);
		}

		// Auras
		foreach (IOAuraInstance ioobj in io.Auras)
		{
			if (GetAura(ioobj.InstanceID) != null)
				continue;

			AuraInstance aura = new GameObject().AddComponent<AuraInstance>();
			aura.InstanceID = ioobj.InstanceID;
			Add(aura);
		}

		// PlaybackCommands
		_playbackCommands.Clear();
		// Records for which GameCommand.Create returns null are dropped.
		foreach (IOGameCommand command in io.PlaybackCommands)
		{
			GameCommand gameCommand = GameCommand.Create(command);
			if (gameCommand != null)
				_playbackCommands.Add(gameCommand);
		}

		// WinConditions
		if (_winConditions.Count != io.WinConditions.Count)
		{
			while (_winConditions.Count < io.WinConditions.Count)
			{
				WinCondition winCondition = new GameObject().AddComponent<WinCondition>();
				winCondition.transform.parent = WinConditionsParent;
				_winConditions.Add(winCondition);
			}

			while (_winConditions.Count > io.WinConditions.Count)
			{
				WinCondition winCondition = _winConditions[0];
				_winConditions.RemoveAt(0);
				Destroy(winCondition.gameObject);
			}
		}

		// SpawnTriggers
		if (_spawnTriggers.Count != io.SpawnTriggers.Count)
		{
			while (_spawnTriggers.Count < io.SpawnTriggers.Count)
			{
				SpawnTrigger spawnTrigger = new GameObject().AddComponent<SpawnTrigger>();
				spawnTrigger.transform.parent = Level.SpawnTriggersParent;
				_spawnTriggers.Add(spawnTrigger);
			}

			while (_spawnTriggers.Count > io.SpawnTriggers.Count)
			{
				SpawnTrigger spawnTrigger = _spawnTriggers[0];
				_spawnTriggers.RemoveAt(0);
				Destroy(spawnTrigger.gameObject);
			}
		}

		// Arenas
		if (Arenas.Length != io.Arenas.Count)
		{
			List<Arena> arenaList = new List<Arena>(Arenas);
			while (arenaList.Count < io.Arenas.Count)
			{
				Arena arena = new GameObject().AddComponent<Arena>();
				arena.transform.parent = Level.ArenasParent;
				arenaList.Add(arena);
			}

			while (arenaList.Count > io.Arenas.Count)
			{
				Arena arena = arenaList[0];
				arenaList.RemoveAt(0);
				Destroy(arena.gameObject);
			}
			Level.Arenas = arenaList.ToArray();
		}

		// DropItems
		foreach (IODropItemInstance ioobj in io.DropItems)
		{
			if (GetDropItem(ioobj.InstanceID) != null)
				continue;

			// No InstanceID is set, because drop items are matched to saved entries by position in
			// InitializeObjects.
			DropItemInstance levelObj = new GameObject().AddComponent<DropItemInstance>();
			Add(levelObj);
		}
	}

	private void DestroyObjects(IOGameInstance io)
	{
		// Creatures
		for (int i = 0; i < Creatures.Count; i++)
		{
			CreatureInstance creature = Creatures[i];
			if (io.GetCreature(creature.InstanceID) == null)
			{
				Remove(creature);
				i--;

				Destroy(creature.gameObject);
			}
		}

		// Vortexes
		for (int i = 0; i < Vortexes.Count; i++)
		{
			VortexInstance vortex = Vortexes[i];
			if (io.GetVortex(vortex.InstanceID) == null)
			{
				Remove(vortex);
				i--;

				Destroy(vortex.gameObject);
			}
		}

		// Actions
		for (int i = 0; i < Actions.Count; i++)
		{
			ActionInstance action = Actions[i];
			if (io.GetAction(action.InstanceID) == null)
			{
				Remove(action);
				i--;

				Destroy(action.gameObject);
			}
		}

		// PassiveActions
		for (int i = 0; i < PassiveActions.Count; i++)
		{
			PassiveActionInstance passiveAction = PassiveActions[i];
			if (io.GetPassiveAction(passiveAction.InstanceID) == null)
			{
				Remove(passiveAction);
				i--;

				Destroy(passiveAction.gameObject);
			}
		}

		// ActionEffects
		for (int i = 0; i < ActionEffects.Count; i++)
		{
			ActionEffectInstance actionEffect = ActionEffects[i];
			if (io.GetActionEffect(actionEffect.InstanceID) == null)
			{
				Remove(actionEffect);
				i--;

				Destroy(actionEffect.gameObject);
			}
		}

		// ArcaneFulcrums
		for (int i = 0; i < ArcaneFulcrums.Count; i++)
		{
			ArcaneFulcrumInstance arcaneFulcrum = ArcaneFulcrums[i];
			if (io.GetArcaneFulcrum(arcaneFulcrum.InstanceID) == null)
			{
				Remove(arcaneFulcrum);
				i--;

				Destroy(arcaneFulcrum.gameObject);
			}
		}

		// LevelObjects
		for (int i = 0; i < LevelObjects.Count; i++)
		{
			LevelObjectInstance levelObj = LevelObjects[i];
			if (io.GetLevelObject(levelObj.InstanceID) == null)
			{
				Remove(levelObj);
				i--;

				Destroy(levelObj.gameObject);
			}
		}

		// Auras
		for (int i = 0; i < Auras.Count; i++)
		{
			AuraInstance aura = Auras[i];
			if (io.GetAura(aura.InstanceID) == null)
			{
				Remove(aura);
				i--;

				Destroy(aura.gameObject);
			}
		}
	}

	private void ChangeState(GameState newState)
	{
		// Setting the same state again raises no event.
		if (State == newState)
			return;

		State = newState;
		if (StateChanged != null)
			StateChanged(this, newState);
	}

	private void CreatePlayer(PlayerData playerData)
	{
		GameObject playerObject = new GameObject(string.Format("Player {0}", playerData.PlayerID));
		PlayerInstance player;

		// AI players get their decision graph from the level's AI setup; human players get a plain
		// PlayerInstance.
		if (playerData.IsAI)
		{
			AIPlayerInstance aiPlayer = playerObject.AddComponent<AIPlayerInstance>();
			aiPlayer.AiGraph = AIGraph.Load(Level.AISetup.AIGraphData);
			player = aiPlayer;
		}
		else
		{
			player = playerObject.AddComponent<PlayerInstance>();
		}

		player.Init(playerData, PLAYER_STARTING_POWER);
		player.ForwardDirection = Level.GetPlayerDirection(player.ID);

		// Players are parented under this object; OnDestroy destroys them as well.
		playerObject.transform.parent = transform;

		Add(player);
	}
	#endregion

	#region MonoBehaviour Implementation
	/// <summary>
	/// Every list and the queue used elsewhere are created here, so Init must not run before Awake.
	/// IDs start at 1 so that 0 stays the unassigned value.
	/// </summary>
	public void Awake()
	{
		NextInstanceId = 1;
		Players = new List<PlayerInstance>();
		Creatures = new List<CreatureInstance>();
		Vortexes = new List<VortexInstance>();
		Actions = new List<ActionInstance>();
		PassiveActions = new List<PassiveActionInstance>();
		ActionEffects = new List<ActionEffectInstance>();
		ArcaneFulcrums = new List<ArcaneFulcrumInstance>();
		LevelObjects = new List<LevelObjectInstance>();
		Auras = new List<AuraInstance>();
		Stats = new GameStats();
		_commandQueue = new Queue<GameCommand>();
		_playbackCommands = new List<GameCommand>();
		Current = this;
	}

	/// <summary>
	/// Commands enqueued before Start wait here until the coroutine begins. The subscription is to
	/// a static event and is undone in OnDestroy.
	/// </summary>
	public void Start()
	{
		Arena.ArenaCompleted += OnArenaCompleted;
		_processRoutine = StartCoroutine(ProcessCommandQueue());
	}

	/// <summary>
	/// Checks the queue once per frame while it is empty. With StartWait 0.5 and EndWait 1, the
	/// next command starts at least 1.5 seconds plus the run time later. Commands enqueued during a
	/// run wait behind the current one.
	/// </summary>
	private IEnumerator ProcessCommandQueue()
	{
		while (true)
		{
			if (_commandQueue.Count > 0)
			{
				GameCommand command = _commandQueue.Peek();

				if (command.StartWait > 0)
					yield return new WaitForSeconds(command.StartWait);

				// Yielding the nested coroutine suspends this loop until command.Run has finished.
				yield return StartCoroutine(command.Run());

				if (command.EndWait > 0)
					yield return new WaitForSeconds(command.EndWait);

				_commandQueue.Dequeue();
			}
			else
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// The coroutine is stopped and the static Arena event released so a destroyed instance is no
	/// longer called.
	/// </summary>
	public void OnDestroy()
	{
		if (_processRoutine != null)
		{
			StopCoroutine(_processRoutine);
			_processRoutine = null;
		}

		Arena.ArenaCompleted -= OnArenaCompleted;

		foreach (PlayerInstance p in Players)
			Destroy(p.gameObject);

		foreach (CreatureInstance c in Creatures)
			Destroy(c.gameObject);

		foreach (VortexInstance v in Vortexes)
			Destroy(v.gameObject);

		foreach (ActionInstance a in Actions)
			Destroy(a.gameObject);

		foreach (PassiveActionInstance pa in PassiveActions)
			Destroy(pa.gameObject);

		foreach (ActionEffectInstance ae in ActionEffects)
			Destroy(ae.gameObject);

		foreach (ArcaneFulcrumInstance af in ArcaneFulcrums)
			Destroy(af.gameObject);

		foreach (LevelObjectInstance l in LevelObjects)
			Destroy(l.gameObject);

		if (this == Current)
			Current = null;
	}

	/// <summary>
	/// Discards any queued commands so nothing is left pending at quit.
	/// </summary>
	public void OnApplicationQuit()
	{
		if (_processRoutine != null)
		{
			StopCoroutine(_processRoutine);
			_processRoutine = null;
		}
		_commandQueue.Clear();
	}
	#endregion

	private void OnTurnEnded()
	{
		// Listeners see the outgoing player, since EndTurn switches players only after this method
		// returns.
		if (TurnEnded != null)
			TurnEnded.Invoke(this);

		if (CurrentPlayer != null)
			CurrentPlayer.OnTurnEnded();

		// Each drop item is checked after its own OnTurnEnded call. Expired items are removed and
		// destroyed, and i-- keeps the loop from skipping the next item.
		for (int i = 0; i < _dropItems.Count ; i++)
		{
			DropItemInstance dropItem = _dropItems[i];
			dropItem.OnTurnEnded();

			if (dropItem.RemainingTurns <= 0)
			{
				Remove(dropItem);
				Destroy(dropItem.gameObject);
				i--;
			}
		}
	}

	private void OnTurnStarted()
	{
		if (CurrentPlayer != null)
		{
			// Playback is cleared at the start of each local human turn.
			if (CurrentPlayer.IsLocalHuman)
				_playbackCommands.Clear();

			CurrentPlayer.OnTurnStarted();
		}

		if (TurnStarted != null)
			TurnStarted.Invoke(this);

		// Win conditions are checked after TurnStarted listeners have run.
		CheckWinConditions();
	}

	#region Instance Management
	/// <summary>
	/// Handlers are attached only the first time. Actions, passive actions, auras and Data.Add are
	/// processed on every call, and those typed Add methods do their own duplicate checks.
	/// </summary>
	private void Add(CreatureInstance creature)
	{
		if (creature == null)
			return;

		if (!Creatures.Contains(creature))
		{
			creature.Killed += OnCreatureKilled;
			creature.MovementStopped += OnCreatureMovementStopped;
			creature.ArcaneFulcrumEntered += OnCreatureEnteredArcaneFulcrum;
			creature.Pushed += OnCreaturePushed;
			creature.Teleported += OnCreatureTeleported;
			creature.Damaged += OnCreatureDamaged;
			creature.Healed += OnCreatureHealed;
			creature.Revived += OnCreatureRevived;
			creature.ModifierChanged += OnCreatureModifierChanged;
			creature.PerformingAction += OnCreaturePerformingAction;
			creature.BoundByChanged += OnCreatureBoundByChanged;
			Creatures.Add(creature);
		}

		Add(creature.DefaultAction);
		Add(creature.GrandMagicAction);

		foreach (ActionInstance action in creature.Actions)
			Add(action);

		foreach (PassiveActionInstance passiveAction in creature.PassiveActions)
			Add(passiveAction);

		foreach (AuraInstance aura in creature.Auras)
			Add(aura);

		Data.Add(creature.Data);
	}

	private void Add(VortexInstance vortex)
	{
		if (vortex == null)
			return;

		if (!Vortexes.Contains(vortex))
		{
			vortex.Killed += OnVortexKilled;
			Vortexes.Add(vortex);
		}
	}

	private void Add(ActionInstance action)
	{
		if (action == null)
			return;

		// Duplicates are detected by InstanceID, not by reference. GetAction(0) returns null, so
		// an action whose ID is still 0 is appended on every call.
		if (GetAction(action.InstanceID) == null)
			Actions.Add(action);

		Data.Add(action.Data);
	}

	private void Add(PassiveActionInstance passiveAction)
	{
		if (passiveAction == null)
			return;

		if (!PassiveActions.Contains(passiveAction))
			PassiveActions.Add(passiveAction);

		// Registering a passive action also registers the action it wraps.
		Add(passiveAction.Action);
	}

	private void Add(ActionEffectInstance actionEffect)
	{
		if (actionEffect == null)
			return;

		if (!ActionEffects.Contains(actionEffect))
			ActionEffects.Add(actionEffect);
	}

	private void Add(ArcaneFulcrumInstance arcaneFulcrum)
	{
		if (arcaneFulcrum == null)
			return;

		// Duplicates are detected by ID and the handler is attached only the first time; Data.Add
		// runs on every call.
		if (GetArcaneFulcrum(arcaneFulcrum.InstanceID) == null)
		{
			arcaneFulcrum.WizardEntered += OnWizardEnteredArcaneFulcrum;
			ArcaneFulcrums.Add(arcaneFulcrum);
		}

		Data.Add(arcaneFulcrum.Data);
	}

	private void Add(LevelObjectInstance levelObj)
	{
		if (levelObj == null)
			return;

		if (GetLevelObject(levelObj.InstanceID) == null)
		{
			levelObj.UnitEntered += OnLevelObjectEntered;
			LevelObjects.Add(levelObj);
		}

		Data.Add(levelObj.Data);
	}

	private void Add(AuraInstance aura)
	{
		if (aura == null)
			return;

		if (GetAura(aura.InstanceID) == null)
			Auras.Add(aura);

		Data.Add(aura.Data);
	}

	/// <summary>
	/// Works only if the creature was listed. It undoes each subscription made in
	/// Add(CreatureInstance) and unregisters the default and grand magic actions, the action list,
	/// the actions behind passive actions, and the auras.
	/// </summary>
	private void Remove(CreatureInstance creature)
	{
		if (creature != null && Creatures.Remove(creature))
		{
			creature.Killed -= OnCreatureKilled;
			creature.MovementStopped -= OnCreatureMovementStopped;
			creature.ArcaneFulcrumEntered -= OnCreatureEnteredArcaneFulcrum;
			creature.Pushed -= OnCreaturePushed;
			creature.Teleported -= OnCreatureTeleported;
			creature.Damaged -= OnCreatureDamaged;
			creature.Healed -= OnCreatureHealed;
			creature.Revived -= OnCreatureRevived;
			creature.ModifierChanged -= OnCreatureModifierChanged;
			creature.PerformingAction -= OnCreaturePerformingAction;
			creature.BoundByChanged -= OnCreatureBoundByChanged;

			Remove(creature.DefaultAction);
			Remove(creature.GrandMagicAction);

			foreach (ActionInstance action in creature.Actions)
				Remove(action);

			foreach (PassiveActionInstance passiveAction in creature.PassiveActions)
				Remove(passiveAction.Action);

			foreach (AuraInstance aura in creature.Auras)
				Remove(aura);
		}
	}

	private void Remove(VortexInstance vortex)
	{
		if (vortex != null && Vortexes.Remove(vortex))
		{
			vortex.Killed -= OnVortexKilled;
		}
	}

	private void Remove(ActionInstance action)
	{
		// No null check is needed, because List.Remove just returns false for an item that is not
		// in the list.
		Actions.Remove(action);
	}

	private void Remove(PassiveActionInstance passiveAction)
	{
		if (passiveAction != null && PassiveActions.Remove(passiveAction))
		{
			Remove(passiveAction.Action);
		}
	}

	private void Remove(ActionEffectInstance actionEffect)
	{
		ActionEffects.Remove(actionEffect);
	}

	private void Remove(ArcaneFulcrumInstance arcaneFulcrum)
	{
		if (ArcaneFulcrums.Remove(arcaneFulcrum))
		{
			arcaneFulcrum.WizardEntered -= OnWizardEnteredArcaneFulcrum;
		}
	}

	private void Remove(LevelObjectInstance levelObject)
	{
		if (LevelObjects.Remove(levelObject))
			levelObject.UnitEntered -= OnLevelObjectEntered;
	}

	private void Remove(AuraInstance aura)
	{
		Auras.Remove(aura);
	}
	#endregion

	/// <summary>
	/// Runs only while the state is Running. Completed and Reopened events fire only when a
	/// condition flips from false to true or from true to false. A player wins when they have at
	/// least one condition and all of them are complete, so a player with none cannot win here.
	/// Players are checked in list order, and the first winner ends the game and stops the loop.
	/// </summary>
	private void CheckWinConditions()
	{
		if (State != GameState.Running)
			return;

		foreach (PlayerInstance p in Players)
		{
			List<WinCondition> winConditions = GetWinConditions(p);
			foreach (WinCondition win in winConditions)
			{
				// Do we need to clear it?
				bool wasCompleted = win.IsCompleted;
				bool isCompleted = win.Evaluate(this);
				if (isCompleted && !wasCompleted && WinConditionCompleted != null)
					WinConditionCompleted.Invoke(this, p, win);

				// Do we need to reopen it?
				if (!isCompleted && wasCompleted && WinConditionReopened != null)
					WinConditionReopened.Invoke(this, p, win);
			}

			// Game Over if all conditions for p are completed
			bool allCompleted = winConditions.Count > 0 && winConditions.All(w => w.IsCompleted);
			if (allCompleted)
			{
				p.MatchOutcome = GameMatchOutcome.Won;
				p.EnemyPlayer.MatchOutcome = GameMatchOutcome.Lost;
				EndGame();
				return;
			}
		}
	}

	#region Event Handling
	/// <summary>
	/// Kills arriving after game over are ignored, so stats and events stop changing once a winner
	/// is set.
	/// </summary>
	private void OnCreatureKilled(UnitInstance unit)
	{
		if (State == GameState.GameOver)
			return;

		CreatureInstance creature = (CreatureInstance)unit;
		CreatureInstance killer = creature.LastEffectFromCreature;

		// If the creature was killed by a bound creature then add the kill to the shooter.
		if (killer != null)
		{
			if (killer.BoundBy != null)
				killer.BoundBy.Stats.OnCreatureKilled(creature);
			else
				killer.Stats.OnCreatureKilled(creature);
		}

		// Runs before the state test below, so a kill that ends the game leaves the creature in
		// place.
		CheckWinConditions();

		// Destroy the creature in 3 seconds. But not when game is over,
		// because we need the creature for the animation that plays on game over.
		if (State != GameState.GameOver)
		{
			// Destroy all non wizards. Wizards are destroyed only for AI players. Not human players i.e GameCenter/Local
			if ((!creature.IsWizard) || (creature.IsWizard && creature.Player.IsAI))
				Destroy(creature.gameObject, 3.0f);
		}

		// UnitKilled is raised before CreatureKilled.
		if (UnitKilled != null)
			UnitKilled.Invoke(this, unit);

		if (CreatureKilled != null)
			CreatureKilled.Invoke(this, creature);
	}

	/// <summary>
	/// Moves and fulcrum entries can complete or reopen position-based conditions, so both re-run
	/// the check.
	/// </summary>
	private void OnCreatureMovementStopped(UnitInstance unitInstance)
	{
		CheckWinConditions();
	}

	private void OnCreatureEnteredArcaneFulcrum(CreatureInstance creature, ArcaneFulcrumInstance arcaneFulcrum)
	{
		CheckWinConditions();
	}

	/// <summary>
	/// This handler and the ones after it forward a creature's event, adding this instance as the
	/// sender.
	/// </summary>
	private void OnCreaturePushed(CreatureInstance creature, NavNode fromNode)
	{
		if (CreaturePushed != null)
			CreaturePushed.Invoke(this, creature, fromNode);
	}

	private void OnCreatureTeleported(CreatureInstance creature, NavNode fromNode)
	{
		if (CreatureTeleported != null)
			CreatureTeleported.Invoke(this, creature, fromNode);
	}

	private void OnCreatureDamaged(CreatureInstance creature, int damage)
	{
		if (CreatureDamaged != null)
			CreatureDamaged.Invoke(this, creature, damage);
	}

	private void OnCreatureHealed(CreatureInstance creature, int amount)
	{
		if (CreatureHealed != null)
			CreatureHealed.Invoke(this, creature, amount);
	}

	private void OnCreatureRevived(CreatureInstance creature, int hp)
	{
		if (CreatureRevived != null)
			CreatureRevived.Invoke(this, creature, hp);
	}

	private void OnCreatureModifierChanged(CreatureInstance creature, CreatureModifier modifier)
	{
		if (CreatureModifierChanged != null)
			CreatureModifierChanged.Invoke(this, creature, modifier);
	}

	private void OnCreaturePerformingAction(CreatureInstance creature, ActionPerformData performData)
	{
		if (CreaturePerformingAction != null)
			CreaturePerformingAction.Invoke(this, creature, performData);
	}

	private void OnCreatureBoundByChanged(CreatureInstance creature, CreatureInstance boundBy)
	{
		if (CreatureBoundByChanged != null)
			CreatureBoundByChanged.Invoke(this, creature, boundBy);
	}

	/// <summary>
	/// Vortex kills are not ignored after game over, do not trigger a win-condition check, and are
	/// destroyed at once instead of after a delay.
	/// </summary>
	private void OnVortexKilled(UnitInstance unit)
	{
		if (UnitKilled != null)
			UnitKilled.Invoke(this, unit);

		Destroy(unit.gameObject);
	}

	private void OnArenaCompleted(Arena arena)
	{
		// Every arena raises this static event, and EndTurn does nothing once the game is over.
		EndTurn();

		// if the human got the effect which caused the AI to respawn creatures,
		// then end the turn again so that the AI will get his new turn.
		if (CurrentPlayer.IsAI)
			EndTurn();
	}

	/// <summary>
	/// The level object, drop item and fulcrum handlers forward their events to listeners in the
	/// same way.
	/// </summary>
	private void OnLevelObjectEntered(LevelObjectInstance levelObject, UnitInstance unit)
	{
		if (LevelObjectEntered != null)
			LevelObjectEntered(this, levelObject, unit);
	}

	private void OnDropItemEntered(DropItemInstance item, UnitInstance unit)
	{
		if (DropItemEntered != null)
			DropItemEntered(this, item, unit);
	}

	private void OnWizardEnteredArcaneFulcrum(ArcaneFulcrumInstance arcaneFulcrum, CreatureInstance wizard)
	{
		if (WizardEnteredArcaneFulcrum != null)
			WizardEnteredArcaneFulcrum(this, arcaneFulcrum, wizard);
	}
	#endregion
}
