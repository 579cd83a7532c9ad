/*
 * Builds the scene's whole GUI in code and later connects it to game objects made elsewhere.
 * BuildUI creates the root Canvas, then the dialogs, the game page, a foreground layer, the four
 * tabs and the menu. It then raises the dialogs to the top, adds the white intro fade, hands pages
 * and dialogs to GUIManagerTE and adds an EventSystem. WireUI must run after BuildUI: it gives the
 * canvas its camera, passes the game, tasks, item lists, mission manager and a DialogManager to
 * the built components, and lifts the fade back to the top. The builders share state through
 * static fields, so their order matters: dialogs come before the pages that take them, tab buttons
 * before the tabs that add their listeners, and the tower shop before the command hub.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The GUI of the scene: the root Canvas with its GUIManagerTE, the game page (UIGame with its HUD and widgets), the
// main menu with its settings panel, the four bottom tabs (tower shop, upgrades, command hub, in-app shop) with
// their row templates, and the dialogs; then the EventSystem.
//
// Screen layout (1080 x 1920, y from the bottom), no tab open: resource bar 1750-1920, stage bar (TopBar) 1550-1750,
// the game's visible area (GameView, UICameraBounds) 360-1550, the widget row 180-360, the tab buttons 0-180.
// A tab covers 0-1300; the game page then shrinks to 1300-1920 and its tab buttons ride on top of the tab.
public static partial class SceneBuilder
{
    /// <summary>
    /// Height of every tab page in reference pixels. TabPage sets a tab's top offset to TabHeight -
    /// 1920 = -620, so the tab covers 0-1300 of the 1920-high screen. List heights below derive
    /// from it: TabHeight - 90 under a header, TabHeight - 360 under the command hub's stats and
    /// sub-tab buttons.
    /// </summary>
    const float TabHeight = 1300;

    /// <summary>
    /// Anchor points for Pin: the middle of the parent's top edge and the middle of its bottom
    /// edge.
    /// </summary>
    static readonly Vector2 TopCentre = new Vector2(0.5f, 1f);
    static readonly Vector2 BottomCentre = new Vector2(0.5f, 0f);
    /// <summary>
    /// Fully transparent. An image in this colour made with raycastTarget on, such as a dialog's
    /// dim or the settings dim, still catches touches.
    /// </summary>
    static readonly Color Clear = new Color(0, 0, 0, 0);
    /// <summary>
    /// Slightly see-through dark fill shared by the resource, stage, widget and tab bars;
    /// PanelColour is the opaque fill of tab pages, menu panels and dialog boxes.
    /// </summary>
    static readonly Color BarColour = new Color(0.1f, 0.12f, 0.15f, 0.9f);
    static readonly Color PanelColour = new Color(0.18f, 0.2f, 0.24f, 1f);

    /// <summary>
    /// Set in BuildUI and read again in WireUI. missionsUI and the dlg* fields are kept the same
    /// way, so builders that run later can hand them to the components they create.
    /// </summary>
    static GUIManagerTE guiManager;
    static Image whiteIntro;
    static UIMissions missionsUI;
    static UIRewardOverlay rewardOverlay;
    /// <summary>
    /// Dialog&lt;T&gt; adds every dialog it makes to this list. BuildUI moves the dialogs to the
    /// top of the canvas in list order and gives them to the GUI manager as an array.
    /// </summary>
    static List<DialogBox> dialogList;

    static DLG_MessageBox dlgNotRecommended;
    static DLG_MessageBox dlgCode;
    static DLG_MessageBox dlgCodeFailed;
    static DLG_MessageBox dlgRestoreFailed;
    static DLG_FailedRecreate dlgFailedRecreate;
    static DLG_Confirm dlgConfirmRecreate;
    static DLG_Confirm dlgGetMoreCoins;

    static partial void BuildUI()
    {
        // The list must exist before BuildDialogs, because Dialog<T> adds to it.
        dialogList = new List<DialogBox>();

        // The root node, anchored (0,0)-(1,1) with zero offsets so that it fills its space; every
        // page, tab and dialog in this file is a child of it.
        canvas = UINode("Canvas", null, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        var rootCanvas = canvas.gameObject.AddComponent<Canvas>();
        // Screen-space-camera rendering draws the UI 10 units in front of a camera; that camera,
        // uiCamera, is set only in WireUI.
        rootCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        rootCanvas.planeDistance = 10;
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        var scaler = canvas.gameObject.AddComponent<CanvasScaler>();
        // With scale-with-screen-size and a 1080 x 1920 reference, every size and position in this
        // file is in reference pixels and is scaled to the real screen.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1080, 1920);
        guiManager = canvas.gameObject.AddComponent<GUIManagerTE>();

        // Built before the dialogs and rows, since every tower row and offer card stores this
        // overlay as its RewardOverlayPrefab.
        rewardOverlay = BuildRewardOverlay();

        // Dialogs first: the pages point at them. They are placed above the pages below.
        BuildDialogs();

        // Must follow BuildDialogs, since UIGame takes dlgCode. It must precede the tab builders,
        // which read gameUI and add listeners to the tab buttons it makes.
        BuildGamePage();
        // A full-size node created right after UIGame, so it draws over the game page and under
        // the tabs built next.
        var foreground = UIFill("GameForeground", canvas);
        gameUI.GameRTForeground = foreground;

        // Order matters: BuildTowerShop sets towerShop before BuildCommandHub hands it to UIStats
        // and to its tower row template. BuildMenu comes after the tabs, so the menu draws above
        // them.
        BuildTowerShop();
        BuildUpgrades();
        BuildCommandHub();
        BuildInAppShop();
        BuildMenu();

        // Canvas children bottom to top: UIGame, its foreground, the tabs, UIMenu, then the dialogs.
        foreach (var d in dialogList)
            d.transform.SetSiblingIndex(canvas.childCount - 1);

        // The loop above moved each dialog to the last index in turn, leaving the dialogs in build
        // order with the last built on top. WhiteIntro is created after that, so it lies over the
        // dialogs; it is opaque white and takes no touches.
        whiteIntro = Picture("WhiteIntro", UIFill("WhiteIntro", canvas), Color.white, false);

        guiManager.Entry = gameUI;
        guiManager.Menu = menuUI;
        // mixer is read at this moment; a value set later does not reach the manager.
        guiManager.Mixer = mixer;
        guiManager.Scaler = scaler;
        guiManager.WhiteIntro = whiteIntro;
        // ToArray copies the list, so a dialog added after this point would not reach the manager.
        guiManager.Dialogs = dialogList.ToArray();

        // Clicks found by the canvas's GraphicRaycaster are delivered only when an EventSystem
        // exists; it is made as a separate root object.
        Node<EventSystem>("EventSystem", null);
    }

    /// <summary>
    /// Connects the built UI to objects outside it. It reads canvas, gameUI, menuUI and whiteIntro,
    /// which BuildUI assigns, so it must run after BuildUI.
    /// </summary>
    static partial void WireUI()
    {
        // The canvas has had no camera until now; in ScreenSpaceCamera mode it renders through
        // uiCamera from here on.
        canvas.GetComponent<Canvas>().worldCamera = uiCamera;

        gameUI.Game = game;
        menuUI.Game = game;
        menuUI.MoreGamesTask = moreTask;
        menuUI.ReviewTask = reviewTask;
        towerShop.AdTask = adTask;
        // A null item list is replaced by an empty array, so both shops always receive an array
        // rather than null.
        upgrades.Items = upgradeItems != null ? upgradeItems : new Item_IAP[0];
        inAppShop.Items = inAppItems != null ? inAppItems : new Item_IAP[0];
        missionsUI.Missions = missionManager;

        // The tutorial's DialogManager is preferred. Without a tutorial, or when its Dialog is
        // null, the first DialogManager under the canvas is used, inactive objects included (the
        // true argument). If neither exists, rankUI gets null.
        DialogManager dialog = tutorial != null ? tutorial.Dialog : null;
        if (dialog == null)
            dialog = canvas.GetComponentInChildren<DialogManager>(true);
        rankUI.Dialog = dialog;

        // The intro fade lies over everything, the overlay's layers included.
        whiteIntro.transform.SetSiblingIndex(canvas.childCount - 1);
    }

    // ---- the game page ----

    static void BuildGamePage()
    {
        // Fills the canvas; its children use the reference coordinates given in the header
        // comment.
        var page = UIFill("UIGame", canvas);
        gameUI = page.gameObject.AddComponent<UIGame>();
        // dlgCode already exists because BuildDialogs ran first.
        gameUI.DLG_CodeDialog = dlgCode;

        // Room for the banner ad: the page's top edge moves down, and a backing fills the gap above it.
        var buffer = page.gameObject.AddComponent<UIAdBufferSpace>();
        // Anchored to the page's top edge with offsets from 0 to 300, the backing is a 300-pixel
        // black strip just above the page's rect. It starts hidden.
        buffer.BufferBacking = Picture("BufferBacking", UINode("BufferBacking", page, new Vector2(0, 1), new Vector2(1, 1),
            Vector2.zero, new Vector2(0, 300)), Color.black, false);
        buffer.BufferBacking.gameObject.SetActive(false);

        // The visible area of the game (the main camera's viewport), with the vignette over it.
        var view = UINode("GameView", page, Vector2.zero, Vector2.one, new Vector2(0, 360), new Vector2(0, -370));
        // With offsets 360 and -370, the view spans 360 to 1550 (1920 - 370), between the widget
        // row and the stage bar. UICameraBounds gets the full canvas rect as FullRT.
        cameraBounds = view.gameObject.AddComponent<UICameraBounds>();
        cameraBounds.FullRT = canvas;
        // The vignette fills the view, 30% black, and takes no touches.
        vignette = Picture("Vignette", UIFill("Vignette", view), new Color(0, 0, 0, 0.3f), false).gameObject;

        // IMG_Dim covers the whole page; it is transparent and not a raycast target when built.
        gameUI.IMG_Dim = Picture("IMG_Dim", UIFill("IMG_Dim", page), Clear, false);
        // Anchored to the page's bottom edge with offsets from -2000 to 0, BlackGuard is a
        // 2000-pixel black strip hanging below the page, outside its rect.
        gameUI.BlackGuard = Picture("BlackGuard", UINode("BlackGuard", page, Vector2.zero, new Vector2(1, 0),
            new Vector2(0, -2000), Vector2.zero), Color.black, false).rectTransform;

        // Drawn in call order, so where they overlap, the children of a later builder lie above
        // those of an earlier one.
        BuildResourceBar(page);
        BuildTopBar(page);
        BuildWidgets(page);
        BuildTabButtons(page);
    }

    static void BuildResourceBar(RectTransform page)
    {
        // Top-edge anchors with offsets -170 to 0 make the bar span 1750-1920.
        Picture("ResourceBar", UINode("ResourceBar", page, new Vector2(0, 1), Vector2.one, new Vector2(0, -170), Vector2.zero),
            BarColour, true);

        // The rank badge.
        var rank = Pin(UINode("Rank", page, 0, 0, 110, 110), TopCentre, -465, -85);
        // The badge is pinned 85 below the top edge, half of the 170-pixel bar, so the 110-pixel
        // badge is centred in the bar's height, 465 left of the middle.
        rankUI = rank.gameObject.AddComponent<UIRank>();
        rankUI.IMG_RankImage = Picture("IMG_RankImage", UIFill("IMG_RankImage", rank), Color.white, false);
        rankUI.IMG_RankPulse = Picture("IMG_RankPulse", UIFill("IMG_RankPulse", rank), Clear, false);
        rankUI.ChargeParticles = Node<ParticleSystem>("ChargeParticles", rank);
        // RankSprites gets four entries, each of them blankSprite.
        rankUI.RankSprites = new[] { blankSprite, blankSprite, blankSprite, blankSprite };

        // Each text is made at the origin and then pinned. Biomass sits at -55, its increment and
        // bonus beneath at -120, and coins level with biomass, 120 right of the middle.
        gameUI.TXT_BioMass = Label("TXT_BioMass", page, "", 0, 0, 300, 60);
        Pin(gameUI.TXT_BioMass.rectTransform, TopCentre, -250, -55);
        gameUI.TXT_BioMass.color = Color.white;
        gameUI.TXT_BioMassInc = Label("TXT_BioMassInc", page, "", 0, 0, 300, 50);
        Pin(gameUI.TXT_BioMassInc.rectTransform, TopCentre, -250, -120);
        gameUI.TXT_BioMassBonus = Label("TXT_BioMassBonus", page, "", 0, 0, 120, 50);
        Pin(gameUI.TXT_BioMassBonus.rectTransform, TopCentre, -40, -120);
        gameUI.TXT_Coins = Label("TXT_Coins", page, "", 0, 0, 220, 60);
        Pin(gameUI.TXT_Coins.rectTransform, TopCentre, 120, -55);

        gameUI.IMG_LoadSpinner = Img("IMG_LoadSpinner", page, 0, 0, 50, 50, Clear, false);
        Pin(gameUI.IMG_LoadSpinner.rectTransform, TopCentre, 260, -120);
        // The handler is the method group gameUI.EnableCloudSave; gameUI is already set, so the
        // delegate can bind now.
        gameUI.BTN_CloudSave = MakeButton("BTN_CloudSave", page, "Cloud", 0, 0, 110, 110, gameUI.EnableCloudSave);
        Pin((RectTransform)gameUI.BTN_CloudSave.transform, TopCentre, 330, -85);
        // A lambda rather than the method group menuUI.NavigateToSelf. menuUI is still null here
        // (BuildMenu runs later), and making a delegate from an instance method on null would
        // throw. The lambda reads menuUI only when clicked.
        var menuButton = MakeButton("BTN_Menu", page, "Menu", 0, 0, 120, 110, () => menuUI.NavigateToSelf());
        Pin((RectTransform)menuButton.transform, TopCentre, 470, -85);
    }

    static void BuildTopBar(RectTransform page)
    {
        // Top-edge anchors with offsets -370 to -170 make the stage bar span 1550-1750, just under
        // the resource bar.
        var bar = UINode("TopBar", page, new Vector2(0, 1), Vector2.one, new Vector2(0, -370), new Vector2(0, -170));
        Picture("TopBar", bar, BarColour, true);
        gameUI.TopBar = bar;

        // A 560 x 90 holder centred 45 above the bar's middle, so the stage name takes the upper
        // half of the 200-pixel bar.
        var stageName = UINode("StageName", bar, 0, 45, 560, 90);
        gameUI.TXT_StageName = Label("TXT_StageName", stageName, "", 0, 0, 560, 90);

        // Previous and next sit 440 either side of the name, in the upper half; DeltaStage
        // receives -1 or +1.
        gameUI.BTN_StagePrev = MakeButton("BTN_StagePrev", bar, "<", -440, 45, 160, 90, () => gameUI.DeltaStage(-1));
        gameUI.BTN_StageNext = MakeButton("BTN_StageNext", bar, ">", 440, 45, 160, 90, () => gameUI.DeltaStage(1));

        // Stage 1..4; each press is also a digit of the secret codes.
        gameUI.BTN_StageButtons = new Button[4];
        // x runs -330, -110, 110, 330: buttons 200 wide, 220 apart, in the bar's lower half at y
        // -50.
        for (int i = 0; i < 4; i++)
        {
            // The closure needs copies of i. A C# for loop shares one i, so a lambda reading i
            // directly would see 4 on every button. Button 1 gets stageId 0 and digit '1'; button
            // 4 gets stageId 3 and digit '4'.
            int stageId = i;
            char digit = (char)('1' + i);
            float x = -330 + 220 * i;
            gameUI.BTN_StageButtons[i] = MakeButton("BTN_Stage" + (i + 1), bar, (i + 1).ToString(), x, -50, 200, 80, () =>
            {
                // SetStage receives the zero-based index, while NotifyKonami receives the button's
                // printed digit as a char.
                gameUI.SetStage(stageId);
                gameUI.NotifyKonami(digit);
            });
        }
    }

    static void BuildWidgets(RectTransform page)
    {
        // Bottom-edge anchors with offsets 180-360 place the widget row between the tab buttons
        // and the game view.
        Picture("WidgetBar", UINode("WidgetBar", page, Vector2.zero, new Vector2(1, 0), new Vector2(0, 180), new Vector2(0, 360)),
            BarColour, true);

        // The artillery bar: fills with merges, then its button drops the asteroids.
        var artillery = Pin(UINode("ArtilleryBar", page, 0, 0, 300, 160), BottomCentre, -390, 270);
        // The four widgets are pinned to the bottom centre at y 270, the middle of the 180-360
        // row, at x -390, -80, 200 and 435.
        artilleryBar = artillery.gameObject.AddComponent<UIArtilleryBar>();
        artilleryBar.GameUI = gameUI;
        var track = Picture("Track", UINode("Track", artillery, 0, 50, 280, 40), new Color(0, 0, 0, 0.5f), false);
        // The fill is anchored inside the track from its left edge to 1% of its width, with zero
        // offsets, so it starts as a sliver.
        var fill = UINode("Fill", track.transform, Vector2.zero, new Vector2(0.01f, 1), Vector2.zero, Vector2.zero);
        artilleryBar.FillRect = fill;
        artilleryBar.FillColour = Picture("Fill", fill, new Color(1f, 0.5f, 0.1f, 1f), false);
        // The button's bottom edge rests at offset 0 and drops 32 px while it can be pressed (UIArtilleryBar.Update).
        var invoke = UINode("BTN_Invoke", artillery, new Vector2(0, 0.2f), new Vector2(1, 0.6f),
            new Vector2(10, 0), new Vector2(-10, 0));
        // The button is built by hand, not with MakeButton, on a node spanning 20%-60% of the
        // widget's height, inset 10 on each side. It starts not interactable.
        artilleryBar.BTN_Invoke = invoke.gameObject.AddComponent<Button>();
        artilleryBar.BTN_Invoke.targetGraphic = Picture("BTN_Invoke", invoke, Color.white, true);
        artilleryBar.BTN_Invoke.interactable = false;
        artilleryBar.BTN_Invoke.onClick.AddListener(artilleryBar.Invoke);
        artilleryBar.TXT_Invoke = FillLabel("Text", invoke, "Strike");
        // The pulse image fills the button; it is transparent and not a raycast target.
        artilleryBar.IMG_Pulse = Picture("IMG_Pulse", UIFill("IMG_Pulse", artilleryBar.BTN_Invoke.transform), Clear, false);

        // The drop-pod progress: a rocket along a track as the next pod nears.
        var pod = Pin(UINode("DropPodProgress", page, 0, 0, 300, 160), BottomCentre, -80, 270);
        pod.gameObject.AddComponent<CanvasGroup>();
        var progress = pod.gameObject.AddComponent<UIDropPodPorgress>();
        progress.GameUI = gameUI;
        Label("Text", pod, "Next pod", 0, 50, 280, 50);
        // The Track component goes on a 260 x 20 node placed 20 below the widget's centre.
        var podTrack = Node<Track>("Track", UINode("PodTrack", pod, 0, -20, 260, 20));
        // One node starting at x -120, heading right for 240, ends at x 120, inside the 260-wide
        // track. The rocket is placed at that start point, (-120, -20) in widget space.
        podTrack.nodes.Add(new Track.Node { Position = new Vector2(-120, 0), Direction = new Vector2(1, 0), Distance = 240 });
        progress.Track = podTrack;
        progress.Rocket = Picture("Rocket", UINode("Rocket", pod, -120, -20, 50, 50), Color.white, false);
        // FullGraphic fills the widget; it is transparent and takes no touches.
        progress.FullGraphic = Picture("Full", UIFill("Full", pod), Clear, false);
        gameUI.DropPodProgress = progress;

        // The black-hole panel (shown near stage 4): its level and the recreate button.
        var hole = Pin(UINode("BlackHole", page, 0, 0, 240, 160), BottomCentre, 200, 270);
        var blackHole = hole.gameObject.AddComponent<UIBlackHole>();
        // The level text and the recreate button live under Contents, a full-size child of the
        // panel.
        var contents = UIFill("Contents", hole);
        blackHole.Contents = contents;
        blackHole.TXT_Level = Label("TXT_Level", contents, "Level: 0", 0, 45, 220, 50);
        blackHole.BTN_Recreate = MakeButton("BTN_Recreate", contents, "Recreate", 0, -35, 220, 70, blackHole.Recreate);
        // Both recreate dialogs already exist, because BuildDialogs ran before the game page.
        blackHole.DLG_FailRecreate = dlgFailedRecreate;
        blackHole.DLG_ConfirmRecreate = dlgConfirmRecreate;

        // Daily coins: amount, hours to midnight and a fill bar.
        var coins = Pin(UINode("CoinPerDay", page, 0, 0, 210, 160), BottomCentre, 435, 270);
        var coinPerDay = coins.gameObject.AddComponent<UICoinPerDay>();
        coinPerDay.GameUI = gameUI;
        // The timer node fills the widget; the progress bar, amount and hours are stacked at y 45,
        // -5 and -55.
        var timer = UIFill("CoinTimer", coins);
        coinPerDay.CoinTimer = timer;
        coinPerDay.Progress = Picture("Progress", UINode("Progress", timer, 0, 45, 180, 30), Color.yellow, false);
        // The Filled type lets the image show only a fraction of itself through its fillAmount.
        coinPerDay.Progress.type = Image.Type.Filled;
        coinPerDay.Amount = Label("Amount", timer, "", 0, -5, 190, 50);
        coinPerDay.Timer = Label("Timer", timer, "", 0, -55, 190, 40);
    }

    static void BuildTabButtons(RectTransform page)
    {
        // The bottom strip, 0-180, behind the tab buttons.
        Picture("TabBar", UINode("TabBar", page, Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 180)),
            BarColour, true);

        // Tab buttons sit at x -432, -216, 0 and 216, with Close at 432, all 90 up, the strip's
        // middle. Each tab builder adds its button's click listener later.
        storeButton = TabButton("BTN_Store", page, "Turrets", -432);
        upgradesButton = TabButton("BTN_Upgrades", page, "Upgrades", -216);
        commandHubButton = TabButton("BTN_CommandHub", page, "Command", 0);
        inAppButton = TabButton("BTN_InApp", page, "Shop", 216);
        // gameUI.CloseTab can bind now, since gameUI is set.
        tabCloseButton = MakeButton("BTN_TabClose", page, "Close", 0, 0, 200, 150, gameUI.CloseTab);
        Pin((RectTransform)tabCloseButton.transform, BottomCentre, 432, 90);
        gameUI.BTN_TabClose = tabCloseButton;
    }

    /// <summary>
    /// Makes a 200 x 150 button with no handler and pins it to the bottom centre at (x, 90).
    /// </summary>
    static Button TabButton(string name, RectTransform page, string label, float x)
    {
        var button = MakeButton(name, page, label, 0, 0, 200, 150, null);
        Pin((RectTransform)button.transform, BottomCentre, x, 90);
        return button;
    }

    // The dot on a tab's button that tells of something new in the tab.
    static Image NotificationDot(Transform button)
    {
        // A 40 x 40 dot at (75, 50) from the centre of the 200 x 150 button, so near its upper
        // right; hidden at start.
        var dot = Picture("ICO_Notification", UINode("ICO_Notification", button, 75, 50, 40, 40), Color.red, false);
        dot.gameObject.AddComponent<UINotificationIcon>();
        dot.gameObject.SetActive(false);
        return dot;
    }

    // ---- the tabs ----

    // A tab page: covers the bottom of the screen up to TabHeight, with a title; the game page shrinks above it.
    static RectTransform TabPage(string name, string title)
    {
        // The anchors fill the canvas, and the top offset TabHeight - 1920 = -620 pulls the top
        // edge down, so the tab spans 0 to 1300 from the bottom.
        var tab = UINode(name, canvas, Vector2.zero, Vector2.one, Vector2.zero, new Vector2(0, TabHeight - 1920));
        // An opaque raycast panel, so touches on the tab do not reach the game page beneath it.
        Picture(name, tab, PanelColour, true);
        // A 90-high header strip at the tab's top holds the title.
        Label("TXT_Title", TopBand("Header", tab, 0, 90), title, 0, 0, 1000, 90);
        return tab;
    }

    // A vertical list under a tab's header, its first child a fixed header line (the rows go after it).
    static RectTransform ListParent(Transform parent, float top, float height, string header, out VerticalLayoutGroup layout)
    {
        // The list is a band `top` below the parent's top edge and `height` tall.
        var list = TopBand("List", parent, top, height);
        layout = list.gameObject.AddComponent<VerticalLayoutGroup>();
        // The header line is created first, making it child 0; templates and rows follow it.
        var line = ListRow("TXT_Header", list, 50);
        var text = line.gameObject.AddComponent<Text>();
        text.text = header;
        text.raycastTarget = false;
        return list;
    }

    static void BuildTowerShop()
    {
        // Uses storeButton from BuildTabButtons, plus dlgGetMoreCoins and rewardOverlay from
        // earlier steps.
        var tab = TabPage("TowerShop", "Turrets");
        towerShop = tab.gameObject.AddComponent<UISTowers>();
        towerShop.ICO_Notification = NotificationDot(storeButton.transform);
        towerShop.DLG_GetMoreCoins = dlgGetMoreCoins;

        VerticalLayoutGroup layout;
        // The list runs from 90 to 1300 below the tab's top, the whole tab under its header.
        var list = ListParent(tab, 90, TabHeight - 90, "Build turrets with biomass or coins", out layout);
        towerShop.ItemListParent = list;
        // storeGrid keeps the layout component, whereas upgradesGrid keeps the list's rect.
        storeGrid = layout;

        // The row template is the list's child 1, so that with one row shown the row is child 2 (the tutorial's
        // StoreGrid.GetChild(2)) and its child 1 is its biomass buy button.
        towerShop.ItemPrefab = TowerRow("Row", list, true);
        // Pressing the Turrets button opens this tab through gameUI.NavigateToTab.
        storeButton.onClick.AddListener(() => gameUI.NavigateToTab(towerShop));
    }

    // A tower row (UISTowers_Item), 1080 x 95: buyable in the shop; 75 high and without buy buttons in the command hub.
    static UISTowers_Item TowerRow(string name, Transform list, bool buyable)
    {
        // Shop rows are 95 high and have buy buttons; command hub rows are 75 high and have none.
        float height = buyable ? 95 : 75;
        var row = ListRow(name, list, height);
        Picture(name, row, new Color(1, 1, 1, 0.05f), false);
        var item = row.gameObject.AddComponent<UISTowers_Item>();
        item.Shop = towerShop;
        item.RewardOverlayPrefab = rewardOverlay;
        // Each row template gets a new material of its own, using the UI/Default shader found by
        // name.
        item.GoldUIMaterial = new Material(Shader.Find("UI/Default"));

        // x offsets are from the row's centre, so the icon at -490 sits near the left end of the
        // 1080-wide row. The row's background is on the row itself and the icon is created first,
        // which makes the icon child 0 and BTN_BuyBio child 1, as the tutorial path relies on.
        item.Icon = Picture("Icon", UINode("Icon", row, -490, 0, 70, 70), Color.white, false);
        if (buyable)
        {
            // The buy buttons call the row's own BuyBio and BuyCoin.
            item.BTN_BuyBio = MakeButton("BTN_BuyBio", row, "", 125, 0, 170, 80, item.BuyBio);
            item.BTN_BuyCoin = MakeButton("BTN_BuyCoin", row, "", 305, 0, 170, 80, item.BuyCoin);
        }
        // The gold toggle appears in both kinds of row.
        item.BTN_GoldToggle = MakeButton("BTN_GoldToggle", row, "Gold", 465, 0, 130, 66, item.ToggleGolden);
        item.TXT_Title = Label("TXT_Title", row, "", -345, 18, 190, 36);
        item.TXT_Description = Label("TXT_Description", row, "", -345, -18, 190, 36);
        item.TXT_PurchasedCount = Label("TXT_PurchasedCount", row, "", -170, 18, 150, 36);
        item.TXT_BuildCount = Label("TXT_BuildCount", row, "", -170, -18, 150, 36);
        // A small yellow marker at the icon's top; hidden at start.
        item.GoldenMarker = Img("GoldenMarker", row, -490, 28, 24, 24, Color.yellow, false).rectTransform;
        item.GoldenMarker.gameObject.SetActive(false);
        if (buyable)
        {
            // The last child: a reward overlay goes just before it.
            item.Notification = Picture("Notification", UINode("Notification", row, -450, 32, 20, 20), Color.red, false);
            item.Notification.gameObject.SetActive(false);
        }
        // The template is left inactive, like every template in this file.
        row.gameObject.SetActive(false);
        return item;
    }

    static void BuildUpgrades()
    {
        var tab = TabPage("Upgrades", "Upgrades");
        upgrades = tab.gameObject.AddComponent<UIShop>();
        upgrades.ICO_Notification = NotificationDot(upgradesButton.transform);
        upgrades.DLG_NotRecommended = dlgNotRecommended;

        VerticalLayoutGroup layout;
        var list = ListParent(tab, 90, TabHeight - 90, "Upgrades for biomass, coins and tasks", out layout);
        upgrades.ItemListParent = list;
        // upgradesGrid keeps the list's RectTransform, not its layout component.
        upgradesGrid = list;
        // Cards go at children 1, 2, ... (UIShop.RefreshList); the templates drift to the end.
        upgrades.ItemPrefab = OfferCard("Item", list, false);
        // The premium template differs from the plain one only in its panel tint.
        upgrades.ItemPremiumPrefab = OfferCard("ItemPremium", list, true);
        upgradesButton.onClick.AddListener(() => gameUI.NavigateToTab(upgrades));
    }

    static void BuildInAppShop()
    {
        var tab = TabPage("InAppShop", "Shop");
        inAppShop = tab.gameObject.AddComponent<UISInApp>();
        inAppShop.ICO_Notification = NotificationDot(inAppButton.transform);
        inAppShop.DLG_NotRecommended = dlgNotRecommended;
        inAppShop.DLG_CodeDialog = dlgCode;
        inAppShop.DLG_CodeFailedDialog = dlgCodeFailed;
        inAppShop.DLG_RestoreFailed = dlgRestoreFailed;

        // Promo codes (not on Apple) and restore (Apple only), side by side under the title.
        var code = Pin(UINode("CodePanel", tab, 0, 0, 740, 120), TopCentre, -170, -150);
        // The 120-high code panel is pinned 150 below the top, so it spans 90-210, just under the
        // header; the offers list therefore starts at 210.
        inAppShop.CodePurchasesPanel = code;
        var field = UINode("CodeField", code, -60, 0, 560, 90);
        Picture("CodeField", field, Color.white, true);
        // The InputField goes on the white field image.
        inAppShop.CodeField = field.gameObject.AddComponent<InputField>();
        // Submit calls inAppShop.SubmitCode; inAppShop is already set.
        MakeButton("BTN_Submit", code, "Submit", 300, 0, 140, 90, inAppShop.SubmitCode);

        // The restore panel shares that band, centred 375 right of the middle.
        var restore = Pin(UINode("RestorePanel", tab, 0, 0, 310, 120), TopCentre, 375, -150);
        inAppShop.RestorePurchasesPanel = restore;
        // The button sits beside the panel, not in it: off Apple it answers "Cannot restore purchases on ..." (UISInApp:66).
        Pin((RectTransform)MakeButton("BTN_Restore", tab, "Restore", 0, 0, 290, 100, inAppShop.RestorePurchases).transform, TopCentre, 375, -150);

        VerticalLayoutGroup layout;
        // The offers list starts at 210, below the code and restore band, and takes the rest: 1300
        // - 210 = 1090 high.
        var list = ListParent(tab, 210, TabHeight - 210, "Offers", out layout);
        inAppShop.ItemListParent = list;
        inAppShop.ItemPrefab = OfferCard("Item", list, false);
        inAppShop.ItemPremiumPrefab = OfferCard("ItemPremium", list, true);
        inAppButton.onClick.AddListener(() => gameUI.NavigateToTab(inAppShop));
    }

    // An offer card (UISInApp_Item), 1080 x 95, with exactly two children: the panel (sliding in on an upgrade,
    // holding the prerequisite tag at its left edge) and the buy button (child 1, the tutorial's UpgradesGrid target).
    static UISInApp_Item OfferCard(string name, Transform list, bool premium)
    {
        // The card's children, in order, are Panel (child 0) and BTN_Buy (child 1); every other
        // part goes under one of these.
        var card = ListRow(name, list, 95);
        var item = card.gameObject.AddComponent<UISInApp_Item>();
        item.RewardOverlayPrefab = rewardOverlay;
        // All five currency sprites are blankSprite.
        item.Sprite_AdCurrency = blankSprite;
        item.Sprite_ReviewCurrency = blankSprite;
        item.Sprite_BioCurrency = blankSprite;
        item.Sprite_CoinCurrency = blankSprite;
        item.Sprite_IAPCurrency = blankSprite;

        var panel = UIFill("Panel", card);
        Picture("Panel", panel, premium ? new Color(1f, 0.85f, 0.4f, 0.15f) : new Color(0.8f, 0.8f, 0.8f, 0.1f), false);
        item.PanelTransform = panel;
        item.Icon = Picture("Icon", UINode("Icon", panel, -480, 0, 80, 80), Color.white, false);
        item.TXT_Title = Label("TXT_Title", panel, "", -270, 22, 320, 44);
        item.TXT_Description = Label("TXT_Description", panel, "", -270, -22, 320, 44);
        // Prereq is anchored to the panel's left edge over its full height, with offsetMin.x =
        // -PrereqPanelOffset. That makes it a strip of that width just outside the panel's left
        // side. It starts hidden.
        var prereq = UINode("Prereq", panel, Vector2.zero, new Vector2(0, 1),
            new Vector2(-UISInApp.PrereqPanelOffset, 0), Vector2.zero);
        Picture("Prereq", prereq, new Color(0.4f, 1f, 0.45f, 1f), false);
        item.PrereqTransform = prereq;
        item.TXT_PrereqTitle = Label("TXT_PrereqTitle", prereq, "", 0, 0, UISInApp.PrereqPanelOffset, 95);
        prereq.gameObject.SetActive(false);
        // The glow sits at x 410, the buy button's spot, and starts hidden.
        item.GlowTransform = Img("Glow", panel, 410, 0, 240, 95, new Color(1, 1, 0.6f, 0.5f), false).transform;
        item.GlowTransform.gameObject.SetActive(false);
        // The sale badge and its two texts, hidden at start.
        item.ICO_Sale = Picture("ICO_Sale", UINode("ICO_Sale", panel, 180, 0, 160, 85), new Color(1, 0.3f, 0.3f, 1), false);
        item.ICO_SaleText = Label("ICO_SaleText", item.ICO_Sale.transform, "", 0, 18, 150, 40);
        item.ICO_SaleTimerText = Label("ICO_SaleTimerText", item.ICO_Sale.transform, "", 0, -22, 150, 36);
        item.ICO_Sale.gameObject.SetActive(false);
        item.ICO_Notification = Picture("ICO_Notification", UINode("ICO_Notification", panel, 290, 34, 24, 24), Color.red, false);
        item.ICO_Notification.gameObject.SetActive(false);

        // The buy button is a child of the card, not of the panel, so it stays in place when the
        // panel moves.
        item.BTN_Buy = MakeButton("BTN_Buy", card, "", 410, 0, 220, 80, item.Buy);
        // The price fills the button; UISInApp.UpdateBuyButton moves its left edge aside for the currency icon.
        var label = item.BTN_Buy.GetComponentInChildren<Text>().rectTransform;
        // The label's anchors and offsets are reset so that it fills the whole button.
        label.anchorMin = Vector2.zero;
        label.anchorMax = Vector2.one;
        label.offsetMin = Vector2.zero;
        label.offsetMax = Vector2.zero;
        item.TXT_Buy = label.GetComponent<Text>();
        item.ICO_Buy = Img("ICO_Buy", item.BTN_Buy.transform, 0, 0, 70, 70, Color.white, false);
        // The currency icon is pinned to the button's left middle, 50 in from the edge.
        Pin(item.ICO_Buy.rectTransform, new Vector2(0, 0.5f), 50, 0);
        // At sibling index 0 the icon draws before the label, so the price text lies over it.
        item.ICO_Buy.transform.SetSiblingIndex(0);

        card.gameObject.SetActive(false);
        return item;
    }

    // The "watch an ad for it" overlay put on a row or a card (a prefab, kept under Prefabs): its button sits
    // between a row's texts and its buy buttons, over no other button.
    static UIRewardOverlay BuildRewardOverlay()
    {
        // Made under prefabs rather than the canvas, centred 30 left of its parent's centre at 120
        // x 80.
        var rt = UINode("RewardOverlay", prefabs, -30, 0, 120, 80);
        var overlay = rt.gameObject.AddComponent<UIRewardOverlay>();
        // The 140 x 95 glow is slightly larger than the 120 x 80 overlay.
        var glow = Picture("Glow", UINode("Glow", rt, 0, 0, 140, 95), new Color(1, 1, 0.6f, 0.5f), false);
        overlay.Glow = glow.transform;
        // The overlay's own image is a raycast target and serves as the button's target graphic.
        var image = Picture("RewardOverlay", rt, new Color(0.3f, 0.8f, 1f, 1f), true);
        var button = rt.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        overlay.Icon = Picture("Icon", UINode("Icon", rt, -35, 0, 40, 40), Color.white, false);
        Label("Text", rt, "Free", 20, 0, 80, 70);
        // Clicks go to overlay.Buy.
        button.onClick.AddListener(overlay.Buy);
        return overlay;
    }

    static void BuildCommandHub()
    {
        var tab = TabPage("CommandHub", "Command hub");
        // Needs towerShop from BuildTowerShop: UIStats and the tower row template below both
        // receive it.
        commandHub = tab.gameObject.AddComponent<UIStats>();
        commandHub.TowerShop = towerShop;
        commandHub.ICO_Notification = NotificationDot(commandHubButton.transform);

        // StatItems is sized from this array, so the number of stat rows and the array length
        // match.
        string[] statNames = { "Restarts", "Total merges", "Fastest round" };
        commandHub.StatItems = new UIStatItem[statNames.Length];
        // The stats band runs from 90 to 270 below the tab's top; row i sits 60 * i into it, at 0,
        // 60 and 120.
        var stats = TopBand("Stats", tab, 90, 180);
        for (int i = 0; i < statNames.Length; i++)
        {
            var row = TopBand("Stat" + i, stats, 60 * i, 60);
            Picture("Stat" + i, row, new Color(1, 1, 1, 0.08f), false);
            var stat = row.gameObject.AddComponent<UIStatItem>();
            // The label takes the left half at -250 and the value the right half at 250, each 500
            // wide.
            stat.TXT_Label = Label("TXT_Label", row, statNames[i], -250, 0, 500, 50);
            stat.TXT_Value = Label("TXT_Value", row, "", 250, 0, 500, 50);
            commandHub.StatItems[i] = stat;
        }

        // TabGuard, 1060 x 90 and centred 315 below the top, spans 270-360, between the stats and
        // the sub-tabs. The two 500-wide sub-tab buttons sit on it at -270 and 270.
        commandHub.TabGuard = Picture("TabGuard", Pin(UINode("TabGuard", tab, 0, 0, 1060, 90), TopCentre, 0, -315),
            new Color(1, 1, 1, 0.1f), false);
        commandHub.BTN_TabMissions = MakeButton("BTN_TabMissions", tab, "Missions", 0, 0, 500, 80, commandHub.SetTabMissions);
        Pin((RectTransform)commandHub.BTN_TabMissions.transform, TopCentre, -270, -315);
        commandHub.BTN_TabTowers = MakeButton("BTN_TabTowers", tab, "Turrets", 0, 0, 500, 80, commandHub.SetTabTowers);
        Pin((RectTransform)commandHub.BTN_TabTowers.transform, TopCentre, 270, -315);

        // Missions sub-tab.
        var missions = TopBand("Missions", tab, 360, TabHeight - 360);
        // Assigned before MissionRow, which reads missionsUI, and before WireUI gives it the
        // mission manager. The Missions and Towers sub-tabs both occupy 360 to 1300 below the
        // tab's top, in the same place.
        missionsUI = missions.gameObject.AddComponent<UIMissions>();
        VerticalLayoutGroup layout;
        // The list fills the sub-tab: top 0, height 1300 - 360 = 940.
        var missionList = ListParent(missions, 0, TabHeight - 360, "Missions", out layout);
        missionsUI.ItemListParent = missionList;
        missionsUI.ItemPrefab = MissionRow(missionList);
        commandHub.TabMissions = missionsUI;

        // Turrets sub-tab: every tower type reached so far.
        var towers = TopBand("Towers", tab, 360, TabHeight - 360);
        var towerList = ListParent(towers, 0, TabHeight - 360, "Turrets reached", out layout);
        // TabTowers is the sub-tab's rect itself, not a component.
        commandHub.TabTowers = towers;
        commandHub.ItemListParent = towerList;
        // A non-buyable tower row: 75 high, with no buy buttons and no notification.
        commandHub.ItemPrefab = TowerRow("StatRow", towerList, false);

        commandHubButton.onClick.AddListener(() => gameUI.NavigateToTab(commandHub));
    }

    // A mission row (UIMission_Item), 1080 x 130; its claim button shows once the mission is fulfilled.
    static UIMission_Item MissionRow(RectTransform list)
    {
        var row = ListRow("Mission", list, 130);
        Picture("Mission", row, new Color(1, 1, 1, 0.05f), false);
        var item = row.gameObject.AddComponent<UIMission_Item>();
        item.MissionsUI = missionsUI;
        // ScrollContainer is the list the row sits in.
        item.ScrollContainer = list;
        item.TXT_Title = Label("TXT_Title", row, "", -270, 28, 480, 50);
        item.TXT_Description = Label("TXT_Description", row, "", -270, -28, 480, 60);
        item.TXT_Progress = Label("TXT_Progress", row, "", 110, 0, 200, 60);
        item.RewardIcon = Picture("RewardIcon", UINode("RewardIcon", row, 300, 0, 90, 90), Color.yellow, false);
        item.GlowTransform = Picture("Glow", UINode("Glow", row, 410, 0, 250, 120), new Color(1, 1, 0.6f, 0.5f), false).transform;
        item.GlowTransform.gameObject.SetActive(false);
        item.GlowParticles = Node<ParticleSystem>("GlowParticles", row);
        // The claim button, 220 x 100 at x 410, calls Claim; its label starts as "+1 Coin", and
        // TXT_Buy keeps that Text.
        item.BTN_Buy = MakeButton("BTN_Buy", row, "+1 Coin", 410, 0, 220, 100, item.Claim);
        item.TXT_Buy = item.BTN_Buy.GetComponentInChildren<Text>();
        row.gameObject.SetActive(false);
        return item;
    }

    // ---- the main menu and its settings ----

    static void BuildMenu()
    {
        // Built after the tabs, so the menu page lies above the game page and every tab.
        var page = UIFill("UIMenu", canvas);
        menuUI = page.gameObject.AddComponent<UIMenu>();
        page.gameObject.AddComponent<CanvasGroup>();
        menuUI.GameUI = gameUI;
        // The menu and game pages hold references to each other.
        gameUI.MenuUI = menuUI;

        var sky = UIFill("Sky", page);
        Picture("Sky", sky, new Color(0.2f, 0.3f, 0.5f, 1f), true);
        menuUI.SkyTransform = sky;
        var logo = UINode("Logo", sky, 0, 0, 700, 250);
        Picture("Logo", logo, Color.white, false);
        Label("Text", logo, "Turret Fusion", 0, 0, 700, 250);
        // The logo is the only animated item.
        menuUI.AnimatedItems = new[] { logo };

        // A bottom-anchored panel from 0 to 1300, the same height as a tab.
        var panel = UINode("Panel", page, Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 1300));
        Picture("Panel", panel, PanelColour, true);
        menuUI.PanelTransform = panel;

        // Button y values are measured from the panel's centre, 650 up. The rows sit at 520, 330
        // (the GP panel), 140, -30, -200 and -400.
        MakeButton("BTN_Resume", panel, "Play", -270, 520, 480, 130, () => menuUI.NavigateBack());
        MakeButton("BTN_Settings", panel, "Settings", 270, 520, 480, 130, menuUI.OpenSettings);

        var gp = UINode("GP_Panel", panel, 0, 330, 1040, 220);
        menuUI.GP_Panel = gp;
        menuUI.GP_Login = MakeButton("GP_Login", gp, "Login", -350, 40, 300, 110, menuUI.ToggleGPGames);
        menuUI.GP_LoginTxt = menuUI.GP_Login.GetComponentInChildren<Text>();
        var cloud = MakeButton("BTN_CloudSaves", gp, "Cloud save", 0, 40, 300, 110, menuUI.OpenCloudSaves);
        // The cloud button's target graphic is cast to Image for GP_CloudBtn.
        menuUI.GP_CloudBtn = (Image)cloud.targetGraphic;
        MakeButton("BTN_Achievements", gp, "Achievements", 350, 40, 300, 110, menuUI.OpenAchievements);
        menuUI.GP_Username = Label("GP_Username", gp, "", 0, -70, 600, 60);
        menuUI.GP_LoadSpinner = Img("GP_LoadSpinner", gp, -350, -70, 50, 50, Color.white, false).rectTransform;

        menuUI.BTN_MoreGames = MakeButton("BTN_MoreGames", panel, "More games", -270, 140, 480, 130, menuUI.OpenMore);
        menuUI.BTN_Review = MakeButton("BTN_Review", panel, "Rate us", 270, 140, 480, 130, menuUI.OpenReview);
        MakeButton("BTN_Facebook", panel, "Facebook", -350, -30, 320, 130, menuUI.OpenFacebook);
        MakeButton("BTN_Twitter", panel, "Twitter", 0, -30, 320, 130, menuUI.OpenTwitter);
        MakeButton("BTN_AlveLin", panel, "Studio", 350, -30, 320, 130, menuUI.OpenAlveLin);
        MakeButton("BTN_Minimise", panel, "Minimise", -270, -200, 480, 130, menuUI.MinimiseOrQuit);
        MakeButton("BTN_Quit", panel, "Quit", 270, -200, 480, 130, menuUI.Quit);
        MakeButton("BTN_FactoryReset", panel, "Factory reset", 0, -400, 480, 130, menuUI.FactoryReset);

        BuildSettings(page);
    }

    static void BuildSettings(RectTransform menu)
    {
        // The settings layer fills the menu page and starts hidden; its Close button hides it
        // again by deactivating the root directly.
        var root = UIFill("Settings", menu);
        var settingsUI = root.gameObject.AddComponent<UISettings>();
        menuUI.SettingsUI = settingsUI;
        // A transparent, full-size dim that catches touches behind the settings panel.
        settingsUI.DimPanel = Picture("Dim", UIFill("Dim", root), Clear, true);

        var panel = UINode("Panel", root, 0, 0, 900, 1000);
        Picture("Panel", panel, PanelColour, true);
        settingsUI.Panel = panel;
        Label("TXT_Title", panel, "Settings", 0, 420, 800, 100);

        Label("TXT_Music", panel, "Music", -300, 280, 240, 80);
        // The listeners are added after MakeSlider has set each value to 1, so building fires no
        // volume change.
        settingsUI.SLD_MusicVolume = MakeSlider("SLD_MusicVolume", panel, 120, 280);
        settingsUI.SLD_MusicVolume.onValueChanged.AddListener(settingsUI.MusicVolume_Changed);
        Label("TXT_Sound", panel, "Sound", -300, 160, 240, 80);
        settingsUI.SLD_SoundVolume = MakeSlider("SLD_SoundVolume", panel, 120, 160);
        settingsUI.SLD_SoundVolume.onValueChanged.AddListener(settingsUI.SoundVolume_Changed);

        // The three toggles stack at y 20, -110 and -240 from the panel's centre.
        settingsUI.TGL_ScreenShake = MakeToggle("TGL_ScreenShake", panel, "Screen shake", 20);
        settingsUI.TGL_ScreenShake.onValueChanged.AddListener(settingsUI.ScreenShake_Changed);
        settingsUI.TGL_BannerNotif = MakeToggle("TGL_BannerNotif", panel, "Notifications", -110);
        settingsUI.TGL_BannerNotif.isOn = true; // as Settings starts: opening the panel asks for nothing
        // Added after isOn is set, so setting it above makes no call to Notifications_Changed.
        settingsUI.TGL_BannerNotif.onValueChanged.AddListener(settingsUI.Notifications_Changed);
        settingsUI.TGL_BannerAds = MakeToggle("TGL_BannerAds", panel, "Banner ads (+20% biomass)", -240);
        settingsUI.TGL_BannerAds.onValueChanged.AddListener(settingsUI.BannerAds_Changed);
        // The menu keeps the banner-ads toggle as AdsToggle.
        menuUI.AdsToggle = settingsUI.TGL_BannerAds;

        MakeButton("BTN_Close", panel, "Close", 0, -400, 400, 110, () => root.gameObject.SetActive(false));
        root.gameObject.SetActive(false);
    }

    static Slider MakeSlider(string name, Transform parent, float x, float y)
    {
        // A 500 x 80 slider centred at (x, y) on its parent.
        var rt = UINode(name, parent, x, y, 500, 80);
        var image = Picture(name, rt, new Color(0.5f, 0.5f, 0.5f, 1f), true);
        var slider = rt.gameObject.AddComponent<Slider>();
        slider.targetGraphic = image;
        // The range is 0 to 1, and the slider starts at full.
        slider.minValue = 0;
        slider.maxValue = 1;
        slider.value = 1;
        return slider;
    }

    static Toggle MakeToggle(string name, Transform parent, string label, float y)
    {
        // A 700 x 100 toggle centred at y, with its label across the whole width.
        var rt = UINode(name, parent, 0, y, 700, 100);
        var image = Picture(name, rt, Color.white, true);
        var toggle = rt.gameObject.AddComponent<Toggle>();
        toggle.targetGraphic = image;
        Label("Text", rt, label, 0, 0, 700, 100);
        return toggle;
    }

    // ---- dialogs ----

    static void BuildDialogs()
    {
        // Runs before any page, so each dialog field is set by the time pages and tabs take it.
        // Handlers that use inAppShop are wrapped in lambdas, because the in-app shop is built
        // later.
        messageBox = Dialog<DLG_MessageBox>("DLG_MessageBox", "", "");
        OkButton(messageBox, messageBox.Hide);
        dlgMergeFailed = Dialog<DLG_MessageBox>("DLG_MergeFailed", "Fuse failed", "");
        OkButton(dlgMergeFailed, dlgMergeFailed.Hide);

        dlgCollection = Dialog<DialogBox>("DLG_Collection", "Welcome back", "Your turrets kept fighting while you were away.");
        // The income label sits below the body text, at y -90 in the box.
        Label("TXT_Income", dlgCollection.BoxTransform, "", 0, -90, 800, 80);
        OkButton(dlgCollection, dlgCollection.Hide);
        dlgNoCollection = Dialog<DialogBox>("DLG_NoCollection", "Welcome back",
            "Your turrets could not collect anything while you were away. Upgrade the collection time.");
        OkButton(dlgNoCollection, dlgNoCollection.Hide);
        dlg100Reward = Dialog<DialogBox>("DLG_100Reward", "Milestone",
            "You have reached 100. Well done, Captain!");
        OkButton(dlg100Reward, dlg100Reward.Hide);

        // ConfirmDialog adds OK and Cancel to the dialog.
        dlgCoinPurchase = ConfirmDialog<DLG_Confirm>("DLG_CoinPurchase", "Spend coins?", "Buy this turret with coins?");
        dlgLocalDisabled = ConfirmDialog<DLG_Confirm>("DLG_LocalDisabled", "Local save disabled",
            "This save comes from a newer version of the game, so local saving is off. Save over it with this version?");
        dlgEnableBannerAds = ConfirmDialog<DLG_Confirm>("DLG_EnableBannerAds", "Banner ads",
            "Turn on banner ads to make 20% more biomass?");

        dlgCloudConflict = Dialog<DLG_CloudConflict>("DLG_CloudConflict", "Save conflict", "Which save do you want to keep?");
        // The local and cloud stats sit side by side; below them are three buttons at x -300, 0
        // and 300.
        dlgCloudConflict.LocalStats = Label("LocalStats", dlgCloudConflict.BoxTransform, "", -220, -80, 400, 120);
        dlgCloudConflict.CloudStats = Label("CloudStats", dlgCloudConflict.BoxTransform, "", 220, -80, 400, 120);
        MakeButton("BTN_Local", dlgCloudConflict.BoxTransform, "Local", -300, -250, 260, 110, dlgCloudConflict.ConfirmLocal);
        MakeButton("BTN_Cloud", dlgCloudConflict.BoxTransform, "Cloud", 0, -250, 260, 110, dlgCloudConflict.ConfirmCloud);
        MakeButton("BTN_Cancel", dlgCloudConflict.BoxTransform, "Cancel", 300, -250, 260, 110, dlgCloudConflict.Hide);

        // Its text holds "{{Level}}", filled in each time it shows.
        dlgFailedRecreate = Dialog<DLG_FailedRecreate>("DLG_FailedRecreate", "Not yet",
            "The black hole must reach level {{Level}} before the universe can be recreated.");
        // Dialog<T> always creates TXT_Text in the box, so Find returns the body text; it is
        // renamed TXT_Details only after it has been taken.
        dlgFailedRecreate.TXT_Details = dlgFailedRecreate.BoxTransform.Find("TXT_Text").GetComponent<Text>();
        dlgFailedRecreate.TXT_Details.name = "TXT_Details";
        // Its single OK button calls Confirm, not Hide.
        OkButton(dlgFailedRecreate, dlgFailedRecreate.Confirm);
        dlgConfirmRecreate = ConfirmDialog<DLG_Confirm>("DLG_ConfirmRecreate", "Recreate the universe?",
            "All turrets and biomass are lost; production is faster in the new universe.");

        // Not enough coins: OK opens the in-app shop.
        dlgGetMoreCoins = Dialog<DLG_Confirm>("DLG_GetMoreCoins", "Not enough coins", "Get more coins in the shop?");
        // Built with Dialog rather than ConfirmDialog so that its OK can do more. The lambda reads
        // inAppShop only on click, since the field is still null while the dialogs are built.
        MakeButton("BTN_OK", dlgGetMoreCoins.BoxTransform, "Shop", -220, -250, 380, 110, () =>
        {
            dlgGetMoreCoins.Confirm();
            // Opens the in-app shop only when it is not already active.
            if (!inAppShop.IsActive)
                gameUI.NavigateToTab(inAppShop);
        });
        MakeButton("BTN_Cancel", dlgGetMoreCoins.BoxTransform, "Cancel", 220, -250, 380, 110, dlgGetMoreCoins.Hide);

        // dlgNotRecommended is shared by the upgrades tab and the in-app shop.
        dlgNotRecommended = Dialog<DLG_MessageBox>("DLG_NotRecommended", "Poor value", "");
        OkButton(dlgNotRecommended, dlgNotRecommended.Hide);
        // dlgCode is shared by UIGame and the in-app shop.
        dlgCode = Dialog<DLG_MessageBox>("DLG_CodeDialog", "", "");
        OkButton(dlgCode, dlgCode.Hide);
        dlgCodeFailed = Dialog<DLG_MessageBox>("DLG_CodeFailedDialog", "Invalid code", "");
        MakeButton("BTN_OK", dlgCodeFailed.BoxTransform, "OK", -220, -250, 380, 110, dlgCodeFailed.Hide);
        // A lambda, because inAppShop is not built yet.
        MakeButton("BTN_Twitter", dlgCodeFailed.BoxTransform, "Twitter", 220, -250, 380, 110,
            () => inAppShop.OpenTwitterFailedCode());
        dlgRestoreFailed = Dialog<DLG_MessageBox>("DLG_RestoreFailed", "Restore failed", "");
        OkButton(dlgRestoreFailed, dlgRestoreFailed.Hide);
    }

    // A dialog: full screen, its dim an Image on itself (it takes the touches behind the box), a box with a title
    // and a text, inactive until shown.
    static T Dialog<T>(string name, string title, string text) where T : DialogBox
    {
        // The root fills the canvas, and a transparent raycast image on it catches every touch
        // outside the box.
        var rt = UIFill(name, canvas);
        Picture(name, rt, Clear, true);
        var dialog = rt.gameObject.AddComponent<T>();
        // A centred 900 x 700 box; the buttons added later at y -250 sit near its bottom edge at
        // -350.
        var box = UINode("Box", rt, 0, 0, 900, 700);
        Picture("Box", box, PanelColour, true);
        dialog.BoxTransform = box;
        var titleText = Label("TXT_Title", box, title, 0, 250, 800, 100);
        var bodyText = Label("TXT_Text", box, text, 0, 70, 800, 240);
        // Only a DLG_MessageBox, or a subclass of it, gets references to its title and body texts;
        // other dialogs keep the text given here.
        var messageDialog = dialog as DLG_MessageBox;
        if (messageDialog != null)
        {
            messageDialog.TitleText = titleText;
            messageDialog.TextText = bodyText;
        }
        // Hidden until shown, and listed for BuildUI's reordering and for the GUI manager.
        rt.gameObject.SetActive(false);
        dialogList.Add(dialog);
        return dialog;
    }

    static T ConfirmDialog<T>(string name, string title, string text) where T : DLG_Confirm
    {
        var dialog = Dialog<T>(name, title, text);
        // OK on the left calls Confirm; Cancel on the right calls Hide.
        MakeButton("BTN_OK", dialog.BoxTransform, "OK", -220, -250, 380, 110, dialog.Confirm);
        MakeButton("BTN_Cancel", dialog.BoxTransform, "Cancel", 220, -250, 380, 110, dialog.Hide);
        return dialog;
    }

    static void OkButton(DialogBox dialog, UnityEngine.Events.UnityAction onClick)
    {
        // A single OK button, centred near the bottom of the box.
        MakeButton("BTN_OK", dialog.BoxTransform, "OK", 0, -250, 400, 110, onClick);
    }

    // ---- layout helpers ----

    // A blank image of a size, its centre at (x, y) from the parent's centre.
    static Image Img(string name, Transform parent, float x, float y, float width, float height, Color color, bool raycastTarget)
    {
        return Picture(name, UINode(name, parent, x, y, width, height), color, raycastTarget);
    }

    // A label filling its parent.
    static Text FillLabel(string name, Transform parent, string text)
    {
        var label = UIFill(name, parent).gameObject.AddComponent<Text>();
        label.text = text;
        // Not a raycast target, so clicks pass through to the button beneath.
        label.raycastTarget = false;
        return label;
    }

    // Moves a centre-anchored rect of its size to (x, y) from an anchor point of its parent.
    static RectTransform Pin(RectTransform rt, Vector2 anchor, float x, float y)
    {
        // The size is read before the anchors change and written back, so the rect keeps its width
        // and height; the position is then measured from the single anchor point. Example: the 110
        // x 110 rank badge with TopCentre, -465, -85 lands 465 left of the top edge's middle and
        // 85 down.
        Vector2 size = rt.sizeDelta;
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.sizeDelta = size;
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    // A strip the parent's width, `top` down from its top edge.
    static RectTransform TopBand(string name, Transform parent, float top, float height)
    {
        // Example: top 90 and height 180 give offsets -270 and -90, a band from 90 to 270 below
        // the parent's top.
        return UINode(name, parent, new Vector2(0, 1), Vector2.one, new Vector2(0, -top - height), new Vector2(0, -top));
    }

    // A row of a vertical list: the list's width and a height of its own.
    static RectTransform ListRow(string name, Transform list, float height)
    {
        // Anchored to the top edge with offsets from -height to 0; the list's VerticalLayoutGroup
        // then positions the row among its siblings.
        return UINode(name, list, new Vector2(0, 1), Vector2.one, new Vector2(0, -height), Vector2.zero);
    }
}
