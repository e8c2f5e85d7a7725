/// <summary>
/// Instance of one AI player and their turn.
/// </summary>
public class AIPlayerInstance : PlayerInstance
{
    #region Variables

    private AIGraph _aiGraph;

    #endregion

    #region Accessors

    /// <summary>
    /// Gets or sets the aiGraph for this instance.
    /// </summary>
    public AIGraph AiGraph
    {
        get { return _aiGraph; }
        set
        {
            // Assigning the same graph again returns early, so Player is not set a second time.
            if (_aiGraph == value)
                return;

            _aiGraph = value;

            // A null value clears only this field; the previous graph is left unchanged and still
            // points at this player.
            if (_aiGraph != null)
                _aiGraph.Player = this;
        }
    }

    /// <summary>
    /// Gets if the player is a human player.
    /// </summary>
    public override bool IsHuman
    {
        get { return false; }
    }

    #endregion

    #region Main Methods

    /// <summary>
    /// Called when the this player's turn begins.
    /// </summary>
    public override void OnTurnStarted()
    {
        base.OnTurnStarted();

        // During a tutorial the AI takes no action at turn start. Outside one, AiGraph must
        // already be set.
        if(!Tutorial.IsActive)
            _aiGraph.Apply();
    }

    /// <summary>
    /// Called when the pc instance is started.
    /// </summary>
    public override void Start()
    {
        // Covers a game that begins on this player's turn. Unlike OnTurnStarted, this path ignores
        // Tutorial.IsActive.
        base.Start();

        // Check if this is the current turn player
        if (this.IsCurrentTurn)
            _aiGraph.Apply();
    }

    #endregion
}
