using System;
using UnityEngine;
using UnityEngine.UI;

// The overlay part of the scene: the touch handling of the world (an InteractionStage on a full-screen hit surface at
// the bottom of the canvas, with TowerDrag, CameraActions and BlackHoleTap), the Tutorial with its hand and its
// DialogManager with the four characters, and the two reveal templates the overlay camera shows.
public static partial class SceneBuilder
{
    static InteractionStage interactionStage;
    static TowerDrag towerDrag;
    static CameraActions cameraActions;
    static BlackHoleTap blackHoleTap;
    static DialogManager dialogManager;

    static partial void BuildOverlay()
    {
        BuildInteraction();
        BuildTutorial();
        revealTowerTemplate = BuildRevealTower();
        revealGiftTemplate = BuildRevealGift();
    }

    static partial void WireOverlay()
    {
        cameraActions.GameUI = gameUI;
        blackHoleTap.GameUI = gameUI;
        blackHoleTap.BlackHoleStage = blackHoleStage;

        dialogManager.GameUI = gameUI;

        tutorial.ShopUI = towerShop;
        tutorial.MessageBox = messageBox;
        tutorial.StoreButton = storeButton;
        tutorial.StoreGrid = storeGrid;
        tutorial.StoreCloseButton = tabCloseButton;
        tutorial.UpgradesButton = upgradesButton;
        tutorial.UpgradesGrid = upgradesGrid;
        tutorial.UpgradesCloseButton = tabCloseButton;
        tutorial.UpgradesUI = upgrades;
        tutorial.CosmeticsButton = commandHubButton;
        tutorial.IAPButton = inAppButton;
        tutorial.BTN_PreviousStage = gameUI != null ? gameUI.BTN_StagePrev : null;
        tutorial.BTN_NextStage = gameUI != null ? gameUI.BTN_StageNext : null;
        tutorial.RankUI = rankUI;
        tutorial.DLG_EnableBannerAds = dlgEnableBannerAds;
        tutorial.MenuUI = menuUI;
    }

    // ---- touch handling ----

    // "Canvas/InteractionStage": the canvas's first child, so every page's buttons lie above it; a touch that no
    // button takes lands here and goes to the interaction that fits it best.
    static void BuildInteraction()
    {
        var rt = UIFill("InteractionStage", canvas);
        rt.SetSiblingIndex(0);
        var go = rt.gameObject;
        go.AddComponent<UIHitSurface>().raycastTarget = true;
        interactionStage = go.AddComponent<InteractionStage>();
        towerDrag = go.AddComponent<TowerDrag>();
        cameraActions = go.AddComponent<CameraActions>();
        blackHoleTap = go.AddComponent<BlackHoleTap>();
        blackHoleTap.MinSpawnInterval = 1f;

        // With no click count, button, drag or hold required, every interaction scores the same range, so the best
        // one starts at touch-down and is confirmed at once. BlackHoleTap is only valid on its stage; TowerDrag and
        // BlackHoleTap defer on a second finger, which hands the touch over to CameraActions (the pinch).
        interactionStage.Interactions = new[]
        {
            MakeInteraction(blackHoleTap, 3f),
            MakeInteraction(towerDrag, 2f),
            MakeInteraction(cameraActions, 1f),
        };
    }

    static Interaction MakeInteraction(MonoBehaviour behaviour, float precedence)
    {
        var interaction = new Interaction();
        interaction.Behaviour = behaviour;
        interaction.RequiredClicks = 0;
        interaction.RequiredButton = -1;
        interaction.Drag = Interaction.RequiredTypes.Ignore;
        interaction.Hold = Interaction.RequiredTypes.Ignore;
        interaction.Precedence = precedence;
        interaction.Interruptible = false;
        return interaction;
    }

    // ---- tutorial ----

    static readonly string[] CharacterNames = { "Sergeant", "Officer", "Lieutenant", "Captain" };
    static readonly Color[] CharacterColours =
    {
        new Color(0.45f, 0.6f, 0.3f, 1f),
        new Color(0.3f, 0.5f, 0.8f, 1f),
        new Color(0.8f, 0.6f, 0.2f, 1f),
        new Color(0.7f, 0.3f, 0.3f, 1f),
    };

