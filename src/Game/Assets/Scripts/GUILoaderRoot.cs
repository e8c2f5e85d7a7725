using UnityEngine;

/// <summary>
/// Root of the loading screen (scene "GUI-LoadingScreen"). It stays while the battle loads; when the battle is
/// loaded it starts the game and removes itself.
/// </summary>
public class GUILoaderRoot : MonoBehaviour
{
    [SerializeField]
    private UILabel _scenarioLabel;

    public static GUILoaderRoot Current { get; private set; }

    public void Awake()
    {
        Current = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
        CampaignScenarioInstance scenario = CampaignScenarioInstance.Current;
        if (_scenarioLabel != null)
            _scenarioLabel.text = scenario != null ? scenario.Data.Name : string.Empty;
    }

    public void Update()
    {
        if (Game.IsLoading || GameController.Current == null || GameInstance.Current == null)
            return;

        Destroy(gameObject);
        GameController.Current.StartGame();
    }

    public void OnDestroy()
    {
        if (Current == this)
            Current = null;
    }
}
