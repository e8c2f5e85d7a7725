/*
 * Runs one match in the scene. It builds a GameInstance from new game data or a saved game, spawns
 * the players' units, forwards the instance's events to its own events, and turns taps into move
 * and action commands that the GameInstance runs. Selection state (creature, action, move node,
 * action node, termination node) is shared by the property setters and the On...Changed handlers,
 * which hide the old node markers and outlines and draw new ones. Init must run before StartGame.
 * Update holds back move-node refreshes and saves until no command is running. Much of the
 * behaviour branches on Arena.IsActive: inside an arena the selected creature moves and acts node
 * by node, and outside it a tap moves the creature together with its player's other active
 * wizards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class GameController : MonoBehaviour
{
	public GameCamera Camera;

	public Material MarkerMove;
	public Material MarkerAction;
	public Material MarkerMoveNeighbour;
	public Material MarkerMoveInvalid;
	public Material MarkerSelectedMove;
	public Material MarkerSelectedAction;

	public NavSpline NavSpline;

	public GameObject SelectedCreatureProjector;

	public Outline MovementOutline;
	public Outline ActionOutline;
	public Outline HarmPhysicalOutline;
	public Outline HarmRangedOutline;
	public Outline HarmMagicOutline;
	public Outline AugmentOutline;
	public Outline HexOutline;

	public GameObject CreatureGhost;
	public GameObject ExitTileHighlightPrefab;
	public GameObject ValidMovePrefab;
	public GameObject InvalidMovePrefab;

	/// <summary>
	/// Backing field for Current. Awake sets it and OnDestroy clears it.
	/// </summary>
	private static GameController _current;

	private GameInstance _game;
	private NavGrid _navGrid;

	private CreatureInstance _selectedCreature;
	private NavNode _selectedMoveNode;
	private NavNode _selectedActionNode;
	/// <summary>
	/// Second target for actions whose data has HasTerminationTarget. Only OnTapNode sets it.
	/// SuggestTarget clears it when the first target changes, and so do ClearActionNodes,
	/// OnTapEmpty and the selection-change handlers.
	/// </summary>
	private NavNode _selectedActionTerminationNode;

	private ActionInstance _selectedAction;
	/// <summary>
	/// Arena move nodes of the selected creature, taken from its MoveNodes in ShowActionNodes.
	/// IsMoveNode reads it inside an arena. It is null while nothing is shown.
	/// </summary>
	private List<NavNode> _moveNodes;
	/// <summary>
	/// Target nodes of the selected action, or its termination nodes once a first target is chosen.
	/// ShowActionNodes recomputes it, and IsActionNode tests taps against it.
	/// </summary>
	private IList<NavNode> _actionNodes;

	/// <summary>
	/// Set by TriggerUpdateMoveNodes. Update consumes it only when no command is running, so many
	/// unit state changes collapse into one UpdateMoveNodes pass.
	/// </summary>
	private bool _updateMoveNodesTrigger = false;
	/// <summary>
	/// Cleared while an arena activates and set again when it is activated or a move is stopped.
	/// While false, ShowActionNodes does nothing.
	/// </summary>
	private bool _showActionNodes = true;
	/// <summary>
	/// True between a unit entering PerformingAction and OnCreatureActionPerformed. While true,
	/// HideNodeMarkers keeps ActionOutline visible so the preview of the affected nodes stays on
	/// screen.
	/// </summary>
	private bool _isCreaturePerformingAction = false;
	private bool _showBeepers = true;
	/// <summary>
	/// Only half of InputEnabled; the getter also requires UIInputEnabled.
	/// </summary>
	private bool _inputEnabled = true;

	private Transform _beepersParent;

	/// <summary>
	/// Pools of ten valid and ten invalid tap indicators, built in Start. GetValidityIndicator
	/// hands out the first inactive one, or nothing when all ten are active.
	/// </summary>
	private GameObject[] _validTargets;
	private GameObject[] _invalidTargets;

	/// <summary>
	/// Set by TriggerSaveGame. Update calls Game.Save once commands have finished.
	/// </summary>
	private bool _saveGameTrigger = false;

	public static event System.Action<GameController> CurrentChanged;
	public event System.Action<GameController, GameState> StateChanged;
	public event System.Action<GameController> TurnEnded;
	public event System.Action<GameController> TurnStarted;
	public event System.Action<GameController, CreatureInstance> SelectedCreatureChanged;
	public event System.Action<GameController, ActionInstance> SelectedActionChanged;
	public event System.Action<GameController, WindsOfMagic> WindDirectionChanged;
	public event System.Action<GameController, NavNode> SelectedActionNodeChanged;
	public event System.Action<GameController, NavNode> SelectedMoveNodeChanged;
	public event System.Action<GameController, CreatureInstance, GameCommand> CreatureCommandReceived;
	public event System.Action<GameController, GameObject> LookAtChanged;
	public event System.Action<GameController, CreatureInstance> CreatureMoveNodesChanged;
	public event System.Action<GameController, UnitInstance> UnitKilled;
	public event System.Action<GameController, CreatureInstance, NavNode> CreaturePushed;
	public event System.Action<GameController, GameInstance, CampaignScenarioInstance> GameOver;
	public event System.Action<GameController, List<InventoryItem>> PlunderPackOpened;

	public static GameController Current
	{
		get
		{
			return _current;
		}
		private set
		{
			// CurrentChanged fires only on a real change, so setting the same controller twice
			// raises nothing.
			if (_current != value)
			{
				_current = value;
				if (CurrentChanged != null)
				{
					CurrentChanged(_current);
				}
			}
		}
	}

	public GameInstance GameInstance
	{
		get
		{
			return _game;
		}
	}

	public GUIGameRoot GUI
	{
		get;
		set;
	}

	public CreatureInstance SelectedCreature
	{
		get
		{
			return _selectedCreature;
		}
		set
		{
			CreatureInstance creature = value;

			// If creature is a combo, forward to transformed form.
			if (creature != null && creature.TransformedForm != null)
				creature = creature.TransformedForm;

			// The check runs after the redirect to TransformedForm, so selecting a combo whose
			// form is already selected does nothing.
			if (_selectedCreature == creature)
				return;

			// The old creature loses its handlers, and the selection projector is parked under the
			// controller and hidden so it does not follow a creature that is no longer selected.
			if (_selectedCreature != null)
			{
				_selectedCreature.StateChanged -= OnSelectedCreatureStateChanged;
				_selectedCreature.MovedToNode -= OnSelectedCreatureMovedToNode;
				SelectedCreatureProjector.transform.parent = transform;
				SelectedCreatureProjector.SetActive(false);
			}

			_selectedCreature = creature;

			if (_selectedCreature != null)
			{
				_selectedCreature.StateChanged += OnSelectedCreatureStateChanged;
				_selectedCreature.MovedToNode += OnSelectedCreatureMovedToNode;
				// The projector becomes a child of the creature so it follows it. It sits 0.01
				// above the creature's origin at unit scale.
				SelectedCreatureProjector.transform.parent = _selectedCreature.transform;
				SelectedCreatureProjector.transform.localPosition = Vector3.up * 0.01f;
				SelectedCreatureProjector.transform.localScale = Vector3.one;
				SelectedCreatureProjector.SetActive(true);
			}

			// Resets move, action and target selection and redraws the markers for the new
			// creature.
			OnSelectedCreatureChanged();
		}
	}

	public ActionInstance SelectedAction
	{
		get
		{
			// Returns null whenever no creature is selected, even if the field still holds an
			// action.
			return SelectedCreature != null ? _selectedAction : null;
		}
		set
		{
			if (_selectedAction == value)
				return;

			_selectedAction = value;
			OnSelectedActionChanged();
		}
	}

	public NavNode SelectedActionNode
	{
		get
		{
			return _selectedActionNode;
		}
		set
		{
			if (_selectedActionNode == value)
				return;

			// The old node's marker is hidden here because the redraw below only hides markers and
			// outlines through HideNodeMarkers.
			if (_selectedActionNode != null)
				_selectedActionNode.HideMarker();

			_selectedActionNode = value;

			// The event fires before the markers are redrawn and before the creature turns toward
			// the node.
			if (SelectedActionNodeChanged != null)
				SelectedActionNodeChanged(this, _selectedActionNode);

			ShowNodeMarkers();
			OnSelectedActionNodeChanged();
		}
	}

	public IList<NavNode> ActionNodes
	{
		get
		{
			// Falls back to a new empty list, so callers can iterate without a null check. Changes
			// to that list are not kept.
			return _actionNodes ?? new List<NavNode>();
		}
	}

	public NavNode SelectedMoveNode
	{
		get
		{
			return _selectedMoveNode;
		}
		set
		{
			if (_selectedMoveNode == value)
				return;

			// Neighbours are hidden too because RefreshPotentialMoveNodes marks the neighbours of
			// the selected move node.
			if (_selectedMoveNode != null)
			{
				_selectedMoveNode.HideMarker();
				foreach (NavNode neighbour in _selectedMoveNode.GetNeighbours())
				{
					neighbour.HideMarker();
				}
			}

			_selectedMoveNode = value;
			OnSelectedMoveNodeChanged();
		}
	}

	public bool InputEnabled
	{
		get
		{
			return _inputEnabled && UIInputEnabled;
		}
		set
		{
			_inputEnabled = value;
		}
	}

	public bool UIInputEnabled
	{
		get
		{
			// Input is allowed only with a game, no command in progress, and a local human as the
			// current player.
			return _game != null && !_game.IsCommandsRunning &&
				_game.CurrentPlayer != null && _game.CurrentPlayer.IsLocalHuman;
		}
	}

	public GameState State
	{
		get
		{
			if (_game != null)
				return _game.State;
			else
				return GameState.PreGame;
		}
	}

	public LevelInstance Level
	{
		get
		{
			if (_game != null)
				return _game.Level;

			return null;
		}
	}

	public NavNode SelectedTerminationTargetNode
	{
		get
		{
			return _selectedActionTerminationNode;
		}
	}

	public PlayerInstance CurrentPlayer
	{
		get
		{
			// Unlike State or Level, this reads _game with no null check, so it needs Init to have
			// run.
			return _game.CurrentPlayer;
		}
		set
		{
			_game.CurrentPlayer = value;
		}
	}

	public PlayerInstance LocalHumanPlayer
	{
		get
		{
			return _game != null ? _game.LocalHumanPlayer : null;
		}
	}

	public int CurrentTurn
	{
		get
		{
			return _game.CurrentTurn;
		}
	}

	public int CurrentRound
	{
		get
		{
			return _game.CurrentRound;
		}
	}

	public WindsOfMagic CurrentWindDirection
	{
		get
		{
			if (_game != null)
				return _game.CurrentWindDirection;
			else
				return WindsOfMagic.None;
		}
		set
		{
			if (_game != null && _game.CurrentWindDirection != value)
			{
				_game.CurrentWindDirection = value;
				if (WindDirectionChanged != null)
				{
					WindDirectionChanged(this, _game.CurrentWindDirection);
				}
			}
		}
	}

	public PlayerInstance Player1
	{
		get
		{
			if (_game != null)
				return _game.Player1;
			else
				return null;
		}
	}

	public PlayerInstance Player2
	{
		get
		{
			if (_game != null)
				return _game.Player2;
			else
				return null;
		}
	}

	public int Tier
	{
		get;
		private set;
	}

	public int NextWarpstoneReward
	{
		get;
		set;
	}

	private Transform BeepersParent
	{
		// The "Beepers" holder is created on first use as a child of the controller. HideBeepers
		// clears its children.
		get
		{
			if (_beepersParent == null)
			{
				_beepersParent = new GameObject("Beepers").transform;
				_beepersParent.parent = transform;
			}
			return _beepersParent;
		}
	}

	/// <summary>
	/// Builds a fresh GameInstance, then sets the wind, the campaign tier, player spawns, arcane
	/// fulcrums, level objects and spawn-trigger creature data, and finally points the camera at
	/// the local wizard. Returns false if GameInstance.Init fails.
	/// </summary>
	public bool Init(GameData gameData)
	{
		if (_game != null)
		{
			Destroy(_game.gameObject);
			_game = null;
		}

		GameInstance game = new GameObject("GameInstance").AddComponent<GameInstance>();
		if (game.Init(gameData))
		{
			// This must come first: Level and the later spawn code read _game, which OnInitialized
			// sets.
			OnInitialized(game);

			game.CurrentWindDirection = Level.StartWindDirection;
			if (game.CurrentWindDirection == WindsOfMagic.None)
			{
				// The integer overload of Random.Range excludes its upper bound, so this picks a
				// value from 1 to 8.
				game.CurrentWindDirection = (WindsOfMagic)Random.Range(1, 9);
			}

			if (gameData.GameMode == GameMode.Campaign)
			{
				PlayerInstance p = game.Players.FirstOrDefault(player => { return player.IsLocalHuman; });
				if (p != null)
				{
					// The tier is the sum of the power costs of all non-null wizard setups. For
					// example, 29 gives tier 0, 30 to 69 give tier 1, 70 to 99 give tier 2, and
					// 100 or more give tier 3. Outside Campaign, or with no local human, Tier
					// keeps its current value.
					int totalCost = 0;
					foreach (WizardSetup setup in p.Data.WizardSetup)
					{
						if (setup != null)
						{
							totalCost += setup.GetTotalPowerCost();
						}
					}

					if (totalCost <= 29)
					{
						Tier = 0;
					}
					else if (totalCost <= 69)
					{
						Tier = 1;
					}
					else if (totalCost <= 99)
					{
						Tier = 2;
					}
					else
					{
						Tier = 3;
					}
				}
			}

			foreach (PlayerInstance player in game.Players)
			{
				// Only non-AI players get level spawns here.
				if (!player.IsAI)
				{
					SpawnInfo[] spawns = Level.GetPlayerSpawns(gameData.GameMode, player.ID);
					if (spawns.Length == 0 && gameData.GameMode == GameMode.Skirmish)
					{
						// For Skirmish use the spawns used for Campaign.
						spawns = Level.GetPlayerSpawns(GameMode.Campaign, player.ID);
					}

					// wizardIdx walks WizardSetup and skips null entries, and each wizard spawn
					// uses up one setup. For setups [null, A, B] and two wizard spawns, the first
					// skips index 0 and spawns A, and the second spawns B. Wizard spawns beyond
					// the last setup spawn nothing.
					int wizardIdx = 0;
					foreach (SpawnInfo spawn in spawns)
					{
						if (spawn.IsWizardSpawn && player.Data.WizardSetup != null)
						{
							for (; wizardIdx < player.Data.WizardSetup.Length && player.Data.WizardSetup[wizardIdx] == null; wizardIdx++) { }

							if (wizardIdx < player.Data.WizardSetup.Length && 
								player.Data.WizardSetup[wizardIdx] != null)
							{
								SpawnWizard(player, player.Data.WizardSetup[wizardIdx], spawn.GetSpawnNode(), spawn.ID);
							}
							wizardIdx++;
						}
						else if (spawn.Creature != null)
						{
							NavNode node = spawn.GetSpawnNode();
							CreatureInstance creature = SpawnCreature(spawn.Creature, node, player);
							if (creature != null)
							{
								creature.SpawnID = spawn.ID;
								// Extra abilities depend on the Tier computed above, so the tier
								// block must stay before this loop.
								List<CreatureAbility> abilities = spawn.GetCreatureAbilities(Tier);
								foreach (CreatureAbility ability in abilities)
								{
									creature.AddAbility(ability);
								}

								// SpawnCreature does not add the creature to the game. Here and in
								// SpawnWizard the caller does that.
								game.Add(creature);
							}
						}
					}
				}
			}

			SpawnInfo[] arcaneFulcrumSpawns = Level.GetArcaneFulcrumSpawns(gameData.GameMode);
			// Arcane fulcrums use the same Skirmish-to-Campaign fallback as player spawns. Level
			// objects below have no fallback.
			if (arcaneFulcrumSpawns.Length == 0 && gameData.GameMode == GameMode.Skirmish)
			{
				arcaneFulcrumSpawns = Level.GetArcaneFulcrumSpawns(GameMode.Campaign);
			}
			foreach (SpawnInfo spawn in arcaneFulcrumSpawns)
			{
				if (spawn.ArcaneFulcrum == null)
					continue;

				spawn.ArcaneFulcrum.CreateInstance(spawn);
			}

			foreach (SpawnInfo spawn in Level.GetLevelObjectSpawns(gameData.GameMode))
			{
				if (spawn.LevelObject == null)
					continue;

				spawn.LevelObject.CreateInstance(spawn);
			}

			// The creature data of every spawn-trigger group, except nulls, is registered in
			// gameData.
			SpawnTrigger[] spawnTriggers = Level.SpawnTriggers;
			foreach (SpawnTrigger spawnTrigger in spawnTriggers)
			{
				foreach (SpawnTrigger.CreatureGroup group in spawnTrigger.Groups)
				{
					foreach (CreatureData creature in group.Creatures)
					{
						if (creature != null)
						{
							gameData.Add(creature);
						}
					}
				}
			}

			if (game.LocalHumanPlayer != null)
			{
				CreatureInstance target = game.LocalHumanPlayer.Wizards.FirstOrDefault();
				Camera.SetTarget(target);
			}

			return true;
		}
		else
		{
			return false;
		}
	}

	public bool Init(IOGameInstance ioGame)
	{
		// Reuses the current GameInstance if one exists. If it is the same object, OnInitialized
		// returns at once.
		GameInstance game = _game ?? new GameObject("Game Instance").AddComponent<GameInstance>();
		if (game.Init(ioGame))
		{
			OnInitialized(game);
			// Applies the loaded state right away, so selection and camera match a restored
			// Running or GameOver game.
			OnGameStateChanged(game, game.State);
			return true;
		}
		else
		{
			return false;
		}
	}

	public void StartGame(bool highlightWinConditions = true)
	{
		if (_game == null)
		{
			Debug.LogError("GameController::StartGame - no GameInstance created (run Init first)!");
			return;
		}

		if (_game.Players.Count < 2)
		{
			Debug.LogError("GameController::StartGame - GameInstance does not have 2 players.");
			return;
		}

		// Outside an arena, the fog-of-war manager is refreshed before play begins.
		if (!Arena.IsActive)
		{
			FoWManager fowMgr = FoWManager.FindInstance();
			if (fowMgr != null)
			{
				fowMgr.OnParameterChanges(true);
			}
		}

		// Only a PreGame instance is started. A loaded game that is already running skips this but
		// still gets its win conditions highlighted.
		if (_game.State == GameState.PreGame)
		{
			_game.StartGame();
		}

		if (!Tutorial.IsActive && highlightWinConditions)
		{
			ShowAndHighlightWinConditions();
		}
	}

	public void EndGame()
	{
		// Runs the same end sequence that the GameOver state change starts.
		StartCoroutine(OnGameOver());
	}

	public void ExitGame()
	{
		// Leaving the match is reported as a failed progression with the default phase.
		NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.Fail, null);
		Game.OpenMainMenu();
	}

	public void EndTurn()
	{
		if (!InputEnabled)
			return;

		_game.EndTurn();
	}

	public CreatureInstance SpawnCreature(CreatureData creatureData, NavNode node, PlayerInstance player)
	{
		// After creation, every effect already on the node is applied to the new creature, and
		// then its events are hooked in OnCreatureSpawned.
		CreatureInstance creature = creatureData.CreateInstance(node, player);
		if (creature != null)
		{
			List<ActionEffectInstance> appliedEffects = node.GetAppliedEffects();
			foreach (ActionEffectInstance effect in appliedEffects)
			{
				effect.Apply(creature);
			}
			OnCreatureSpawned(creature);
		}
		return creature;
	}

	public VortexInstance SpawnVortex(VortexData vortexData, NavNode node, ActionInstance action, GameObject vortexObject)
	{
		VortexInstance vortex = vortexData.CreateInstance(node, action, vortexObject);
		if (vortex != null)
		{
			OnUnitSpawned(vortex);
		}
		return vortex;
	}

	public bool Move(CreatureInstance creature, NavNode node)
	{
		// A creature standing on a node flagged ArcaneFulcrum cannot move at all.
		// SetExitTileHighlight also sets that flag on exit tiles.
		if (creature.CurrentMoveNode.Type.IsSet(NavNodeType.ArcaneFulcrum))
			return false;

		if (Arena.IsActive)
		{
			// In an arena, a single idle creature that has not yet moved may move once, to a node
			// it can stand on.
			if (creature.State != UnitState.Idle || creature.HasMoved || !creature.CanStandOn(node))
				return false;

			MoveCommand move = new MoveCommand(creature, node);
			_game.RunCommand(move);

			if (CreatureCommandReceived != null)
			{
				CreatureCommandReceived(this, creature, move);
			}
		}
		else
		{
			if (creature.State == UnitState.Killed)
				return false;

			// Outside an arena, the tapped creature comes first and every other active wizard of
			// its player joins the group. The move fails if any of those wizards stands on an
			// ArcaneFulcrum node.
			List<CreatureInstance> creatures = new List<CreatureInstance> { creature };
			List<CreatureInstance> wizards = creature.Player.ActiveWizards;
			foreach (CreatureInstance wizard in wizards)
			{
				if (wizard.CurrentMoveNode.Type.IsSet(NavNodeType.ArcaneFulcrum))
					return false;

				if (wizard != creature)
				{
					creatures.Add(wizard);
				}
			}

			GroupMoveCommand move = new GroupMoveCommand(creatures, node);
			_game.RunCommand(move);

			if (CreatureCommandReceived != null)
			{
				CreatureCommandReceived(this, creature, move);
			}
		}

		return true;
	}

	public bool StopMoveCommand()
	{
		// Stopping is allowed only while the game runs outside an arena and the tutorial, with a
		// command in progress.
		if (State != GameState.Running || Arena.IsActive ||
			!_game.IsCommandsRunning || Tutorial.IsActive)
			return false;

		if (_game.StopMoveCommand())
		{
			_showActionNodes = true;
			return true;
		}

		return false;
	}

	public bool PerformDefaultAction(CreatureInstance creature, NavNode fromNode, NavNode target)
	{
		if (creature.DefaultAction != null && creature.DefaultAction.IsValidTarget(target))
		{
			return PerformAction(creature, creature.DefaultAction, fromNode, target);
		}

		return false;
	}

	public bool PerformAction(CreatureInstance creature, ActionInstance action, NavNode fromNode, NavNode target, NavNode terminationTarget = null)
	{
		// Checks run in order: idle creature and ready action, termination target present if
		// required, action can reach the target from fromNode, action available, and fromNode
		// standable if it differs from the current node.
		if (creature.State != UnitState.Idle || action.State != ActionState.Ready)
			return false;

		if (action.Data.HasTerminationTarget && terminationTarget == null)
		{
			Debug.LogError("Attempting to perform action without termination target!");
			return false;
		}

		if (!action.CanPerform(target, fromNode))
			return false;

		if (!action.IsAvailable)
			return false;

		// Can't move first?
		if (fromNode != creature.Node && !creature.CanStandOn(fromNode))
			return false;

		// ActiveAction is set before any command is queued, so both the move and the action
		// commands run with it in place.
		creature.ActiveAction = action;

		// Move first.
		if (fromNode != creature.Node)
		{
			MoveCommand move = new MoveCommand(creature, fromNode);
			_game.RunCommand(move);
		}

		ActionPerformData data = new ActionPerformData();
		// StartNode is read after the move command was handed to RunCommand.
		data.StartNode = creature.Node;
		data.FromNode = fromNode;
		data.OriginTarget = target;
		data.TerminationTarget = terminationTarget;

		PerformActionCommand performAction = new PerformActionCommand(action, data);
		_game.RunCommand(performAction);

		if (CreatureCommandReceived != null)
		{
			CreatureCommandReceived(this, creature, performAction);
		}

		return true;
	}

	public void ChangeWindDirection()
	{
		// The step is 1 to 7 because the upper bound is excluded, so from any of the eight
		// directions the wind always ends on a different one. For example, direction 6 plus a roll
		// of 5 gives 11, which wraps to 3.
		int diceNumber = Random.Range(1, 8);

		int curWind = ((int)CurrentWindDirection) + diceNumber;
		if (curWind > 8)
		{
			curWind -= 8;
		}
		else if (curWind < 1)
		{
			curWind = 8 - Mathf.Abs(curWind);
		}

		CurrentWindDirection = (WindsOfMagic)curWind;

		// Every vortex drifts one step in the new wind direction.
		MoveVortexes(CurrentWindDirection);
	}

	public List<CreatureInstance> GetCreatures(PlayerInstance player)
	{
		return _game.GetCreatures(player);
	}

	public List<CreatureInstance> GetMonsters(PlayerInstance player)
	{
		return _game.GetMonsters(player);
	}

	public List<CreatureInstance> GetWizards(PlayerInstance player)
	{
		return _game.GetWizards(player);
	}

	public PlayerInstance GetEnemyPlayer(PlayerInstance player)
	{
		if (player != null)
		{
			return player.EnemyPlayer;
		}

		return null;
	}

	public void OnLookAtChanged(GameObject lookAtObject, bool tryRotate = false)
	{
		// Look at or rotate towards.
		foreach (CreatureInstance creature in _game.Creatures)
		{
			// The selected creature is skipped so it keeps its own facing. Every other creature
			// turns toward the object, or resets when it is null.
			if (creature == null || creature == SelectedCreature)
				continue;

			Transform target = lookAtObject != null ? lookAtObject.transform : null;
			if (tryRotate)
			{
				creature.RotateOrLookAt(target);
			}
			else
			{
				creature.LookAt(target);
			}
		}

		if (LookAtChanged != null) LookAtChanged(this, lookAtObject);
	}


	public void CheckTriggers(UnitInstance unit, List<NavNode> path)
	{
		// Only creatures of non-AI players outside online multiplayer can fire spawn triggers
		// along their path.
		if (unit == null || unit.Player.IsAI)
			return;

		if (GameInstance.GameMode == GameMode.OnlineMultiplayer)
			return;

		CreatureInstance creature = unit as CreatureInstance;
		if (creature == null)
			return;

		foreach (SpawnTrigger trigger in GameInstance.SpawnTriggers)
		{
			trigger.Trigger(creature, path);
		}
	}

	private void SpawnReinforcements(SpawnTrigger trigger)
	{
		// Candidate nodes are Normal-type nodes within TargetRange of the trigger node that hold
		// no unit.
		List<NavNode> freeNodes = trigger.TargetNode.GetNeighboursInRange(trigger.TargetRange, NavNodeType.Normal).Where(n => n.Unit == null).ToList();
		foreach (SpawnTrigger.CreatureGroup group in trigger.Groups)
		{
			CreatureData creatureData = group.GetCreature();
			if (creatureData == null || freeNodes.Count == 0)
				continue;

			// Each group takes a random free node and removes it from the list, so no two
			// reinforcements share a node. Groups are skipped once the nodes run out. SetApplied
			// runs even if nothing spawned.
			NavNode node = freeNodes[UnityEngine.Random.Range(0, freeNodes.Count)];
			freeNodes.Remove(node);
			CreatureInstance reinforcement = SpawnCreature(creatureData, node, _game.Player2);
			if (reinforcement != null)
				reinforcement.SpawnID = trigger.ID;
		}
		trigger.SetApplied();
	}

	public void Revive(CreatureInstance creature, ReviveOption reviveOption)
	{
		// Revival is allowed during GameOver, or on the creature's owner's turn, and only for a
		// local human's creature.
		if (State != GameState.GameOver && CurrentPlayer != creature.Player)
			return;

		if (!creature.Player.IsLocalHuman)
			return;

		switch (reviveOption)
		{
			case ReviveOption.OneHitpoint:
				creature.Revive(1);
				break;
			case ReviveOption.HalfHitpoints:
				// Integer division rounds down, so 7 max hitpoints revive with 3.
				creature.Revive(creature.MaxHitpoints / 2);
				break;
			case ReviveOption.FullHitpoints:
				creature.Revive(creature.MaxHitpoints);
				break;
		}

		// Reviving after a loss restarts play. An AI turn is ended at once. On a human turn the
		// player's power is refilled, the turn counter rises by one and the turn-start handling
		// reruns.
		if (State == GameState.GameOver)
		{
			_game.State = GameState.Running;
			Audio.ResumeArena();
			if (CurrentPlayer.IsAI)
			{
				_game.EndTurn();
			}
			else
			{
				CurrentPlayer.SetPower(CurrentPlayer.MaxPower);
				_game.CurrentTurn++;
				OnTurnStarted(_game);
			}

			if (SelectedCreature != creature)
				SelectedCreature = creature;
			else
				OnSelectedCreatureChanged();
		}
	}

	public void ShowBeepers()
	{
		if (!CurrentPlayer.IsLocalHuman || Arena.IsActive || !_showBeepers || State != GameState.Running)
			return;

		// Beepers start from the selected creature, or else from the current player's first active
		// creature.
		CreatureInstance creature = SelectedCreature ?? CurrentPlayer.ActiveCreatures.FirstOrDefault();
		if (creature == null)
			return;

		HideBeepers();

		foreach (ArcaneFulcrumInstance arcaneFulcrum in _game.ArcaneFulcrums)
		{
			if (!arcaneFulcrum.IsActive)
				continue;

			ShowBeeper(creature.transform, arcaneFulcrum.transform);
		}

		PlayerInstance player = _game.LocalHumanPlayer;
		List<WinCondition> winConditions = _game.GetWinConditions(player);
		// Exit-tile beepers appear only when every condition other than OccupyTile is completed,
		// and only for the first open OccupyTile condition.
		if (!winConditions.Any(c => c.Type != WinCondition.WinConditionType.OccupyTile && !c.IsCompleted))
		{
			// Highlight exit last if nothing else left.
			WinCondition exitTileCondition = winConditions.Find(c => c.Type == WinCondition.WinConditionType.OccupyTile && !c.IsCompleted);
			if (exitTileCondition != null)
			{
				foreach (NavNode node in exitTileCondition.OccupyNodes)
				{
					ShowBeeper(creature.transform, node.EffectTarget);
				}
			}
		}

		// Restarts the 5-second auto-hide timer, so a fresh call is never cut short by an older
		// one.
		CancelInvoke("HideBeepers");
		Invoke("HideBeepers", 5.0f);
	}

	public void ShowAndHighlightWinConditions()
	{
		if (_game == null || _game.State != GameState.Running || Arena.IsActive)
			return;

		// Highlighting is immediate. The camera tour in ShowWinConditions runs as a coroutine and
		// blocks input until it ends.
		HighlightWinConditions();

		StartCoroutine(ShowWinConditions());
	}

	public void ReturnToGame()
	{
		// Restores play for the local human: UI and camera input back on, local player made
		// current, first wizard selected and followed, and TurnStarted raised.
		GUI.MainUI.SetActive(true);

		Camera.InputEnabled = true;
		CurrentPlayer = _game.LocalHumanPlayer;
		SelectedCreature = CurrentPlayer.Wizards.FirstOrDefault();
		Camera.SetTarget(SelectedCreature);

		Audio.Resume();

		if (TurnStarted != null)
		{
			TurnStarted(this);
		}
	}

	public void RefreshActionNodes()
	{
		// HideActionNodes also clears the move, action and termination node selection before the
		// node lists are rebuilt.
		HideActionNodes();
		ShowActionNodes();
	}

	public void ConfirmAction()
	{
		NavNode targetNode;
		// The node to confirm is the move node when no action is chosen, the termination node for
		// two-target actions (a warning and no effect if it is missing), and otherwise the action
		// node. Routing through OnTapNode makes confirming the same as tapping the selected node
		// again.
		if (SelectedAction == null)
		{
			targetNode = SelectedMoveNode;
		}
		else if (SelectedAction.Data.HasTerminationTarget)
		{
			if (_selectedActionTerminationNode == null)
			{
				Debug.LogWarning("No termination node.");
				return;
			}
			targetNode = _selectedActionTerminationNode;
		}
		else
		{
			targetNode = SelectedActionNode;
		}


		if (targetNode != null)
		{
			OnTapNode(targetNode);
		}
	}

	public void CancelAction()
	{
		// The first cancel drops the action. Only a cancel with no action clears the move node.
		if (SelectedAction != null)
		{
			SelectedAction = null;
		}
		else
		{
			SelectedMoveNode = null;
		}
	}

	public void TriggerUpdateMoveNodes()
	{
		_updateMoveNodesTrigger = true;
	}

	private void OnInitialized(GameInstance game)
	{
		// Handles a new GameInstance: destroys the previous one, subscribes to its events, caches
		// its nav grid, builds node markers, and hooks units that already exist, as in a loaded
		// game.
		if (_game == game)
			return;

		if (_game != null)
		{
			Destroy(_game.gameObject);
		}

		_game = game;
		_game.StateChanged += OnGameStateChanged;
		_game.GameStarted += OnGameStarted;
		_game.TurnEnded += OnTurnEnded;
		_game.TurnStarted += OnTurnStarted;
		_game.WinConditionCompleted += OnWinConditionCompleted;
		_game.WinConditionReopened += OnWinConditionReopened;
		_game.UnitKilled += OnUnitKilled;
		_game.CreaturePushed += OnCreaturePushed;
		_game.LevelObjectEntered += OnLevelObjectEntered;
		_game.DropItemEntered += OnDropItemEntered;
		_navGrid = _game.Level.NavGrid;

		CreateNodeMarkers();

		foreach (CreatureInstance creature in _game.Creatures)
		{
			OnCreatureSpawned(creature);
		}

		foreach (VortexInstance vortex in _game.Vortexes)
		{
			OnUnitSpawned(vortex);
		}

		// In online multiplayer the level's spawn markers are destroyed once the instance exists.
		if (Level.SpawnsParent != null && game.GameMode == GameMode.OnlineMultiplayer)
		{
			Destroy(Level.SpawnsParent.gameObject);
		}
	}

	private void SpawnWizard(PlayerInstance player, WizardSetup wizardSetup, NavNode node, int spawnID)
	{
		CreatureData wizard = wizardSetup.Wizard;
		if (wizard == null)
		{
			Debug.LogError("No Wizard defined for player " + player.ID);
			return;
		}

		CreatureInstance wizardCreature = SpawnCreature(wizard, node, player);
		if (wizardCreature != null)
		{
			// Spell cards are added before item cards, which sets their order in the wizard's
			// action list.
			foreach (SpellCard spell in wizardSetup.SpellCards)
			{
				wizardCreature.AddAction(spell);
			}

			foreach (ActionCard item in wizardSetup.ItemCards)
			{
				wizardCreature.AddAction(item);
			}

			wizardCreature.SpawnID = spawnID;
			_game.Add(wizardCreature);
		}
	}

	private void SelectCreature(NavNode node)
	{
		CreatureInstance creature = node.Unit as CreatureInstance;
		// Only a creature visible to the current player, and not the one already selected, can be
		// picked this way.
		if (creature != null && creature != SelectedCreature && creature.IsVisibleCurrentPlayer)
		{
			SelectedCreature = creature;
		}
	}

	private void CreateNodeMarkers()
	{
		int navLayer = LayerMask.NameToLayer("NavNode");
		// One marker mesh sized to a tile is built once and shared by every node. Blocking nodes
		// get no marker.
		Mesh markerPlane = MeshBuilder.BuildMarkerPlane(new Vector2(Level.TileSize.x, Level.TileSize.y));
		foreach (NavNode node in _navGrid.Nodes)
		{
			if (node.Type.IsSet(NavNodeType.Blocking))
				continue;

			node.gameObject.layer = navLayer;
			node.CreateMarker(markerPlane);

			if (node.Type.IsSet(NavNodeType.Walkable))
			{
				// Add collider so that node can be selected.
				BoxCollider collider = node.gameObject.AddComponent<BoxCollider>();
				collider.isTrigger = true;
				collider.size = new Vector3(Level.TileSize.x, 1.0f, Level.TileSize.y);
				collider.center = new Vector3(0.0f, -0.5f, 0.0f);
			}
		}
	}

	private bool IsMoveNode(NavNode node)
	{
		if (State != GameState.Running)
			return false;

		if (Arena.IsActive)
		{
			// In an arena only the precomputed move nodes count. Outside one, any walkable node
			// without a unit counts.
			return _moveNodes != null && _moveNodes.Contains(node);
		}
		else
		{
			return node.Type.IsSet(NavNodeType.Walkable) && node.Unit == null;
		}
	}

	private bool IsActionNode(NavNode node)
	{
		if (State != GameState.Running)
			return false;

		return _actionNodes != null && _actionNodes.Contains(node);
	}

	private void ShowActionNodes()
	{
		if (!_showActionNodes)
			return;

		// Nothing is shown unless the selected creature is idle. An enemy creature gets only the
		// arena threat outline and no selectable nodes.
		if (_selectedCreature != null && _selectedCreature.State == UnitState.Idle)
		{
			if (!_selectedCreature.Player.IsLocalHuman)
			{
				HideNodeMarkers();
				ShowEnemyOutline();
				_moveNodes = null;
				return;
			}

			if (_selectedAction != null)
			{
				// Once a two-target action has its first target, the selectable nodes become that
				// target's termination nodes.
				if (SelectedActionNode != null && _selectedAction.Data.HasTerminationTarget)
				{
					_actionNodes = _selectedAction.GetTerminationNodes(SelectedActionNode);
				}
				else
				{
					_actionNodes = _selectedAction.GetTargetNodes(SelectedMoveNode);
				}
			}
			else
			{
				_moveNodes = _selectedCreature.MoveNodes;
			}

			ShowNodeMarkers();
		}
		else
		{
			HideActionNodes();
		}
	}

	private void ShowEnemyOutline()
	{
		// Shows, inside an arena only, how far the selected enemy creature can reach. Each action
		// category gets its own outline, built from the nodes its usable actions could hit.
		if (!Arena.IsActive)
			return;

		List<NavNode> allMoveNodes = new List<NavNode>(_selectedCreature.MoveNodes);
		if (allMoveNodes.Count > 0)
		{
			// The creature's own node joins the move area only when it has somewhere to move.
			allMoveNodes.Add(_selectedCreature.Node);
		}

		foreach (NavNode node in allMoveNodes)
		{
			node.ShowMarker(MarkerMoveNeighbour);
		}

		List<ActionInstance> actions = _selectedCreature.GetAllActions();

		HashSet<NavNode> attackNodes = new HashSet<NavNode>();
		HashSet<NavNode> rangedAttackNodes = new HashSet<NavNode>();
		HashSet<NavNode> magicAttackNodes = new HashSet<NavNode>();
		HashSet<NavNode> augmentNodes = new HashSet<NavNode>();
		HashSet<NavNode> hexNodes = new HashSet<NavNode>();

		foreach (ActionInstance action in actions)
		{
			if (!_selectedCreature.CanPerformAction(action))
				continue;

			HashSet<NavNode> attackSet = null;
			switch (action.Data.PrimaryType)
			{
				case ActionPrimaryType.HarmMagic:
					attackSet = magicAttackNodes;
					break;
				case ActionPrimaryType.HarmPhysical:
				case ActionPrimaryType.HarmOther:
					attackSet = attackNodes;
					break;
				case ActionPrimaryType.HarmRanged:
					attackSet = rangedAttackNodes;
					break;
				case ActionPrimaryType.Augment:
					attackSet = augmentNodes;
					break;
				case ActionPrimaryType.Hex:
					attackSet = hexNodes;
					break;
				default:
					break;
			}

			if (attackSet == null)
				continue;

			// AI actions that cannot be used after moving reach only Speed steps from the current
			// node. Other actions reach from every move node.
			if (action.Player.IsAI && !action.Data.AICanPerformAfterMove)
			{
				IEnumerable<NavNode> nodes = _selectedCreature.Node.GetNeighboursInRange(action.Data.Speed, NavNodeType.Walkable).Where(n => { return Arena.Active.IsInArena(n); });
				attackSet.UnionWith(nodes);
			}
			else
			{
				// The reach is Speed, or else SplashRange, or else PatternRange. For example,
				// Speed 0 and SplashRange 2 give 2.
				int maxRange = action.Data.Speed != 0 ? action.Data.Speed : 
					(action.Data.SplashRange != 0 ? action.Data.SplashRange : action.Data.PatternRange);
				foreach (NavNode node in allMoveNodes)
				{
					IEnumerable<NavNode> nodes = node.GetNeighboursInRange(maxRange, NavNodeType.Walkable).Where(n => { return Arena.Active.IsInArena(n); });
					attackSet.UnionWith(nodes);
				}
			}
		}

		if (attackNodes.Count > 0)
		{
			// Each non-empty category also covers the move area, so the outline surrounds
			// everything the creature can enter or hit.
			attackNodes.UnionWith(allMoveNodes);
			HarmPhysicalOutline.Show(attackNodes.ToList());
		}

		if (rangedAttackNodes.Count > 0)
		{
			rangedAttackNodes.UnionWith(allMoveNodes);
			HarmRangedOutline.Show(rangedAttackNodes.ToList());
		}

		if (magicAttackNodes.Count > 0)
		{
			magicAttackNodes.UnionWith(allMoveNodes);
			HarmMagicOutline.Show(magicAttackNodes.ToList());
		}

		if (augmentNodes.Count > 0)
		{
			augmentNodes.UnionWith(allMoveNodes);
			AugmentOutline.Show(augmentNodes.ToList());
		}

		if (hexNodes.Count > 0)
		{
			hexNodes.UnionWith(allMoveNodes);
			HexOutline.Show(hexNodes.ToList());
		}
	}

	private void ShowRange()
	{
		// Local-target actions and no action show no range.
		if (SelectedAction == null || SelectedAction.Data.Targeting == ActionTargeting.Local)
		{
			HideRange();
			return;
		}

		// Range is measured from the chosen move node, or else from the action owner's node, and
		// is limited to the active arena when one exists.
		NavNode fromNode = SelectedMoveNode ?? SelectedAction.Owner.Node;
		List<NavNode> nodes = fromNode.GetNeighboursInRange(SelectedAction.CurrentRange, NavNodeType.None);
		if (Arena.IsActive)
		{
			nodes = nodes.Where(n => { return Arena.Active.IsInArena(n); }).ToList();
		}

		if (nodes.Any())
		{
			// The origin node is included so the outline encloses it.
			nodes.Add(fromNode);

			Outline outline = null;
			// The outline colour follows the action type, and for harm actions and harm vortexes
			// also the damage type. Physical and Other share one outline. Any other combination
			// shows nothing.
			switch (SelectedAction.Data.Type)
			{
				case ActionType.Harm:
					switch (SelectedAction.Data.DamageType)
					{
						case DamageType.Physical:
						case DamageType.Other:
							outline = HarmPhysicalOutline;
							break;
						case DamageType.Ranged:
							outline = HarmRangedOutline;
							break;
						case DamageType.Magic:
							outline = HarmMagicOutline;
							break;
					}
					break;
				case ActionType.Augment:
					outline = AugmentOutline;
					break;
				case ActionType.Hex:
					outline = HexOutline;
					break;
				case ActionType.Vortex:
					switch (SelectedAction.Data.VortexType)
					{
						case VortexType.Harm:
							switch (SelectedAction.Data.DamageType)
							{
								case DamageType.Physical:
								case DamageType.Other:
									outline = HarmPhysicalOutline;
									break;
								case DamageType.Ranged:
									outline = HarmRangedOutline;
									break;
								case DamageType.Magic:
									outline = HarmMagicOutline;
									break;
							}
							break;
						case VortexType.Augment:
							outline = AugmentOutline;
							break;
						case VortexType.Hex:
							outline = HexOutline;
							break;
					}
					break;
			}

			if (outline != null)
			{
				outline.Show(nodes);
			}
		}
		else
		{
			HideRange();
		}
	}

	private void HideRange()
	{
		HarmPhysicalOutline.Hide(true);
		HarmRangedOutline.Hide(true);
		HarmMagicOutline.Hide(true);
		AugmentOutline.Hide(true);
		HexOutline.Hide(true);
	}

	private void HideActionNodes()
	{
		ClearActionNodes();
		HideNodeMarkers();
	}

	private void ClearActionNodes()
	{
		// Assigning the node properties runs their setters, which hide markers and raise the
		// change events.
		_moveNodes = null;
		_actionNodes = null;
		SelectedMoveNode = null;
		SelectedActionNode = null;
		_selectedActionTerminationNode = null;
	}

	private void HideNodeMarkers()
	{
		foreach (NavNode node in _navGrid.Nodes)
		{
			node.HideMarker();
		}

		MovementOutline.Hide(true);
		// While an action is being performed, its outline stays so the affected nodes remain
		// shown.
		if (!_isCreaturePerformingAction)
		{
			ActionOutline.Hide(true);
		}
		HideRange();

		// The path spline is kept while a move node is still selected.
		if (SelectedMoveNode == null)
		{
			NavSpline.Hide();
		}
	}

	private void ShowNodeMarkers()
	{
		// Every redraw starts from a clean grid, so callers can call this after any selection
		// change.
		HideNodeMarkers();

		if (SelectedAction != null && SelectedAction.Player.IsLocalHuman)
		{
			ShowRange();

			if (SelectedActionNode != null)
			{
				NavNode originTarget = SelectedActionNode;
				// When the action targets the creature's own node, the preview centres on the move
				// node if one is chosen.
				if (SelectedActionNode == SelectedAction.Owner.Node)
				{
					originTarget = SelectedMoveNode ?? SelectedActionNode;
				}

				List<NavNode> showNodes = new List<NavNode> { originTarget };
				ActionData actionData = SelectedAction.Data;
				if (actionData.Pattern == ActionPattern.Arena)
				{
					showNodes = SelectedAction.GetPatternNodes(originTarget);
				}
				else
				{
					// Adjacent patterns spread by PatternRange and others by the action's
					// SplashRange. For example, PatternRange 1 marks the target and its neighbours
					// within one step, kept only if they belong to the active arena.
					int range = actionData.Pattern == ActionPattern.Adjacent ? actionData.PatternRange : SelectedAction.SplashRange;
					if (range > 0)
					{
						List<NavNode> adjacentNodes = originTarget.GetNeighboursInRange(range).Where(n => Arena.Active.Nodes.Contains(n)).ToList();
						if (adjacentNodes.Any())
						{
							showNodes.AddRange(adjacentNodes);
						}
					}
				}

				ActionOutline.Show(showNodes);
			}
		}

		if (SelectedAction == null)
		{
			List<NavNode> moveNodeList = _moveNodes != null ? new List<NavNode>(_moveNodes) : new List<NavNode>();

			// Move nodes get individual markers in an arena or when the grid preference is on,
			// while the movement outline is always drawn.
			if (Arena.IsActive || GamePrefs.ShowGrid)
			{
				foreach (NavNode node in moveNodeList)
				{
					node.ShowMarker(MarkerMoveNeighbour);
				}
			}

			if (_selectedCreature != null && moveNodeList.Count > 0)
			{
				moveNodeList.Add(_selectedCreature.Node);
			}

			MovementOutline.Show(moveNodeList);
		}

		if (SelectedActionNode != null)
		{
			if (SelectedActionNode != SelectedCreature.Node)
			{
				SelectedActionNode.ShowMarker(MarkerSelectedAction);
			}

			NavSpline.ShowActionObject(SelectedActionNode);
		}

		if (_selectedCreature != null && SelectedMoveNode != null)
		{
			// A chosen move node shows the creature's path to it.
			List<NavNode> path = _selectedCreature.GetMovePath(SelectedMoveNode);
			ShowMovePath(path, _selectedCreature.Node);
		}

		if (_selectedActionTerminationNode != null)
		{
			_selectedActionTerminationNode.ShowMarker(MarkerSelectedAction);
			NavSpline.ShowActionObject(_selectedActionTerminationNode);
		}
	}

	private void ShowMovePath(List<NavNode> path, NavNode from = null)
	{
		NavSpline.Show(path, from);
	}

	private void MoveVortexes(WindsOfMagic wind)
	{
		// Each wind maps to one of eight grid directions. A wind not listed keeps the enum's
		// default value.
		NavLocalDirection direction = new NavLocalDirection();
		switch (wind)
		{
			case WindsOfMagic.Hysh:
				direction = NavLocalDirection.ZPluss;
				break;
			case WindsOfMagic.Chamon:
				direction = NavLocalDirection.ZPlussXPluss;
				break;
			case WindsOfMagic.Ghyran:
				direction = NavLocalDirection.XPluss;
				break;
			case WindsOfMagic.Azur:
				direction = NavLocalDirection.ZMinusXPluss;
				break;
			case WindsOfMagic.Ulgu:
				direction = NavLocalDirection.ZMinus;
				break;
			case WindsOfMagic.Shyish:
				direction = NavLocalDirection.ZMinusXMinus;
				break;
			case WindsOfMagic.Aqshy:
				direction = NavLocalDirection.XMinus;
				break;
			case WindsOfMagic.Ghur:
				direction = NavLocalDirection.ZPlussXMinus;
				break;
		}

		foreach (VortexInstance vortex in _game.Vortexes)
		{
			// Each vortex's move is queued as a command, so the vortexes move in order after
			// whatever is already running.
			_game.RunCommand(vortex.Move(direction), 0f, 1.2f);
		}

		// Reset back to set target.
		_game.RunCommand(() => { Camera.SetTarget(SelectedCreature); }, 0f, 0f);
	}

	private void UpdateMoveNodes()
	{
		foreach (CreatureInstance creature in _game.Creatures)
		{
			creature.UpdateMoveNodes();
		}
	}

	/// <summary>
	/// Inside an arena, marks the nodes the selected creature could move to or act from, given the
	/// current action and target.
	/// </summary>
	private void RefreshPotentialMoveNodes()
	{
		if (SelectedAction != null && SelectedActionNode != null)
		{
			if (SelectedAction.Data.Targeting == ActionTargeting.Direct)
			{
				// For a Direct summon, every target node from the chosen move node is marked valid
				// or invalid.
				if (SelectedAction.Data.Type == ActionType.Summon)
				{
					// Show large neighbouring area (for wall summon).
					List<NavNode> nodes = SelectedAction.GetTargetNodes(SelectedMoveNode);
					foreach (NavNode node in nodes)
					{
						if (SelectedAction.IsValidTarget(node, SelectedMoveNode ?? SelectedCreature.Node))
						{
							node.ShowMarker(MarkerMoveNeighbour);
						}
						else
						{
							node.ShowMarker(MarkerMoveInvalid);
						}
					}
				}
				else
				{
					// For other Direct actions, move nodes not adjacent to the target are invalid.
					// Adjacent ones are marked valid only if the creature can stand there and act
					// on the target, and the rest stay unmarked.
					List<NavNode> neighbours = SelectedActionNode.GetNeighbours();
					foreach (NavNode node in SelectedCreature.MoveNodes)
					{
						if (!neighbours.Contains(node))
						{
							node.ShowMarker(MarkerMoveInvalid);
						}
						else if (SelectedCreature.CanStandOn(node) && SelectedAction.IsValidTarget(SelectedActionNode, node))
						{
							node.ShowMarker(MarkerMoveNeighbour);
						}
					}
				}
			}
			else
			{
				// Non-direct actions mark every move node valid or invalid by the same standing
				// and target test.
				foreach (NavNode node in SelectedCreature.MoveNodes)
				{
					if (SelectedCreature.CanStandOn(node) && SelectedAction.IsValidTarget(SelectedActionNode, node))
					{
						node.ShowMarker(MarkerMoveNeighbour);
					}
					else
					{
						node.ShowMarker(MarkerMoveInvalid);
					}
				}
			}
		}
		else if (SelectedMoveNode != null)
		{
			// With only a move node chosen, its standable neighbours are marked.
			foreach (NavNode node in SelectedMoveNode.GetNeighbours())
			{
				if (SelectedCreature.CanStandOn(node))
				{
					node.ShowMarker(MarkerMoveNeighbour);
				}
			}
		}
		else
		{
			ShowNodeMarkers();
		}
	}

	private void UpdateGhostObjects()
	{
		if (_game == null)
			return;

		foreach (PlayerInstance player in _game.Players)
		{
			if (player == null || player.IsAI)
				continue;

			// A player sees ghosts of every enemy spellcaster while any of that player's own
			// creatures has GhostSightSpellcasters. Otherwise the ghosts are removed.
			bool hasGhostSight = player.ActiveCreatures.Any(c => { return c != null && c.HasModifier(CreatureModifier.GhostSightSpellcasters); });

			PlayerInstance enemyPlayer = player.EnemyPlayer;
			var spellcasters = enemyPlayer.ActiveCreatures.Where(c => { return c != null && c.IsSpellcaster; });
			foreach (CreatureInstance spellcaster in spellcasters)
			{
				if (hasGhostSight)
				{
					spellcaster.AddGhostObject(CreatureGhost);
				}
				else
				{
					spellcaster.RemoveGhostObject();
				}
			}
		}
	}

	private void SetExitTileHighlight(IEnumerable<NavNode> nodes, bool highlight)
	{
		if (ExitTileHighlightPrefab == null)
			return;

		foreach (NavNode node in nodes)
		{
			if (highlight)
			{
				// The named child marks a highlighted node, so highlighting twice adds nothing and
				// unhighlighting finds what to destroy.
				if (node.transform.FindChild("ExitTileHighlight") != null)
					continue;

				GameObject exitTileHighlight = Instantiate(ExitTileHighlightPrefab, node.transform.position, node.transform.rotation) as GameObject;
				if (exitTileHighlight != null)
				{
					exitTileHighlight.transform.parent = node.transform;
					exitTileHighlight.name = "ExitTileHighlight";
					if (!Tutorial.IsActive)
					{
						Camera.LookAtAndReturn(exitTileHighlight.transform.position, 2.0f, 1.0f);
					}
				}

				// The ArcaneFulcrum flag set here is the same flag Move checks on creature and
				// wizard nodes. Removing the highlight clears it.
				node.Type |= NavNodeType.ArcaneFulcrum;
			}
			else
			{
				Transform exitTileHighlight = node.transform.FindChild("ExitTileHighlight");
				if (exitTileHighlight == null)
					continue;

				Destroy(exitTileHighlight.gameObject);

				node.Type &= ~NavNodeType.ArcaneFulcrum;
			}
		}
	}

	private void ShowBeeper(Transform from, Transform to)
	{
		GameObject beeperObj = GetBeeper();
		if (beeperObj == null)
			return;

		SplineMesh beeper = beeperObj.GetOrAddComponent<SplineMesh>();
		beeper.Clear();
		// The first point takes the creature's x and z at the target's height, so the beeper runs
		// level from above the creature to the target.
		beeper.AddNode(new Vector3(from.position.x, to.position.y, from.position.z));
		beeper.AddNode(to.position);
		beeper.BuildMesh();
	}

	private GameObject GetBeeper()
	{
		// The prefab is loaded from Resources on every call and instantiated under BeepersParent.
		GameObject beeper = Resources.Load<GameObject>("VFX/Beeper");
		if (beeper == null)
		{
			Debug.LogError("VFX/Beeper failed to load");
			return null;
		}

		beeper = Instantiate(beeper) as GameObject;
		if (beeper != null)
		{
			beeper.transform.parent = BeepersParent;
		}
		else
		{
			Debug.LogError("Failed to instantiate Beeper VFX object");
		}

		return beeper;
	}

	private void HideBeepers()
	{
		foreach (Transform beeper in BeepersParent)
		{
			// Unity defers Destroy to the end of the frame, so removing children while iterating
			// the transform is fine.
			Destroy(beeper.gameObject);
		}
	}

	private void ShowValidityIndicator(bool isValid, Vector3 position)
	{
		GameObject indicatorObj = GetValidityIndicator(isValid);
		if (indicatorObj == null)
			return;

		indicatorObj.transform.position = position;
		// The indicator is turned to face the camera.
		indicatorObj.transform.rotation = Quaternion.LookRotation(-Camera.transform.forward);
		indicatorObj.SetActive(true);
	}

	private GameObject GetValidityIndicator(bool isValid)
	{
		GameObject[] objs = isValid ? _validTargets : _invalidTargets;
		return objs.FirstOrDefault((obj) => { return !obj.activeSelf; });
	}

	private void HighlightWinConditions()
	{
		// Beepers are re-enabled here after an arena disabled them.
		_showBeepers = true;

		PlayerInstance player = _game.LocalHumanPlayer;
		List<WinCondition> winConditions = _game.GetWinConditions(player);
		// While any condition other than OccupyTile is open, only beepers are shown and exit tiles
		// are left unchanged.
		if (winConditions.Any(c => c.Type != WinCondition.WinConditionType.OccupyTile && !c.IsCompleted))
		{
			ShowBeepers();
			return;
		}

		WinCondition exitTileCondition = winConditions.Find(c => c.Type == WinCondition.WinConditionType.OccupyTile && !c.IsCompleted);
		if (exitTileCondition != null)
		{
			SetExitTileHighlight(exitTileCondition.OccupyNodes, true);
		}

		// A completed exit condition has its tiles unhighlighted, which also clears their
		// ArcaneFulcrum flag.
		exitTileCondition = winConditions.Find(c => c.Type == WinCondition.WinConditionType.OccupyTile && c.IsCompleted);
		if (exitTileCondition != null)
		{
			SetExitTileHighlight(exitTileCondition.OccupyNodes, false);
		}

		ShowBeepers();
	}

	private IEnumerator WizardsExitLevel()
	{
		// Waits for all queued commands to finish before the wizards leave.
		while (_game.IsCommandsRunning)
		{
			yield return null;
		}

		NavNode endNode = null;
		NavNode exitNode = null;
		PlayerInstance player = _game.LocalHumanPlayer;
		List<WinCondition> winConditions = _game.GetWinConditions(player);
		WinCondition exitTileCondition = winConditions.Find(c => c.Type == WinCondition.WinConditionType.OccupyTile);
		if (exitTileCondition != null)
		{
			// The exit is the first occupied node of the first OccupyTile condition. If no node is
			// occupied, nobody walks out.
			exitNode = exitTileCondition.OccupyNodes.FirstOrDefault(n => { return n.Unit != null; });
			if (exitNode == null)
				yield break;

			List<NavNode> xMinus = exitNode.GetNeighboursInDirection(NavLocalDirection.XMinus);
			List<NavNode> xPluss = exitNode.GetNeighboursInDirection(NavLocalDirection.XPluss);
			List<NavNode> zMinus = exitNode.GetNeighboursInDirection(NavLocalDirection.ZMinus);
			List<NavNode> zPluss = exitNode.GetNeighboursInDirection(NavLocalDirection.ZPluss);

			// The end point is the last node in the direction with the fewest neighbour nodes. For
			// counts 3, 1, 4, 2 (XMinus, XPluss, ZMinus, ZPluss), XPluss wins. Ties go to the
			// first direction in that order.
			int min = Mathf.Min(xMinus.Count, xPluss.Count, zMinus.Count, zPluss.Count);
			if (xMinus.Count == min)
				endNode = xMinus.LastOrDefault();
			else if (xPluss.Count == min)
				endNode = xPluss.LastOrDefault();
			else if (zMinus.Count == min)
				endNode = zMinus.LastOrDefault();
			else if (zPluss.Count == min)
				endNode = zPluss.LastOrDefault();
		}

		if (endNode != null)
		{
			FoWManager fow = FoWManager.FindInstance();
			// Fog fading is turned off, and the wizards switch from player fog units to non-player
			// ones so they no longer reveal the map as they leave.
			fow.FadeVisibility = false;
			fow.enabled = false;

			List<CreatureInstance> wizards = _game.LocalHumanPlayer.ActiveWizards;
			// Wizards nearest to the exit leave first.
			wizards.Sort((w1, w2) => { return w1.Node.DistanceTo(exitNode).CompareTo(w2.Node.DistanceTo(exitNode)); });
			foreach (CreatureInstance wizard in wizards)
			{
				Destroy(wizard.GetComponent<FoWPlayerUnit>());
				wizard.gameObject.AddComponent<FoWNonPlayerUnit>();
				wizard.Animator.TriggerSoundFX = false;
			}

			yield return null;

			foreach (CreatureInstance wizard in wizards)
			{
				wizard.Node.SetVisible(1, true);
			}

			foreach (CreatureInstance wizard in wizards)
			{
				NavNode node = wizard.Node;
				node.SetVisible(1, true);

				List<NavNode> path = new List<NavNode>();
				if (node != exitNode)
				{
					// A wizard's path runs from its node to the exit and on to the end node. Every
					// node on the path except the last is revealed together with its neighbours,
					// and the end node is hidden.
					List<NavNode> subPath = node.Grid.GetPath(node, exitNode);
					path.AddRange(subPath);
				}

				List<NavNode> subPath2 = node.Grid.GetPath(exitNode, endNode);
				path.AddRange(subPath2);

				for (int i = 0; i < path.Count - 1; i++)
				{
					NavNode n = path[i];
					List<NavNode> neighbours = n.GetNeighbours();
					foreach (NavNode nn in neighbours)
					{
						nn.SetVisible(1, true);
					}
					n.SetVisible(1, true);
				}
				endNode.SetVisible(1, false);
				fow.RefreshTexture();

				yield return null;

				fow.enabled = true;
				StartCoroutine(wizard.Move(path, false));
				// Each wizard starts 0.5 seconds after the previous one.
				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	private void SendAnalyticsData(PlayerStats playerStats)
	{
		if (playerStats == null)
			return;

		int killBonusGold = playerStats.TotalKillBonusGold;
		// Each gold source is reported separately, and only when positive.
		if (killBonusGold > 0)
		{
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Source, "Gold", killBonusGold, "reward", "killBonus");
		}

		int firstKillBonusGold = playerStats.TotalFirstKillBonusGold;
		if (firstKillBonusGold > 0)
		{
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Source, "Gold", firstKillBonusGold, "reward", "firstKillBonus");
		}

		int levelCompletedBonusGold = playerStats.LevelCompletedBonusGold;
		if (levelCompletedBonusGold > 0)
		{
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Source, "Gold", levelCompletedBonusGold, "reward", "levelCompletedBonus");
		}
	}

	private void NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus progressionStatus, string phase)
	{
		string categoryName;
		// The category is the campaign ID, the game mode in capitals, or CUSTOM. The progression
		// is the scenario order, the level ID, or UNKNOWN. A null phase becomes the active arena's
		// ID or TRANSPORT.
		if (CampaignInstance.Current != null)
		{
			categoryName = string.Format("CAMPAIGN_{0}", CampaignInstance.Current.Data.ID);
		}
		else if (_game != null)
		{
			categoryName = _game.GameMode.ToString().ToUpper();
		}
		else
		{
			categoryName = "CUSTOM";
		}

		string progressionName;
		if (CampaignScenarioInstance.Current != null)
		{
			progressionName = string.Format("SCENARIO_{0}", CampaignScenarioInstance.Current.Order);
		}
		else if (LevelInstance.Current != null)
		{
			progressionName = string.Format("LEVEL_{0}", LevelInstance.Current.Data.ID);
		}
		else
		{
			progressionName = "UNKNOWN";
		}

		if (phase == null)
		{
			if (Arena.IsActive)
			{
				phase = string.Format("ARENA_{0}", Arena.Active.ID);
			}
			else
			{
				phase = "TRANSPORT";
			}
		}

		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(progressionStatus, categoryName, progressionName, phase);
	}

	private void AddWarpstoneBonus(int warpstones, CreatureInstance creature)
	{
		// The warpstones go straight into the inventory and are also shown on the creature's HUD.
		Game.Inventory.Warpstones += warpstones;

		GUIUnitHUD hud = HUD.GetHUD(creature);
		if (hud != null)
		{
			hud.AddWarpstone(warpstones);
		}
	}

	private void TriggerSaveGame()
	{
		// Saves requested during loading are dropped. Others wait in Update until commands finish.
		if (Game.IsLoading)
			return;

		_saveGameTrigger = true;
	}

	private void OnTurnEnded(GameInstance game)
	{
		if (Arena.IsActive)
		{
			HideActionNodes();
		}

		OnLookAtChanged(null);

		// Arcane fulcrums that are no longer active are removed at the end of each turn.
		foreach (ArcaneFulcrumInstance arcaneFulcrum in game.ArcaneFulcrums)
		{
			if (!arcaneFulcrum.IsActive)
			{
				Destroy(arcaneFulcrum.gameObject);
			}
		}

		if (TurnEnded != null)
		{
			TurnEnded(this);
		}
	}

	private void OnTurnStarted(GameInstance game)
	{
		if (Arena.IsActive)
		{
			// In an arena a human turn selects the first active wizard, or else any active
			// creature. An AI turn clears the selection.
			if (CurrentPlayer.IsLocalHuman)
			{
				SelectedCreature = CurrentPlayer.ActiveWizards.FirstOrDefault();
				if (SelectedCreature == null)
				{
					SelectedCreature = CurrentPlayer.ActiveCreatures.FirstOrDefault();
				}
				Camera.SetTarget(SelectedCreature);
			}
			else
			{
				SelectedCreature = null;
			}

			if (!Tutorial.IsActive)
			{
				// Each arena turn outside the tutorial queues a wind change, and a human turn also
				// requests a save.
				_game.RunCommand(SpecificCommandType.ChangeWindDirection);
			}

			if (CurrentPlayer.IsLocalHuman)
			{
				TriggerSaveGame();
			}
		}
		else
		{
			// Outside an arena the selection is kept unless it is empty or not the local human's.
			if (SelectedCreature == null || !SelectedCreature.Player.IsLocalHuman)
			{
				SelectedCreature = CurrentPlayer.ActiveWizards.FirstOrDefault();
				Camera.SetTarget(SelectedCreature);
			}
		}

		if (TurnStarted != null)
		{
			TurnStarted(this);
		}
	}

	private void OnGameStateChanged(GameInstance game, GameState state)
	{
		// Audio events are named after the state, one to play and one to stop.
		Audio.TriggerEvent(string.Format("audio_game_state_changed_{0}_PLAY_SOUND", state), Fabric.EventAction.PlaySound);
		Audio.TriggerEvent(string.Format("audio_game_state_changed_{0}_STOP_SOUND", state), Fabric.EventAction.StopSound);

		switch (state)
		{
			case GameState.PreGame:
				break;

			case GameState.Running:
				// Entering Running recomputes move nodes and selects the current player's first
				// active wizard, or else any active creature.
				UpdateMoveNodes();
				SelectedCreature = game.CurrentPlayer.ActiveWizards.FirstOrDefault();
				if (SelectedCreature == null)
					SelectedCreature = game.CurrentPlayer.ActiveCreatures.FirstOrDefault();
				Camera.SetTarget(SelectedCreature);
				break;

			case GameState.GameOver:
				if (SelectedCreature == null)
					SelectedCreature = game.LocalHumanPlayer.Wizards.FirstOrDefault();

				StartCoroutine(OnGameOver());
				break;
		}

		if (StateChanged != null) StateChanged(this, state);
	}

	private void OnGameStarted(GameInstance game)
	{
		NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.Start, "TRANSPORT");

		PlayerInstance localHumanPlayer = game.LocalHumanPlayer;
		if (localHumanPlayer != null)
		{
			List<CreatureInstance> wizards = localHumanPlayer.Wizards;
			foreach (CreatureInstance wizard in wizards)
			{
				if (wizard == null)
					continue;

				// One design event is sent per wizard and per action, default action included.
				// Scrolls and spells are reported under different names.
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Gameplay:GameStart:Wizard:WIZARD_{0}", wizard.Data.ID));

				List<ActionInstance> actions = new List<ActionInstance>(wizard.Actions);
				if (wizard.DefaultAction != null)
				{
					actions.Add(wizard.DefaultAction);
				}
				foreach (ActionInstance action in actions)
				{
					if (action == null)
						continue;

					if (action.IsScroll)
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Gameplay:GameStart:Scroll:SCROLL_{0}", action.Data.ID));
					}
					else
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Gameplay:GameStart:Spell:SPELL_{0}", action.Data.ID));
					}
				}
			}
		}

		TriggerSaveGame();
	}

	private IEnumerator ShowWinConditions()
	{
		// Input is locked during the camera tour and unlocked at its end.
		Camera.InputEnabled = false;
		InputEnabled = false;

		List<WinCondition> winConditions = _game.GetWinConditions(_game.LocalHumanPlayer);
		if (winConditions.Any(c => c.Type != WinCondition.WinConditionType.OccupyTile && !c.IsCompleted))
		{
			// With non-exit goals open, the camera visits every arcane fulcrum, waiting for each
			// pan to finish and then 0.8 seconds. Otherwise it shows the first node of the first
			// open exit condition.
			foreach (ArcaneFulcrumInstance arcaneFulcrum in _game.ArcaneFulcrums)
			{
				Camera.LookAt(arcaneFulcrum.transform);
				while (Camera.CameraController.IsPanning)
				{
					yield return null;
				}
				yield return new WaitForSeconds(0.8f);
			}
		}
		else
		{
			WinCondition exitTileCondition = winConditions.FirstOrDefault(c => c.Type == WinCondition.WinConditionType.OccupyTile && !c.IsCompleted);
			if (exitTileCondition != null)
			{
				Camera.LookAt(exitTileCondition.OccupyNodes.First().transform);
				yield return new WaitForSeconds(0.8f);
			}
		}

		Camera.SetTarget(SelectedCreature);

		Camera.InputEnabled = true;
		InputEnabled = true;
	}

	private void SpawnDropItem(NavNode node = null)
	{
		// Drops never land on an arcane fulcrum node, so such a node, or a null one, is replaced
		// by a random free node.
		if (node == null || node.ArcaneFulcrum != null) // Can never spawn in LevelObject tiles
		{
			// The type must equal Walkable exactly, so nodes with any extra flag are excluded.
			// Outside an arena the nodes are further limited to within 3 of the first active
			// wizard.
			List<NavNode> freeNodes = Level.NavNodes.Where(n => n.Type == NavNodeType.Walkable &&
				n.Unit == null && n.DropItem == null && n.LevelObject == null).ToList();

			if (Arena.IsActive)
			{
				freeNodes = freeNodes.Where(n => Arena.Active.IsInArena(n)).ToList();
			}
			else if (LocalHumanPlayer.ActiveWizards.Count > 0)
			{
				NavNode wizardNode = LocalHumanPlayer.ActiveWizards[0].Node;
				freeNodes = freeNodes.Where(n => n.DistanceTo(wizardNode) <= 3).ToList();
			}

			if (freeNodes.Count == 0)
			{
				Debug.LogWarning("No free nodes for drop item");
				return;
			}

			node = freeNodes[Random.Range(0, freeNodes.Count)];
		}

		// Check that a wizard can actually reach the node.
		if (LocalHumanPlayer.Wizards.All(w => !w.Node.HasWalkingPathTo(node)))
		{
			Debug.LogWarning("Drop node is unreachable");
			return;
		}

		DropItemData dropData = DropItem.GetDropItem();
		if (dropData != null)
		{
			DropItemInstance drop = dropData.Create(node);
			if (drop != null)
			{
				LocalHumanPlayer.Stats.NrOfDropsFound++;

				_game.Add(drop);

				// The camera look is queued as a command so it waits for running commands.
				_game.RunCommand(() =>
				{
					Camera.LookAtAndReturn(node.transform.position, 2.0f, 0f);
				}, 0f, 0f);
			}
		}
	}

	private IEnumerator OnGameOver()
	{
		CampaignScenarioInstance scenario = CampaignScenarioInstance.Current;
		// Full exploration is checked once per scenario, across every walkable node, and reported
		// only when it first becomes true.
		if (scenario != null && !scenario.IsAllTilesExplored)
		{
			NavGrid grid = Level.NavGrid;
			IEnumerable<NavNode> nodes = grid.GetNodes(NavNodeType.Walkable);
			scenario.IsAllTilesExplored = nodes.All(n => n.IsExplored(1));
			if (scenario.IsAllTilesExplored)
			{
				string eventName = string.Format("Gameplay:AllTilesExplored:{0}", scenario.Data.ItemID);
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName);
			}
		}

		if (scenario != null && _game.Winner != null && _game.Winner.IsLocalHuman)
		{
			scenario.IsCompleted = true;

			foreach (CreatureInstance wizard in _game.LocalHumanPlayer.ActiveWizards)
			{
				// The completion bonus is paid once per wizard per scenario. Kill records are kept
				// for every kill.
				if (!scenario.HasCompletedScenario(wizard))
				{
					wizard.Stats.LevelCompletedBonusGold = GameVars.GetLevelCompletedGold();
					scenario.SetCompletedScenario(wizard);
				}

				foreach (CreatureStats.KillEntry entry in wizard.Stats.Kills)
				{
					scenario.SetHasKilledCreatureWithWizard(wizard, entry.Creature);
				}

				SpawnInfo[] spawns = Level.GetSpawnInfos(GameMode.Campaign);
				if (spawns != null)
				{
					// The first-kill bonus is granted when the wizard's kill entries reach the
					// number of Player2 creature and wizard spawns in the campaign layout.
					int nrOfEnemies = spawns.Count(si => { return si.Type == SpawnInfo.SpawnInfoType.Player2Creature || 
						si.Type == SpawnInfo.SpawnInfoType.Player2SelectedWizard; });
					bool firstKillCompleted = scenario.GetNumberOfKillEntries(wizard) >= nrOfEnemies;
					if (firstKillCompleted)
					{
						scenario.SetHasCompletedFirstKillBonus(wizard);
					}
				}
			}

			Reward reward = scenario.Data.Reward;
			// The scenario reward is given only once per inventory.
			if (reward != null && !Game.Inventory.HasReceivedReward(scenario))
			{
				Game.Inventory.AddReward(reward);
				Game.Inventory.SetReceivedReward(scenario);
			}

			scenario.Campaign.UnlockNextScenario();

			// Kill gold is left out because OnUnitKilled already added it at each kill. For
			// example, a 150 total with 40 kill gold adds 110 here.
			Game.Inventory.Gold += _game.Winner.Stats.TotalGoldBonus - _game.Winner.Stats.TotalKillBonusGold;
			Game.Inventory.ValidateLoot();
			SendAnalyticsData(_game.Winner.Stats);
			HighlightWinConditions();

			SelectedCreature = null;

			yield return null;
		}

		TriggerSaveGame();

		Camera.InputEnabled = false;

		if (_game.Winner != null && _game.Winner.IsLocalHuman)
		{
			NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.Complete, "TRANSPORT");
		}
		else
		{
			NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.Fail, null);
		}

		if (_game.Winner != null && _game.Winner.IsLocalHuman)
		{
			// On a win the screen fades to black over 2 seconds while the wizards walk out. After
			// 1 second the Creatures layer is culled and the screen fades back in over 0.2 seconds
			// for the outro.
			CameraFade.StartAlphaFade(Color.black, false, 2.0f, 0f);

			StartCoroutine(WizardsExitLevel());

			yield return new WaitForSeconds(1.0f);

			Camera.camera.cullingMask = Camera.camera.cullingMask & ~(1 << LayerMask.NameToLayer("Creatures"));
			CameraFade.StartAlphaFade(Color.black, true, 0.2f, 0f);

			if (!Tutorial.IsActive && Level.Data.OutroSequences != null && Level.Data.OutroSequences.Length > 0)
			{
				GUIAnimationViewer.Play(Level.Data.OutroSequences);
				while (GUIAnimationViewer.IsPlaying)
				{
					yield return null;
				}
			}
		}
		else
		{
			yield return new WaitForSeconds(1.5f);
		}

		// The end screen scene is loaded additively before GameOver is raised.
		Application.LoadLevelAdditive("GUI-GameEnd");

		if (GameOver != null)
		{
			GameOver(this, _game, scenario);
		}
	}

	private void OnUnitSpawned(UnitInstance unit)
	{
		unit.StateChanged += OnUnitStateChanged;

		// Every spawn requests a move-node refresh, since the new unit occupies a node.
		TriggerUpdateMoveNodes();

		// Create HUD.
		HUD.AddUnit(unit);
	}

	private void OnCreatureSpawned(CreatureInstance creature)
	{
		OnUnitSpawned(creature);

		creature.ActionPerformed += OnCreatureActionPerformed;
		creature.ModifierChanged += OnCreatureModifierChanged;
		creature.MovementStopped += OnCreatureMovementStopped;
		creature.MoveNodesChanged += OnCreatureMoveNodesChanged;
		creature.Regenerated += OnCreatureRegenerated;
		creature.ArcaneFulcrumEntered += OnCreatureEnteredArcaneFulcrum;

		FoWPlayerUnit fowPlayerUnit = creature.GetOrAddComponent<FoWPlayerUnit>();
		// Each creature reveals fog of war within 3 tiles.
		fowPlayerUnit.ViewRadiusInTiles = 3;

		UpdateGhostObjects();

		// NOTE! light probes don't work 100% with models perpendicular to the light probe axis.
		if (Game.UseHighEndGraphics)
		{
			SkinnedMeshRenderer[] renderers = creature.GetComponentsInChildren<SkinnedMeshRenderer>();

			foreach (SkinnedMeshRenderer renderer in renderers)
			{
				// With high-end graphics, skinned meshes stop using light probes.
				renderer.useLightProbes = false;
			}
		}
	}

	private void OnCreatureModifierChanged(CreatureInstance creature, CreatureModifier modifier)
	{
		if (modifier == CreatureModifier.GhostSightSpellcasters)
		{
			UpdateGhostObjects();
		}
	}

	private void OnUnitStateChanged(UnitInstance unit, UnitState state)
	{
		CreatureInstance creature = unit as CreatureInstance;

		switch (state)
		{
			case UnitState.Idle:
				// Idle, Spent and Killed all request a move-node refresh once commands finish.
				TriggerUpdateMoveNodes();
				break;

			case UnitState.Moving:
				HideNodeMarkers();
				NavSpline.Hide();
				// A moving vortex takes the camera.
				if (unit is VortexInstance)
				{
					Camera.CameraController.Target = unit.transform;
				}
				break;

			case UnitState.PerformingAction:
				HideNodeMarkers();
				_isCreaturePerformingAction = true;

				// For a visible creature in an arena, the affected nodes are outlined. With a
				// splash or adjacent range above 0, they are the origin and its arena neighbours
				// within that range, in place of the action's own target nodes.
				if (creature != null && creature.IsVisibleLocalHuman && Arena.IsActive)
				{
					ActionInstance action = creature.ActiveAction;
					List<NavNode> nodes = new List<NavNode>(action.ActivePerformData.TargetNodes);
					NavNode originTarget = action.ActivePerformData.OriginTarget;
					if (action.Data.Pattern == ActionPattern.Arena)
					{
						nodes = action.GetPatternNodes(originTarget);
					}
					else
					{
						int range = action.Data.Pattern == ActionPattern.Adjacent ? action.Data.PatternRange : action.SplashRange;
						if (range > 0)
						{
							nodes = originTarget.GetNeighboursInRange(range).Where(n => Arena.Active.Nodes.Contains(n)).ToList();
							nodes.Add(originTarget);
						}
					}

					ActionOutline.Show(nodes);
					Camera.HandlePerformAction(creature.ActiveAction.ActivePerformData);
				}
				break;

			case UnitState.Spent:
				TriggerUpdateMoveNodes();
				break;

			case UnitState.Killed:
				TriggerUpdateMoveNodes();
				UpdateGhostObjects();

				if (creature != null)
				{
					// The projector is parked when the selected creature dies. The selection
					// itself changes in OnSelectedCreatureStateChanged.
					if (creature == SelectedCreature)
					{
						SelectedCreatureProjector.transform.parent = transform;
						SelectedCreatureProjector.SetActive(false);
					}
				}
				break;
		}
	}

	private void OnUnitKilled(GameInstance game, UnitInstance unit)
	{
		CreatureInstance creature = unit as CreatureInstance;
		// Deaths are reported only when something caused them. A human's creature logs a death,
		// and a kill by the human player pays the killer's kill-entry gold into the inventory and
		// HUD.
		if (creature != null && creature.LastEffectFrom != null)
		{
			if (creature.Player.IsLocalHuman)
			{
				string eventName = string.Format("Gameplay:Death:{0}:{1}", creature.ItemID, creature.LastEffectFrom.ItemID);
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName);
			}
			else if (creature.LastEffectFromPlayer != null && creature.LastEffectFromPlayer.IsLocalHuman)
			{
				CreatureInstance killer = creature.LastEffectFromCreature;
				if (killer != null)
				{
					CreatureStats.KillEntry entry = killer.Stats.GetKillEntry(creature);
					if (entry != null)
					{
						int goldBonus = entry.KillBonusGold;
						GUIUnitHUD hud = HUD.GetHUD(creature);
						if (hud != null)
						{
							hud.AddGold(goldBonus);
						}
						Game.Inventory.Gold += goldBonus;
						GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Source, "Gold", goldBonus, "reward", "killBonus");
					}
				}

				string eventName = string.Format("Gameplay:Kill:{0}:{1}", creature.LastEffectFrom.ItemID, creature.ItemID);
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName);

				NavNode node = Level.NavGrid.GetNode(unit.transform.position);
				// A human kill may add to the drop counter and spawn a drop at the dead unit's
				// node.
				if (DropItem.IncrementCreatureDrop(creature))
				{
					SpawnDropItem(node);
				}
			}
		}

		if (UnitKilled != null)
		{
			UnitKilled(this, unit);
		}
	}

	private void OnCreatureActionPerformed(CreatureInstance creature, ActionPerformData performData)
	{
		_isCreaturePerformingAction = false;
		ActionOutline.Hide(false);
		HideRange();

		// Only unstoppable rolls by human creatures count toward a drop.
		if (!creature.Player.IsLocalHuman || performData.Roll != ActionRoll.Unstoppable)
			return;

		if (DropItem.IncrementUnstoppableForceDrop())
		{
			SpawnDropItem();
		}
	}

	private void OnCreatureEnteredArcaneFulcrum(CreatureInstance creature, ArcaneFulcrumInstance arcaneFulcrum)
	{
		if (!creature.Player.IsLocalHuman)
			return;

		if (DropItem.IncrementArcaneFulcrumDrop())
		{
			SpawnDropItem();
		}
	}

	private void OnCreatureMovementStopped(UnitInstance unit)
	{
		if (Arena.IsActive || _game == null)
			return;

		// All creatures must have finished moving.
		if (_game.Creatures.All(c => { return c.State != UnitState.Moving && !c.Node.IsArenaTrigger; }))
		{
			foreach (SpawnTrigger trigger in _game.SpawnTriggers.Where(t => t.IsTriggered))
				SpawnReinforcements(trigger);

			HighlightWinConditions();
		}
	}

	private void OnSelectedCreatureChanged()
	{
		// Nodes are cleared before the action so that OnSelectedActionChanged finds nothing
		// selected.
		SelectedMoveNode = null;
		SelectedActionNode = null;
		_selectedActionTerminationNode = null;
		SelectedAction = null;

		// The camera stops following when its target is not the new selection.
		if (Camera.Target != SelectedCreature)
		{
			Camera.SetTarget(null);
		}

		ShowActionNodes();

		if (SelectedCreatureChanged != null)
		{
			SelectedCreatureChanged(this, _selectedCreature);
		}
	}

	private void OnSelectedMoveNodeChanged()
	{
		if (Arena.IsActive)
		{
			// Inside an arena the creature turns to the chosen node and the node is marked.
			// Clearing it resets the facing and hides the path.
			if (SelectedMoveNode != null && SelectedCreature != null)
			{
				SelectedCreature.RotateTo(SelectedMoveNode.transform);
				SelectedMoveNode.ShowMarker(MarkerSelectedMove);
			}
			else
			{
				if (SelectedCreature != null)
				{
					SelectedCreature.LookAt(null);
				}
				NavSpline.Hide();
			}

			RefreshPotentialMoveNodes();
		}

		if (SelectedMoveNodeChanged != null)
		{
			SelectedMoveNodeChanged(this, SelectedMoveNode);
		}
	}

	private void OnSelectedActionNodeChanged()
	{
		if (SelectedAction != null && SelectedActionNode != null && SelectedCreature != null)
		{
			// The creature turns toward its target unless the target is its own node.
			if (SelectedActionNode != SelectedCreature.Node)
			{
				SelectedCreature.RotateTo(SelectedActionNode.transform);
			}
		}
		else
		{
			NavSpline.Hide();
		}
	}

	private void OnSelectedActionChanged()
	{
		if (Camera.Target != SelectedCreature)
		{
			Camera.SetTarget(null);
		}

		if (_selectedAction == null)
		{
			SelectedActionNode = null;
			_selectedActionTerminationNode = null;
			HideNodeMarkers();
			ClearActionNodes();
		}
		else
		{
			// Find default target.
			SuggestTarget(null);
		}

		ShowActionNodes();

		if (SelectedActionChanged != null)
		{
			SelectedActionChanged(this, _selectedAction);
		}
	}

	private void OnCreatureMoveNodesChanged(CreatureInstance creature)
	{
		// Only the selected creature's move-node changes redraw markers. Every creature's change
		// is forwarded.
		if (creature == _selectedCreature)
		{
			RefreshActionNodes();
		}

		if (CreatureMoveNodesChanged != null)
		{
			CreatureMoveNodesChanged(this, creature);
		}
	}

	private void OnCreatureRegenerated(CreatureInstance creature)
	{
		// The camera looks at regenerating creatures other than the selected one.
		if (creature != _selectedCreature)
		{
			Camera.LookAt(creature);
		}
	}

	private void OnSelectedCreatureStateChanged(UnitInstance unit, UnitState state)
	{
		CreatureInstance creature = (CreatureInstance)unit;
		switch (state)
		{
			case UnitState.Idle:
				if (Arena.IsActive)
				{
					ShowActionNodes();
				}
				break;

			case UnitState.Moving:
				HideBeepers();
				ClearActionNodes();
				if (!Arena.IsActive)
				{
					Camera.SetTarget(creature);
				}
				break;

			case UnitState.PerformingAction:
				ClearActionNodes();
				break;

			case UnitState.Spent:
				HideActionNodes();
				break;

			case UnitState.Killed:
				// A dead selection passes to another active creature of the current player, or to
				// none.
				SelectedCreature = CurrentPlayer.ActiveCreatures.FirstOrDefault(c => { return c != creature; });
				break;
		}
	}

	private void OnSelectedCreatureMovedToNode(UnitInstance unit, NavNode fromNode, NavNode toNode)
	{
		if (unit == null || toNode == null)
			return;

		// Remove marker for destination node since creature might still be on it.
		toNode.ShowMarker(null);

		// In arena creatures should always look at enemy creatures.
		if (Arena.IsActive)
		{
			List<NavNode> neighbours = toNode.GetNeighbours((NavNode.NavLink link) =>
			{
				return link != null && link.Node != null && link.Node.Unit != unit && link.Node.Unit is CreatureInstance;
			});
			if (neighbours == null || neighbours.Count == 0)
				return;

			List<CreatureInstance> enemyCreatures = neighbours.Select(c => { return c.Unit as CreatureInstance; }).ToList();
			foreach (CreatureInstance creature in enemyCreatures)
			{
				if (creature == null)
					continue;

				// Enemies next to the arrival node turn to face the unit, and allies look at it if
				// they can.
				if (creature.Player != unit.Player)
				{
					creature.RotateTo(unit.transform);
				}
				else if (creature.CanLookAt(unit.transform))
				{
					creature.LookAt(unit.transform);
				}
			}
		}
	}

	private void OnWinConditionCompleted(GameInstance game, PlayerInstance player, WinCondition condition)
	{
		// Is local human player?
		if (!player.IsLocalHuman || Arena.IsActive || State != GameState.Running)
			return;

		HighlightWinConditions();
	}

	private void OnWinConditionReopened(GameInstance game, PlayerInstance player, WinCondition condition)
	{
		// Is local human player?
		if (!player.IsLocalHuman || Arena.IsActive || State != GameState.Running)
			return;

		HighlightWinConditions();
	}

	private void OnArenaActivating(Arena arena)
	{
		if (_game == null)
			return;

		// Node markers and beepers stay off until the arena is activated.
		_showActionNodes = false;
		_showBeepers = false;

		PlayerInstance localHumanPlayer = _game.LocalHumanPlayer;

		// Clear all killed wizards.
		foreach (CreatureInstance wizard in localHumanPlayer.Wizards)
		{
			// Wizards with 0 hitpoints are destroyed before the arena starts, and are first
			// deselected if needed.
			if (wizard.Hitpoints == 0)
			{
				if (SelectedCreature == wizard)
					SelectedCreature = null;

				Destroy(wizard.gameObject);
			}
		}

		// Select first wizard
		if (SelectedCreature == null)
		{
			SelectedCreature = localHumanPlayer.ActiveWizards.FirstOrDefault();
		}
		Camera.SetTarget(SelectedCreature);

		NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.Start, string.Format("ARENA_{0}", arena.ID));
	}

	private void OnArenaActivated(Arena arena)
	{
		if (_game == null)
			return;

		if (SelectedCreature == null)
		{
			SelectedCreature = _game.LocalHumanPlayer.ActiveWizards.FirstOrDefault();
		}
		// Turning markers back on before ShowActionNodes lets the arena selection appear.
		_showActionNodes = true;
		ShowActionNodes();

		TriggerSaveGame();

		if (TurnStarted != null)
		{
			TurnStarted(this);
		}
	}

	private void OnArenaCompleted(Arena arena)
	{
		if (SelectedCreature == null)
		{
			SelectedCreature = CurrentPlayer.ActiveWizards.FirstOrDefault();
		}

		// Both players are told the arena ended before the win conditions are highlighted and a
		// save is requested.
		Player1.OnArenaCompleted();
		Player2.OnArenaCompleted();

		HighlightWinConditions();
		TriggerSaveGame();

		NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.Complete, string.Format("ARENA_{0}", arena.ID));
	}

	private void OnCreaturePushed(GameInstance game, CreatureInstance creature, NavNode fromNode)
	{
		if (CreaturePushed != null)
		{
			CreaturePushed(this, creature, fromNode);
		}
	}

	private void OnLevelObjectEntered(GameInstance game, LevelObjectInstance levelObject, UnitInstance unit)
	{
		// Only a human's creature opens a level plunder pack. It goes into the inventory, is
		// marked opened for the scenario, and is counted.
		if (!(unit is CreatureInstance) || !unit.Player.IsLocalHuman)
			return;

		switch (levelObject.Type)
		{
			case LevelObjectType.PlunderPack:
				PlunderPack pack = PlunderPack.Get(PlunderPackType.Normal);
				Game.Inventory.AddPack(pack);
				GUIPlunderPopup.Show(pack);

				CampaignScenarioInstance scenario = CampaignScenarioInstance.Current;
				if (scenario != null)
				{
					scenario.SetHasOpenedPlunderPack(levelObject);
				}

				unit.Player.Stats.NrOfDropsCollected++;

				string eventName = string.Format("Gameplay:PlunderPackFound:{0}:{1}:{2}", levelObject.Data.ID, levelObject.LevelID, levelObject.SpawnID);
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName);

				if (PlunderPackOpened != null)
				{
					PlunderPackOpened(this, pack.Items);
				}
				break;
		}
	}

	private void OnDropItemEntered(GameInstance game, DropItemInstance item, UnitInstance unit)
	{
		if (!(unit is CreatureInstance))
			return;

		CreatureInstance c = (CreatureInstance)unit;

		// Drops are always removed and destroyed, but only a human's creature gains their contents
		// and counts them.
		if (unit.Player.IsLocalHuman)
		{
			if (item.Type == DropItemType.PlunderPack)
			{
				PlunderPack pack = PlunderPack.Get(PlunderPackType.Normal);
				Game.Inventory.AddPack(pack);
				GUIPlunderPopup.Show(pack);

				if (PlunderPackOpened != null)
				{
					PlunderPackOpened(this, pack.Items);
				}
			}
			else if (item.Type == DropItemType.Warpstone)
			{
				int warpstones = DropItem.GetWarpstoneAmount();
				AddWarpstoneBonus(warpstones, c);
			}
			else if (item.Type == DropItemType.GoldPack)
			{
				PlunderPack pack = PlunderPack.Get(PlunderPackType.Gold);
				Game.Inventory.AddPack(pack);
				GUIPlunderPopup.Show(pack);

				if (PlunderPackOpened != null)
				{
					PlunderPackOpened(this, pack.Items);
				}
			}

			unit.Player.Stats.NrOfDropsCollected++;
		}

		_game.Remove(item);
		Destroy(item.gameObject);
	}

	public void OnTap(TapGesture gesture)
	{
		// Taps on UI are ignored. A tap during arena activation skips the spawn wait.
		if (UICamera.Raycast(gesture.Position))
			return;

		if (Arena.IsActivating)
		{
			Arena.Active.SkipSpawnWait = true;
			return;
		}

		// Stop of move was in progress.
		if (StopMoveCommand())
		{
			RaycastHit hit;
			Ray ray = Camera.camera.ScreenPointToRay(gesture.Position);
			if (Physics.Raycast(ray, out hit))
			{
				ShowValidityIndicator(false, hit.point);
			}
			return;
		}

		if (!InputEnabled)
			return;

		// If clicked on a node.
		if (gesture.Selection != null)
		{
			NavNode node = gesture.Selection.GetComponent<NavNode>();
			if (node != null)
			{
				// Tapping a node that is already selected is ignored here. OnDoubleTap confirms
				// it.
				if (node != SelectedMoveNode && node != SelectedActionNode && node != _selectedActionTerminationNode)
				{
					OnTapNode(node);
				}
			}
			else
			{
				CreatureInstance creature = gesture.Selection.GetComponentInParent<CreatureInstance>();
				// A creature tap counts as a tap on its node, unless that node is already the
				// action target.
				if (creature != null && SelectedActionNode != creature.Node)
				{
					OnTapNode(creature.Node);
				}
				else
				{
					// Missed all nodes, check if tapped on an empty tile.
					OnTapEmpty(gesture.Position);
				}
			}
		}
		else
		{
			// Missed all nodes, check if tapped on an empty tile.
			OnTapEmpty(gesture.Position);
		}
	}

	public void OnDoubleTap(TapGesture gesture)
	{
		if (!InputEnabled || !CurrentPlayer.IsLocalHuman || UICamera.Raycast(gesture.Position))
			return;

		// If clicked on a node.
		if (gesture.Selection != null)
		{
			NavNode node = gesture.Selection.GetComponent<NavNode>();
			if (node != null)
			{
				// A double tap only confirms a node that is already selected, or a creature
				// standing on one.
				if ((SelectedMoveNode != null && node == SelectedMoveNode) ||
					(_selectedActionNode != null && node == _selectedActionNode) ||
					(_selectedActionTerminationNode != null && node == _selectedActionTerminationNode))
				{
					OnTapNode(node);
				}
			}
			else
			{
				CreatureInstance creature = gesture.Selection.GetComponentInParent<CreatureInstance>();
				if (creature != null)
				{
					if ((_selectedActionNode != null && creature.Node == _selectedActionNode) ||
						(_selectedActionTerminationNode != null && creature.Node == _selectedActionTerminationNode))
					{
						OnTapNode(creature.Node);
					}
				}
			}
		}
	}

	public void OnLongPress(LongPressGesture gesture)
	{
		// Ignore clicks if in GUI.
		if (!InputEnabled || UICamera.Raycast(gesture.Position))
			return;

		if (gesture.Selection != null)
		{
			NavNode node = gesture.Selection.GetComponent<NavNode>();
			CreatureInstance creature;
			if (node != null)
			{
				// A long press on a node or creature shows the creature's info box.
				creature = node.Creature;
			}
			else
			{
				creature = gesture.Selection.GetComponentInParent<CreatureInstance>();
			}

			if (creature != null)
			{
				GUIInfoBox.Show(creature);
			}
		}
	}

	private void OnTapEmpty(Vector3 screenPoint)
	{
		// An empty tap first drops the termination target, or, with no action, the move node.
		if (_selectedActionTerminationNode != null)
		{
			_selectedActionTerminationNode = null;
			ShowNodeMarkers();
		}
		else if (SelectedAction == null)
		{
			SelectedMoveNode = null;
		}

		if (!Arena.IsActive)
		{
			RaycastHit hit;
			Ray ray = Camera.camera.ScreenPointToRay(screenPoint);
			if (Physics.Raycast(ray, out hit))
			{
				ShowValidityIndicator(false, hit.point);
			}
		}
	}

	private void OnTapNode(NavNode node)
	{
		if (SelectedCreature == null)
		{
			SelectCreature(node);
		}
		else if (SelectedAction != null)
		{
			// Tapping the first target again of a two-target action clears both targets.
			bool hasTerminationTarget = SelectedAction.Data.HasTerminationTarget;
			if (hasTerminationTarget && node == SelectedActionNode)
			{
				SelectedActionNode = null;
				_selectedActionTerminationNode = null;
				ShowActionNodes();
			}
			else if (node == SelectedActionNode || node == _selectedActionTerminationNode)
			{
				NavNode fromNode = SelectedMoveNode ?? SelectedCreature.Node;
				NavNode target = SelectedAction.Data.Targeting == ActionTargeting.Local ? fromNode : SelectedActionNode;
				ActionInstance action = SelectedAction;
				// The field is cleared directly, skipping OnSelectedActionChanged, so the action
				// is not deselected with its markers before it is performed. On failure the nodes
				// are redrawn.
				_selectedAction = null;
				if (!PerformAction(SelectedCreature, action, fromNode, target, _selectedActionTerminationNode))
				{
					RefreshActionNodes();
				}
			}
			else if (IsActionNode(node))
			{
				// With a first target set, a two-target action takes the tapped node as its
				// termination target.
				if (SelectedActionNode != null && hasTerminationTarget)
				{
					_selectedActionTerminationNode = node;
					ShowNodeMarkers();
				}
				else
				{
					SuggestTarget(node);
					if (hasTerminationTarget)
					{
						ShowActionNodes();
					}
					else
					{
						ShowNodeMarkers();
					}
				}
			}
			else if (node.Unit != null && SelectedAction.CanTarget(node))
			{
				// Always allow the selected action to change target.
				SuggestTarget(node);
			}
		}
		else if (node == SelectedMoveNode)
		{
			// Tapping the chosen move node again moves there.
			Move(SelectedCreature, node);
		}
		else if (IsActionNode(node))
		{
			SelectedActionNode = node;
			ShowNodeMarkers();
		}
		else if (IsMoveNode(node))
		{
			// In an arena a move node is only selected. Outside, the move runs at once and the
			// indicator shows whether it succeeded.
			if (Arena.IsActive)
			{
				SelectedMoveNode = node;
				ShowActionNodes();
			}
			else
			{
				bool success = Move(SelectedCreature, node);
				ShowValidityIndicator(success, node.transform.position);
			}
		}
		else if (SelectedActionNode != null)
		{
			SelectedActionNode = null;
			ShowNodeMarkers();
		}
		else if (SelectedMoveNode != null)
		{
			SelectedMoveNode = null;
		}
		else
		{
			SelectCreature(node);
		}
	}

	public void Awake()
	{
		Current = this;
	}

	public void Start()
	{
		Arena.ArenaActivating += OnArenaActivating;
		Arena.ArenaActivated += OnArenaActivated;
		Arena.ArenaCompleted += OnArenaCompleted;

		Transform parent = new GameObject("ValidTargets").transform;
		parent.parent = transform;
		_validTargets = new GameObject[10];
		// Ten of each indicator are created inactive under their own parents, to be reused by
		// ShowValidityIndicator.
		for (int i = 0; i < 10; i++)
		{
			GameObject obj = Instantiate(ValidMovePrefab) as GameObject;
			obj.SetActive(false);
			obj.transform.parent = parent;
			_validTargets[i] = obj;
		}

		parent = new GameObject("InvalidTargets").transform;
		parent.parent = transform;
		_invalidTargets = new GameObject[10];
		for (int i = 0; i < 10; i++)
		{
			GameObject obj = Instantiate(InvalidMovePrefab) as GameObject;
			obj.SetActive(false);
			obj.transform.parent = parent;
			_invalidTargets[i] = obj;
		}
	}

	public void Update()
	{
		// Both deferred jobs wait until no command is running.
		if (_updateMoveNodesTrigger && !_game.IsCommandsRunning)
		{
			_updateMoveNodesTrigger = false;
			UpdateMoveNodes();
		}

		if (_saveGameTrigger && !_game.IsCommandsRunning)
		{
			_saveGameTrigger = false;
			Game.Save();
		}
	}

	public void OnDestroy()
	{
		Arena.ArenaCompleted -= OnArenaCompleted;
		Arena.ArenaActivated -= OnArenaActivated;
		Arena.ArenaActivating -= OnArenaActivating;

		// Handlers are removed from every unit and creature of the game.
		if (_game != null)
		{
			foreach (UnitInstance unit in _game.Units)
			{
				unit.StateChanged -= OnUnitStateChanged;
			}

			foreach (CreatureInstance creature in _game.Creatures)
			{
				creature.ActionPerformed -= OnCreatureActionPerformed;
				creature.ModifierChanged -= OnCreatureModifierChanged;
				creature.MovementStopped -= OnCreatureMovementStopped;
				creature.MoveNodesChanged -= OnCreatureMoveNodesChanged;
				creature.Regenerated -= OnCreatureRegenerated;
				creature.ArcaneFulcrumEntered -= OnCreatureEnteredArcaneFulcrum;
			}
		}

		Current = null;
	}

	// Selects the target of the selected action: the node when the action can target it from where the selected
	// creature would act; for null, the own node of a local action, else the current target while it stays valid,
	// else the nearest creature it can target (weakest first on equal distance), else another object it can target.
	public void SuggestTarget(NavNode node)
	{
		if (_selectedAction == null || _selectedCreature == null)
			return;

		// Targets are found from the chosen move node, or else the creature's node.
		NavNode fromNode = SelectedMoveNode ?? _selectedCreature.Node;
		List<NavNode> targets = _selectedAction.GetTargetNodes(fromNode);

		NavNode target;
		if (node != null)
		{
			if (!targets.Contains(node))
				return;
			target = node;
		}
		else if (_selectedAction.Data.Targeting == ActionTargeting.Local && targets.Contains(fromNode))
		{
			target = fromNode;
		}
		else if (SelectedActionNode != null && targets.Contains(SelectedActionNode))
		{
			target = SelectedActionNode;
		}
		else
		{
			// Creatures come before other targets, then nearer nodes, then lower hitpoints. For
			// example, creatures at distance 2 with 5 and 3 hitpoints choose the one with 3. Empty
			// nodes without a fulcrum are never picked.
			target = targets.Where(n => n.Unit != null || n.ArcaneFulcrum != null)
				.OrderBy(n => n.Creature != null ? 0 : 1)
				.ThenBy(n => n.DistanceTo(fromNode))
				.ThenBy(n => n.Creature != null ? n.Creature.Hitpoints : int.MaxValue)
				.FirstOrDefault();
		}

		// A changed first target invalidates the termination target.
		if (target != SelectedActionNode)
			_selectedActionTerminationNode = null;

		SelectedActionNode = target;
	}
}