    // "Canvas/Tutorial": above the dialogs, below the intro fade. It holds the hand template, the speech layer
    // "Canvas/Tutorial/Dialog" and, once the tutorial runs, the hand.
    static void BuildTutorial()
    {
        var rt = UIFill("Tutorial", canvas);
        var manager = canvas.GetComponent<GUIManagerTE>();
        if (manager != null && manager.WhiteIntro != null && manager.WhiteIntro.transform.parent == canvas)
            rt.SetSiblingIndex(manager.WhiteIntro.transform.GetSiblingIndex());
        tutorial = rt.gameObject.AddComponent<Tutorial>();

        // The hand: a template the tutorial clones under itself; child 0 is the cursor.
        var hand = UINode("Hand", rt, 0, 0, 160, 160);
        Picture("Cursor", UINode("Cursor", hand, 0, 0, 160, 160), new Color(1f, 1f, 1f, 0f), false);
        hand.gameObject.SetActive(false);
        tutorial.HandPrefab = hand;

        dialogManager = BuildDialog(rt);
        tutorial.Dialog = dialogManager;
    }

    // The speech layer: a band across the bottom of the screen. Its characters are inactive while no speech shows,
    // so it then takes no touch; while one shows, a tap on the bubble or avatar ends it (DialogManager.OnPointerDown),
    // and the rest of the screen (the world, the pods, the buttons) still takes touches.
    static DialogManager BuildDialog(Transform parent)
    {
        var layer = UINode("Dialog", parent, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, 500f));
        var dialog = layer.gameObject.AddComponent<DialogManager>();
        var characters = new DCharacter[CharacterNames.Length];
        for (int i = 0; i < CharacterNames.Length; i++)
            characters[i] = BuildCharacter(CharacterNames[i], layer, CharacterColours[i]);
        dialog.Characters = characters;
        return dialog;
    }

    static DCharacter BuildCharacter(string name, Transform layer, Color colour)
    {
        // The character fills the layer; DialogManager raises its bottom edge above the game's bottom bar.
        var rt = UIFill(name, layer);
        var character = rt.gameObject.AddComponent<DCharacter>();
        character.Group = rt.gameObject.AddComponent<CanvasGroup>();

        var avatar = Picture("Avatar", UINode("Avatar", rt, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(20f, 20f), new Vector2(260f, 260f)), colour, true);
        character.Avatar = avatar;

        // DialogManager slides the bubble by its offsets, keeping offsetMin.x at 0: its anchors place it.
        var bubble = UINode("SpeechBubble", rt, new Vector2(0.25f, 0f), new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(-20f, -20f));
        Picture("SpeechBubble", bubble, new Color(1f, 1f, 1f, 0.95f), true);
        character.SpeechBubble = bubble;

        var text = UINode("SpeechText", bubble, Vector2.zero, Vector2.one, new Vector2(30f, 60f), new Vector2(-30f, -30f)).gameObject.AddComponent<Text>();
        text.fontSize = 40;
        text.alignment = TextAnchor.UpperLeft;
        text.raycastTarget = false;
        character.SpeechText = text;

        var cue = UINode("TXT_TapCue", bubble, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(30f, 10f), new Vector2(-30f, 60f)).gameObject.AddComponent<Text>();
        cue.text = "Tap to continue";
        cue.fontSize = 28;
        cue.alignment = TextAnchor.MiddleCenter;
        cue.raycastTarget = false;
        character.TapCue = cue;

        rt.gameObject.SetActive(false);
        return character;
    }

    // ---- reveals ----

    // Both reveals are scene templates in front of the overlay camera: each instance is made beside its template,
    // active, and destroys itself after five seconds.
    static Reveal_TowerUnlocked BuildRevealTower()
    {
        Transform centre, details;
        MeshRenderer[] quads;
        TextMesh nameText;
        var root = RevealRoot("Reveal_TowerUnlocked", "Target", out centre, out quads, out details, out nameText);
        var reveal = root.AddComponent<Reveal_TowerUnlocked>();
        reveal.TargetTransform = centre;
        reveal.BackgroundQuad = quads[0];
        reveal.ForegroundQuad = quads[1];
        reveal.GlowQuad = quads[2];
        reveal.DetailsPanel = details;
        reveal.NameText = nameText;
        reveal.StatsText = Text3D("TXT_Stats", details, new Vector3(0f, -0.6f, 0f), "", root.layer);

        // The shown tower keeps its on-screen size, then grows a little when it flashes.
        reveal.ScaleCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1.83f, 1.25f), new Keyframe(5f, 1.25f));
        reveal.BGColor1 = TwoColours(new Color(0.1f, 0.1f, 0.3f, 1f), new Color(0.2f, 0.1f, 0.4f, 1f));
        reveal.BGColor2 = TwoColours(new Color(0.2f, 0.3f, 0.6f, 1f), new Color(0.4f, 0.2f, 0.6f, 1f));
        reveal.BGColor3 = TwoColours(new Color(0.6f, 0.8f, 1f, 1f), new Color(0.9f, 0.7f, 1f, 1f));

        root.SetActive(false);
        return reveal;
    }

    static Reveal_GiftUnlocked BuildRevealGift()
    {
        Transform centre, details;
        MeshRenderer[] quads;
        TextMesh nameText;
        var root = RevealRoot("Reveal_GiftUnlocked", "Pivot", out centre, out quads, out details, out nameText);
        var reveal = root.AddComponent<Reveal_GiftUnlocked>();
        reveal.Pivot = centre;
        reveal.BackgroundQuad = quads[0];
        reveal.ForegroundQuad = quads[1];
        reveal.GlowQuad = quads[2];
        reveal.DetailsPanel = details;
        reveal.NameText = nameText;

        // DuplicateText's parent is scaled in as the duplicate notice pops up.
        var duplicate = Node("DuplicatePanel", root.transform);
        duplicate.layer = root.layer;
        duplicate.transform.localPosition = new Vector3(0f, -4.5f, 10f);
        reveal.DuplicateText = Text3D("TXT_Duplicate", duplicate.transform, Vector3.zero, "Already owned: +5 coins", root.layer);

        reveal.BGColor1 = TwoColours(new Color(0.3f, 0.2f, 0.05f, 1f), new Color(0.4f, 0.3f, 0.1f, 1f));
        reveal.BGColor2 = TwoColours(new Color(0.7f, 0.5f, 0.1f, 1f), new Color(0.8f, 0.6f, 0.2f, 1f));
        reveal.BGColor3 = TwoColours(new Color(1f, 0.9f, 0.5f, 1f), new Color(1f, 1f, 0.8f, 1f));

        root.SetActive(false);
        return reveal;
    }

    // What both reveals hold: a root on the overlay camera's layer, the centre where the shown object stands, the
    // background, foreground and glow quads, and the details panel with the name.
    static GameObject RevealRoot(string name, string centreName, out Transform centre, out MeshRenderer[] quads, out Transform details, out TextMesh nameText)
    {
        var root = Node(name, overlayCamera.transform);
        int layer = overlayCamera.gameObject.layer;
        root.layer = layer;

        var centreNode = Node(centreName, root.transform);
        centreNode.layer = layer;
        centreNode.transform.localPosition = new Vector3(0f, 0f, 10f);
        centre = centreNode.transform;

        quads = new[]
        {
            Quad("BackgroundQuad", root.transform, new Vector3(0f, 0f, 30f), 40f, layer),
            Quad("ForegroundQuad", root.transform, new Vector3(0f, 0f, 9f), 12f, layer),
            Quad("GlowQuad", root.transform, new Vector3(0f, 0f, 9.5f), 8f, layer)
        };

        var detailsNode = Node("DetailsPanel", root.transform);
        detailsNode.layer = layer;
        detailsNode.transform.localPosition = new Vector3(0f, -3f, 10f);
        details = detailsNode.transform;
        nameText = Text3D("TXT_Name", details, new Vector3(0f, 0.6f, 0f), "", layer);
        return root;
    }

    // A plain quad, the mesh that GameObject.CreatePrimitive(PrimitiveType.Quad) gives, with its own material (the
    // reveal sets the background's colours on its shared material).
    static MeshRenderer Quad(string name, Transform parent, Vector3 localPosition, float size, int layer)
    {
        var go = Node(name, parent);
        go.layer = layer;
        go.transform.localPosition = localPosition;
        go.transform.localScale = Vector3.one * size;
        go.AddComponent<MeshFilter>().sharedMesh = QuadMesh();
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard"));
        return renderer;
    }

    // Unity's built-in quad: a unit square in the XY plane, facing -Z.
    static Mesh QuadMesh()
    {
        var mesh = new Mesh() { name = "Quad" };
        mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
        mesh.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
        mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
        mesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
        return mesh;
    }

    static TextMesh Text3D(string name, Transform parent, Vector3 localPosition, string text, int layer)
    {
        var go = Node(name, parent);
        go.layer = layer;
        go.transform.localPosition = localPosition;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        var mesh = go.AddComponent<TextMesh>();
        mesh.text = text;
        return mesh;
    }

    static Gradient TwoColours(Color from, Color to)
    {
        var gradient = new Gradient();
        gradient.colorKeys = new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) };
        gradient.alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        return gradient;
    }
}
