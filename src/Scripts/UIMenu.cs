/*
 * Runs the main menu page. On activation it slides its panel up from below, stretches the sky to
 * the panel's top and pops AnimatedItems in one after another; after deactivation it fades out and
 * disables itself. It mirrors the GPGames sign-in state in its labels, spinner and cloud button.
 * Actions that need a signed-in user go through TryLogin and are retried after a successful login,
 * and other buttons open settings, social pages, review and more-games tasks, or reset, quit or
 * minimise.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class UIMenu : UIPage
{
    public Game Game;

    public TaskItem MoreGamesTask;
    public TaskItem ReviewTask;

    public Button BTN_MoreGames;
    public Button BTN_Review;

    public RectTransform GP_Panel;
    public Button GP_Login;
    public Text GP_LoginTxt;
    public Text GP_Username;
    public RectTransform GP_LoadSpinner;
    public Image GP_CloudBtn;

    public RectTransform SkyTransform;
    public RectTransform PanelTransform;
    RectTransformInfo panelTransformInfo;

    public UISettings SettingsUI;
    public UIGame GameUI;

    public Toggle AdsToggle;

    public RectTransform[] AnimatedItems;
    bool animFinished;

    
    #region Google Play

    public void Awake () {
        base.Awake();

        GP_Panel.gameObject.SetActive(true);


        // The callback refreshes the labels whenever a login attempt finishes; the direct call
        // covers the state at startup.
        GPGames.Instance.WhenLogIn((bool result) => {
            UpdateGPState();
        });

        UpdateGPState();
    }
    
    void UpdateGPState () {
        bool loggedIn = GPGames.Instance.LoggedIn;

        // "Loading" takes priority over the signed-in labels while a login is in progress.
        GP_LoginTxt.text = GPGames.Instance.IsLoggingIn ? "Loading" : (loggedIn ? "Log out" : "Login");
        GP_Username.gameObject.SetActive(loggedIn);
        if (loggedIn) {
            GP_Username.text = GPGames.Instance.Username;
        }
    }

    #endregion

    
    #region Page

    public override void Activate () {
        base.Activate();
        // Calling Update at once applies the first frame of the slide-in before anything renders.
        Update();
        Scene.Instance.TimeQuality.Require(0f, 0.8f);
        UpdateGPState();
    } 
    
    public override void Deactivate () {
        // Nudges the HUD layout 5% toward its collapsed strip and withdraws the opaque notice sent
        // from Update; Deactivate_NoDisable keeps Update running for the fade-out.
        GameUI.SetBarActivation(0.05f);
        Scene.Instance.CameraManager.NotifyOpaqueUI(this, false);
        Scene.Instance.TimeQuality.Require(0f, 0.4f);
        Deactivate_NoDisable();
    }

    /// <summary>
    /// Back closes settings first; within 0.3 seconds of opening, it tries to minimise the app
    /// instead.
    /// </summary>
    public override bool SendBack () {
        if (SettingsUI != null && SettingsUI.isActiveAndEnabled) {
            SettingsUI.gameObject.SetActive(false);
            return true;
        }

        if (TimeSinceActivation < 0.3f && TryMinimise()) {
            return true;
        }

        return base.SendBack();
    }
    
    #endregion
    
    
    #region Update
    
    public void Update () {
        // mul eases from 0 to 1 over 0.8 seconds after activation, and mulB from 1 to 0 over 0.2
        // seconds after deactivation; multiplying them while inactive makes the fade-out start
        // from wherever the fade-in had got to.
        float mul = Easing.PowerOut(0, 1f, 8, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation));
        float mulB = Easing.PowerIn(1, 0f, 2, Mathf2.Unlerp(0f, 0.2f, TimeSinceDeactivation));
        float acty = IsActive ? mul : mul*mulB;

        
        // Layout runs within 1.5 seconds of either event and once more afterwards, because
        // animFinished only turns true on a pass outside that window.
        bool animStarting = 
            TimeSinceActivation < 1.5f ||
            TimeSinceDeactivation < 1.5f;
        if (!animFinished || animStarting) {
            if (panelTransformInfo == null) {
                panelTransformInfo = new RectTransformInfo(PanelTransform);
            }
            panelTransformInfo.Offset = new Vector2(0, Mathf.Lerp(-1000, 0, acty ));
            Vector2 off = SkyTransform.offsetMin;
            off.y = PanelTransform.offsetMax.y;
            SkyTransform.offsetMin = off;
            
            for (int i = 0; i < AnimatedItems.Length; i ++) {
                RectTransform it = AnimatedItems[i];
                // Each item starts 0.05 seconds after the previous one, following a 0.15 second
                // delay, so item 2 begins at 0.25 seconds.
                it.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 0.3f, 5f, Mathf2.Unlerp(0f, 1.5f, TimeSinceActivation - i*0.05f-0.15f));
            }

            animFinished = !animStarting;
        }

        // Raycasts are blocked only while active, and the camera manager is told the menu is
        // opaque on every frame its alpha is at least 0.96.
        CanvasGroup cg = GetComponent<CanvasGroup>();
        cg.alpha = Easing.PowerOut(0, 1, 2, acty);
        cg.blocksRaycasts = IsActive;
        if (IsActive && cg.alpha >= 0.96f) {
            Scene.Instance.CameraManager.NotifyOpaqueUI(this, true);
        }
        if (!IsActive && acty <= 0f) {
            gameObject.SetActive(false);
        }

        if (GP_LoadSpinner != null) {
            bool loading = Game.Persistence.IsLoadingOrLoggingIn;
            GP_LoadSpinner.gameObject.SetActive(loading);
            if (loading) {
                GP_LoadSpinner.localRotation = Quaternion.AngleAxis((0.5f - 0.5f*Mathf.Cos(Time.time%1*Mathf.PI))*-180, Vector3.forward);
            }
        }
        // The first colour shows when signed out or when cloud save is on; the second shows only
        // when signed in with cloud save off.
        if (GP_CloudBtn != null) {
            GP_CloudBtn.color = (!GPGames.Instance.LoggedIn || Game.Persistence.EnableCloudSave) ? 
                new Color32(122, 155, 0, 255) :
                new Color32(155, 38, 0, 255);
        }
    }
    
    #endregion
    
    
    #region Actions
    
    /// <summary>
    /// Refreshes the labels before forwarding the result.
    /// </summary>
    void TryLogin (System.Action<bool> callback) {
        GPGames.Instance.Login(false, (bool result) => {
            UpdateGPState();

            if (callback != null) {
                callback(result);
            }
        });
    }
    public void ToggleGPGames () {
        if (GPGames.Instance.LoggedIn) {
            GPGames.Instance.Logout();
        } else {
            GPGames.Instance.Login(false, null);
        }

        UpdateGPState();
    }
    /// <summary>
    /// When signed out, a login is attempted and this method runs again only if it succeeded; a
    /// failed login ends the request.
    /// </summary>
    public void OpenCloudSaves () {
        if (GPGames.Instance.LoggedIn) {
            GPGames.Instance.EnableCloudSave();
        } else {
            TryLogin((bool result) => {
                if (result) {
                    OpenCloudSaves();
                }
            });
        }
    }
    public void OpenAchievements () {
        if (GPGames.Instance.LoggedIn) {
            GPGames.Instance.ShowAchievementsUI();
        } else {
            TryLogin((bool result) => {
                if (result) {
                    OpenAchievements();
                }
            });
        }
    }
    public void OpenSettings () {
        if (SettingsUI != null) {
            SettingsUI.gameObject.SetActive(true);
        }
    }
    public void OpenMore () {
        MoreGamesTask.Begin(null);
    }
    /// <summary>
    /// CompleteCount is incremented whatever result the task reports.
    /// </summary>
    public void OpenReview () {
        ReviewTask.Begin((bool result) => {
            ReviewTask.CompleteCount ++;
        });
    }

    public void OpenFacebook () {
        OpenFacebook("menu");
    }
    public void OpenTwitter () {
        OpenTwitter("menu");
    }
    public void OpenAlveLin () {
        OpenAlveLin("menu");
    }

    public void FactoryReset () {
        Game.FactoryResetGame();
    }
    public void Quit () {
        Application.Quit();
    }
    
    public void MinimiseOrQuit () {
        if (!TryMinimise()) {
            Quit();
        }
    }
    /// <summary>
    /// Asks the current Android activity to move to the back. Any exception from the Java bridge is
    /// swallowed and reported as false, so MinimiseOrQuit falls back to quitting.
    /// </summary>
    public bool TryMinimise () {
        Debug2.Log("Attempting minimise");
        try {
            AndroidJavaClass java_class = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject androidObject = java_class.GetStatic<AndroidJavaObject>("currentActivity");
            androidObject.Call<bool> ("moveTaskToBack", true);
            return true;
        } catch {

        }
        return false;
    }

    #endregion
    
    
    #region Social
    

    /// <summary>
    /// Each social method opens a fixed page and logs a "url" analytics event with its type and the
    /// caller's source; the parameterless versions pass "menu".
    /// </summary>
    public static void OpenFacebook (string source) {
        Application.OpenURL("https://www.facebook.com/examplestudio");
        Analytics.CustomEvent("url", new Dictionary<string, object> {
            { "type", "facebook" },
            { "source", source }
        });
    }

    public static void OpenTwitter (string source) {
        Application.OpenURL("https://twitter.com/examplestudio");
        Analytics.CustomEvent("url", new Dictionary<string, object> {
            { "type", "twitter" },
            { "source", source }
        });
    }

    public static void OpenAlveLin (string source) {
        Application.OpenURL("https://studio.example/");
        Analytics.CustomEvent("url", new Dictionary<string, object> {
            { "type", "sjs" },
            { "source", source }
        });
    }

    #endregion
}
