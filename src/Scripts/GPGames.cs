using System;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;

// The game's wrapper around Google Play Games: sign-in, achievements and the cloud save.
// It signs in silently when first used; that succeeds when the player signed in on an earlier start.
public class GPGames : MonoBehaviour
{
    const string CloudSaveName = "TurretFusion";

    private static GPGames instance = null;
    /// <summary>
    /// Whether the instance is found or created, it begins a silent sign-in the first time it is
    /// used.
    /// </summary>
    public static GPGames Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GPGames>();
                if (instance == null)
                {
                    instance = new GameObject("GPGames").AddComponent<GPGames>();
                }
                // The started flag makes this a no-op if Awake already began the sign-in.
                instance.BeginSilentLogin();
            }
            return instance;
        }
    }

    PlayGamesService service;
    bool started;
    bool loggingIn;
    bool interactiveWanted;
    List<Action<bool>> loginListeners = new List<Action<bool>>();
    List<Action<bool>> loginCallbacks = new List<Action<bool>>();

    PlayGamesService Service
    {
        get
        {
            if (service == null)
            {
                service = new PlayGamesService();
            }
            return service;
        }
    }

    public bool LoggedIn { get { return Service.IsSignedIn; } }
    public bool IsLoggingIn { get { return loggingIn; } }
    public string Username { get { return Service.DisplayName; } }

    void Awake()
    {
        // The first GPGames to wake becomes the instance. A later one keeps running its own silent
        // sign-in but does not replace it.
        if (instance == null)
        {
            instance = this;
        }
        BeginSilentLogin();
    }

    void BeginSilentLogin()
    {
        if (started)
        {
            return;
        }
        started = true;
        Login(true, null);
    }

    // onResult hears every sign-in result from now on (and a sign-out as false);
    // if no sign-in is under way, it hears the present state at once.
    public void WhenLogIn(Action<bool> onResult)
    {
        if (onResult == null)
        {
            return;
        }
        loginListeners.Add(onResult);
        if (!loggingIn)
        {
            onResult(LoggedIn);
        }
    }

    public void Login(bool silent, Action<bool> onResult)
    {
        // If already signed in, the caller hears true at once and no new request is made.
        if (LoggedIn)
        {
            if (onResult != null)
            {
                onResult(true);
            }
            return;
        }

        if (onResult != null)
        {
            loginCallbacks.Add(onResult);
        }
        if (!silent)
        {
            interactiveWanted = true;
        }
        if (loggingIn)
        {
            // The player's request follows a silent attempt that is still under way.
            return;
        }

        loggingIn = true;
        // When idle, a non-silent Login asks interactively right away.
        bool interactive = interactiveWanted;
        interactiveWanted = false;
        Service.SignIn(!interactive, NotifyLoginResult);
    }

    void NotifyLoginResult(bool result)
    {
        // Unity's == reports a destroyed component as null, and the result can arrive after
        // destruction.
        if (this == null)
        {
            return;
        }
        if (!result && interactiveWanted)
        {
            // A silent attempt failed while the player asked to sign in: ask now.
            interactiveWanted = false;
            Service.SignIn(false, NotifyLoginResult);
            return;
        }

        loggingIn = false;
        interactiveWanted = false;
        // The callbacks are copied and cleared first. A callback that calls Login again is then
        // queued for the next attempt instead of being dropped.
        var callbacks = loginCallbacks.ToArray();
        loginCallbacks.Clear();

        // Listeners hear the result before the per-call callbacks.
        foreach (var listener in loginListeners.ToArray())
        {
            listener(result);
        }
        foreach (var callback in callbacks)
        {
            callback(result);
        }
    }

    public void Logout()
    {
        if (!LoggedIn)
        {
            return;
        }
        Service.SignOut();
        // SignOut does not come back through NotifyLoginResult, so the listeners are told false
        // here.
        foreach (var listener in loginListeners.ToArray())
        {
            listener(false);
        }
    }

    // Loads the cloud save and lets Persistence weigh it against the game in play; with no cloud save
    // it turns cloud saving on and saves there.
    public void EnableCloudSave()
    {
        if (!LoggedIn)
        {
            Debug.Log("GPGames: cloud save needs a signed-in player");
            return;
        }

        var scene = Scene.Instance;
        var game = scene != null ? scene.Game : null;
        if (game == null || game.Persistence == null)
        {
            Debug.LogError("GPGames: no game to enable cloud save for");
            return;
        }

        var persistence = game.Persistence;
        // The same id must reach NotifyLoadEnd once the load is done.
        var id = persistence.NotifyLoadBegin();
        LoadGame(data =>
        {
            // data is null when nothing was read.
            persistence.AttemptReload(game, data, Persistence.LoadSource.CloudExplicit);
            persistence.NotifyLoadEnd(id);
        });
    }

    public void ShowAchievementsUI()
    {
        Service.ShowAchievements();
    }

    public bool TriggerAchievement(string androidId)
    {
        if (!LoggedIn)
        {
            return false;
        }
        return Service.UnlockAchievement(androidId);
    }

    // Always calls back: null when not signed in or nothing is saved.
    public void LoadGame(Action<byte[]> callback)
    {
        if (!LoggedIn)
        {
            if (callback != null)
            {
                callback(null);
            }
            return;
        }
        Service.ReadSavedGame(CloudSaveName, callback);
    }

    // Always calls back: false when not signed in or the write failed.
    public void SaveGame(byte[] data, Action<bool> onResult)
    {
        if (!LoggedIn)
        {
            if (onResult != null)
            {
                onResult(false);
            }
            return;
        }
        Service.WriteSavedGame(CloudSaveName, data, onResult);
    }
}
