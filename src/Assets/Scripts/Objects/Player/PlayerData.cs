// Information about a player in a match.
public class PlayerData
{
    // Creates player data bound to the player ID and wizard setup.
    public PlayerData(int playerID, WizardSetup[] wizardSetup)
    {
        PlayerID = playerID;
        WizardSetup = wizardSetup;
    }

    // Creates player data bound to the player ID and wizard setup.
    public PlayerData(int playerID, WizardSetup wizardSetup)
    {
        PlayerID = playerID;
        // A single setup is wrapped in a one-element array, so GetCard treats every constructor
        // alike.
        WizardSetup = new WizardSetup[] { wizardSetup };
    }

    // Creates player data bound to the player ID with an empty wizard setup.
    public PlayerData(int playerID)
    {
        PlayerID = playerID;
        // An empty array rather than null, so GetCard simply loops zero times.
        WizardSetup = new WizardSetup[0];
    }

    // Creates player data from the serializable (transient) object version.
    public PlayerData(IOPlayerData io)
    {
        PlayerID = io.PlayerID;
        IsAI = io.IsAI;
        // If the IO form has no setups, WizardSetup stays null, which GetCard tolerates.
        if (io.WizardSetup != null)
        {
            WizardSetup = new WizardSetup[io.WizardSetup.Length];
            for (int i = 0; i < io.WizardSetup.Length; i++)
            {
                // Null slots stay null at the same index, so positions match the IO array. GetCard
                // skips them.
                if (io.WizardSetup[i] != null)
                    WizardSetup[i] = new WizardSetup(io.WizardSetup[i]);
            }
        }
    }

    // Returns the player's ID.
    public int PlayerID { get; set; }

    // Returns the player's wizard setup.
    public WizardSetup[] WizardSetup { get; set; }

    // Returns true if the player data is used for AI, false otherwise.
    public bool IsAI { get; set; }

    // Returns the card with the inventory ID in the player's wizard setup, or null if not found.
    public ActionCard GetCard(int inventoryID)
    {
        // Check for null
        if (WizardSetup != null)
        {
            // Loop through all setups
            foreach (WizardSetup setup in WizardSetup)
            {
                // Check for null
                if (setup == null)
                    continue;

                // Check if card exists
                ActionCard card = setup.GetCard(inventoryID);
                // The first setup holding the inventory ID wins.
                if (card != null)
                    return card;
            }
        }

        // No card found
        return null;
    }
}
