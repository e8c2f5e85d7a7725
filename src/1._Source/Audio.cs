/*
 * Keeps the player's sound-effect and music switches in PlayerPrefs and applies them as mute flags
 * on child components of the FabricManager. Effects map to Master/Sfx, Master/Gui and
 * Master/Voice, and music maps to Master/Music. Init must run first: it hooks arena activation and
 * completion to arena sound events, then starts a task that loads the Audio scene additively when
 * no FabricManager exists and applies the stored switches. Sounds are posted by name through
 * TriggerEvent, which drops them while no EventManager exists.
 */
using System.Collections;
using Fabric;

using UnityEngine;

public static class Audio
{
    public static bool SoundFXEnabled
    {
        // A missing key reads as 1, so both switches start enabled when nothing has been stored
        // yet.
        get { return PlayerPrefs.GetInt("SoundFX", 1) == 1; }
        set
        {
            // The value is saved before the mixer is touched, so the choice persists even while no
            // FabricManager exists; InitFabric applies it later.
            PlayerPrefs.SetInt("SoundFX", value ? 1 : 0);
            PlayerPrefs.Save();
            SetSoundFXEnabled(value);
        }
    }

    public static bool MusicEnabled
    {
        get { return PlayerPrefs.GetInt("Music", 1) == 1; }
        set
        {
            PlayerPrefs.SetInt("Music", value ? 1 : 0);
            PlayerPrefs.Save();
            SetMusicEnabled(value);
        }
    }

    public static float MusicVolume
    {
        get
        {
            // Volume is never persisted: it reads 0 and writes are dropped while no FabricManager
            // exists.
            var manager = FabricManager.Instance;
            if (manager != null)
            {
                var music = manager.transform.FindChild("Master/Music").GetComponent<Fabric.Component>();
                return music.Volume;
            }
            
            return 0.0f;
        }
        set
        {
            var manager = FabricManager.Instance;
            if (manager != null)
            {
                var music = manager.transform.FindChild("Master/Music").GetComponent<Fabric.Component>();
                music.SetVolume(value);
            }
        }
    }    
    
    public static void Init()
    {
        Arena.ArenaActivated += OnArenaActivated;
        Arena.ArenaCompleted += OnArenaCompleted;
        
        // InitFabric runs as a task, so the stored switches reach the mixer only after the Audio
        // scene has loaded.
        TaskManager.StartTask(InitFabric());
    }
    
    public static void TriggerEvent(string eventName, EventAction action = EventAction.PlaySound)
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.PostEvent(eventName, action);
        }
    }

    public static void Resume()
    {
        TriggerEvent(string.Format("audio_game_state_changed_{0}_PLAY_SOUND", GameState.Running), EventAction.PlaySound);
    }

    public static void ResumeArena()
    {
        if (!Arena.IsActive)
        {
            return;
        }
        
        // Replays the activation path for the current arena, including its wait for the GUI
        // loader.
        OnArenaActivated(Arena.Active);
    }
    
    private static IEnumerator InitFabric()
    {
        if (FabricManager.Instance == null)
        {
            yield return Application.LoadLevelAdditiveAsync("Audio");
            yield return null;
        }
        
        SetSoundFXEnabled(SoundFXEnabled);
        SetMusicEnabled(MusicEnabled);
    }

    private static void SetSoundFXEnabled(bool enable)
    {
        var manager = FabricManager.Instance;
        if (manager != null)
        {
            // The effects switch covers three groups, so GUI and voice sounds mute along with
            // effects.
            var sfx = manager.transform.FindChild("Master/Sfx").GetComponent<Fabric.Component>();
            sfx.Mute = !enable;
            var gui = manager.transform.FindChild("Master/Gui").GetComponent<Fabric.Component>();
            gui.Mute = !enable;
            var voice = manager.transform.FindChild("Master/Voice").GetComponent<Fabric.Component>();
            voice.Mute = !enable;
        }
    }

    private static void SetMusicEnabled(bool enable)
    {
        var manager = FabricManager.Instance;
        if (manager != null)
        {
            var music = manager.transform.FindChild("Master/Music").GetComponent<Fabric.Component>();
            music.Mute = !enable;
        }
    }

    private static void OnArenaCompleted(Arena arena)
    {
        // Stops rather than plays the arena sound; with SFXID 3 the event is
        // sfx_arena_3_completed.
        TriggerEvent(string.Format("sfx_arena_{0}_completed", arena.Level.Data.SFXID), EventAction.StopSound);
    }

    private static void OnArenaActivated(Arena arena)
    {
        // While a GUILoaderRoot is current, the sound is deferred to a task that checks once per
        // frame until it is gone.
        if (GUILoaderRoot.Current != null)
        {
            TaskManager.StartTask(OnArenaActivatedRoutine(arena));
        }
        else
        {
            TriggerEvent(string.Format("sfx_arena_{0}_activated", arena.Level.Data.SFXID));
        }
    }
    
    private static IEnumerator OnArenaActivatedRoutine(Arena arena)
    {
        while (GUILoaderRoot.Current != null)
        {
            yield return null;
        }
        
        TriggerEvent(string.Format("sfx_arena_{0}_activated", arena.Level.Data.SFXID));
    }
}
