using System;
using UnityEngine;

// The world the Unity scene held, built in code: the "Scene" root (Scene, Settings, CameraManager, Translations and
// the cameras), the "Game" root (Game, Persistence, the effects) and its four stages: Earth (a path with laser
// turrets and the drop pods), Moon (a sphere with planned cannons), Space (free-floating ships) and the black hole.
// All stage cameras share one pose: the stages sit inside one another and the game zooms by scaling their World.
public static partial class SceneBuilder
{
    /// <summary>
    /// Every stage but the black hole has six tiers. Earth's towers are levels 0..5, the Moon's
    /// 6..11 and Space's 12..17.
    /// </summary>
    const int TierCount = 6;

    // A tower at level L (0..17 over the tiers of Earth, Moon and Space) earns BaseIncome * LevelGrowth^L biomass a
    // second, and costs BaseCost * LevelGrowth^L biomass; a fused pair is worth a little more than the two.
    const float BaseIncome = 5f;
    /// <summary>
    /// For example, a level 0 tower costs 100 biomass and a level 3 tower costs 100 * 15.625 =
    /// 1562.5, which Math.Round turns into 1562 (half to even).
    /// </summary>
    const float BaseCost = 100f;
    /// <summary>
    /// Each level is worth 2.5 times the one below it. A Moon Mk1 tower (level 6) costs 100 *
    /// 244.140625, which rounds to 24414.
    /// </summary>
    const float LevelGrowth = 2.5f;
    /// <summary>
    /// Earth's grunts and lasers are priced on this interval. A tier 1 grunt is worth 5 * 1 * 2 =
    /// 10 biomass.
    /// </summary>
    const float LaserInterval = 2f;
    // SpawnerPlanned kills one grunt every 5 s for each planned tower, whatever its type.
    const float PlannedInterval = 5f;
    /// <summary>
    /// The black hole type's Interval. The black hole's planets have no GruntType priced on it.
    /// </summary>
    const float BlackHoleInterval = 5f;

    // The one pose of every stage camera and of the main camera at the start: above and behind the towers.
    static readonly Vector3 StageCameraPosition = new Vector3(0, 22, -16);
    /// <summary>
    /// This target is slightly ahead of the origin, so the view is tilted down onto the tower area.
    /// </summary>
    static readonly Vector3 StageCameraTarget = new Vector3(0, 0, -0.5f);
    const float StageCameraFov = 40;

    // The effect prefabs every stage shares.
    static TowerMerge mergePrefab;
    static IncomeDisplay incomePrefab;
    static Material beamMaterial;

    static partial void BuildWorld()
    {
        BuildSceneRoot();
        BuildGameRoot();

        // These prefabs must exist before the stages are built. MakeStage copies the merge and
        // income prefabs into each stage, and MakeLaserPrefab uses the beam material.
        mergePrefab = MakeMergePrefab();
        incomePrefab = MakeIncomePrefab();
        beamMaterial = Paint("Beam", new Color(1f, 0.3f, 0.2f));

        // The stages are parented under game's transform, so BuildGameRoot must have run first.
        // BuildGameRoot in turn needs mainCamera and scene from BuildSceneRoot.
        var earth = BuildEarth();
        var moon = BuildMoon();
        var space = BuildSpace();
        blackHoleStage = BuildBlackHole();

        // Index 0 is the stage left active below. The array order is the zoom order, from the
        // smallest stage to the largest.
        stages = new Stage[] { earth, moon, space, blackHoleStage };
        earth.Next = moon;
        moon.Next = space;
        // The black hole is the last stage, and its Next is never set here.
        space.Next = blackHoleStage;
        game.Stages = stages;

        // The game starts on Earth; the others wake when the camera zooms to them.
        for (var i = 1; i < stages.Length; i++)
            stages[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// This expects BuildWorld to have filled stages already, since the loop at the end walks every
    /// stage.
    /// </summary>
    static partial void WireWorld()
    {
        scene.Purchases = purchases;
        scene.Advertisements = adverts;

        cameraManager.CameraBounds = cameraBounds;
        cameraManager.Vignette = vignette;

        game.CommandHub = commandHub;
        game.Shop = towerShop;
        game.Upgrades = upgrades;
        game.InAppShop = inAppShop;
        game.Purchases = purchases;
        game.TaskManager = taskManager;
        game.Tutorial = tutorial;
        game.ArtilleryBar = artilleryBar;
        game.MessageBox = messageBox;
        game.DLG_Collection = dlgCollection;
        game.DLG_NoCollection = dlgNoCollection;
        game.DLG_100Reward = dlg100Reward;
        game.DLG_CoinPurchase = dlgCoinPurchase;
        game.AdTask = adTask;
        game.ReviewTask = reviewTask;
        game.MoreTask = moreTask;
        game.FacebookTask = facebookTask;
        game.TwitterTask = twitterTask;
        game.UnlockDemoPrefab = revealTowerTemplate;
        game.RevealGiftPrefab = revealGiftTemplate;

        persistence.MessageBox = messageBox;
        persistence.DLG_LocalDisabled = dlgLocalDisabled;
        persistence.DLG_CloudConflict = dlgCloudConflict;
        persistence.CommandHub = commandHub;
        persistence.Shop = towerShop;
        persistence.Purchases = purchases;
        persistence.TaskManager = taskManager;
        persistence.Tutorial = tutorial;
        persistence.ArtilleryBar = artilleryBar;

        // This includes the black hole stage.
        foreach (var stage in stages)
            stage.DLG_MergeFailed = dlgMergeFailed;
    }

    // ---- the Scene root: settings, translations and the cameras ----

    static void BuildSceneRoot()
    {
        var root = Node("Scene", null);
        scene = root.AddComponent<Scene>();
        settings = root.AddComponent<Settings>();
        settings.MasterMixer = mixer;
        cameraManager = root.AddComponent<CameraManager>();
        translations = root.AddComponent<Translations>();
        scene.Settings = settings;
        scene.CameraManager = cameraManager;
        scene.Translations = translations;

        // Clears the screen behind the world with the stage's background colour.
        var clearCamera = Node<Camera>("ClearCamera", root.transform);
        clearCamera.clearFlags = CameraClearFlags.SolidColor;
        clearCamera.backgroundColor = Color.black;

        // The camera that shows the world; the game moves it to the blend of the stage cameras every frame.
        mainCamera = Node<Camera>("MainCamera", root.transform);
        // The tag lets Camera.main find this camera.
        mainCamera.gameObject.tag = "MainCamera";
        mainCamera.fieldOfView = StageCameraFov;
        // It clears nothing, so the world is drawn over the picture the clear camera left.
        mainCamera.clearFlags = CameraClearFlags.Nothing;
        mainCamera.transform.position = StageCameraPosition;
        mainCamera.transform.LookAt(StageCameraTarget);

        // The reveals show their tower in front of this one, far from the world.
        overlayCamera = Node<Camera>("OverlayCamera", root.transform);
        overlayCamera.fieldOfView = 40;
        // It clears only depth, so the tower it shows lands on top of the world image instead of
        // behind it.
        overlayCamera.clearFlags = CameraClearFlags.Depth;
        // At this height the view holds only what the reveals place next to it.
        overlayCamera.transform.position = new Vector3(0, 10000, 0);

        // The canvas camera: orthographic, one world unit a pixel; it looks along +Z from z = 0, so the canvas
        // (plane distance 10) lies on the plane z = 10 that the tutorial's hand projects onto.
        uiCamera = Node<Camera>("UICamera", root.transform);
        uiCamera.orthographic = true;
        // orthographicSize is half the view height in world units. On a 1920-pixel-tall screen it
        // is 960, giving one unit per pixel. Screen.height is read only once, here.
        uiCamera.orthographicSize = Screen.height * 0.5f;
        uiCamera.clearFlags = CameraClearFlags.Depth;
        // This is far from both the world and the overlay camera's spot, so neither shows up in
        // the UI view.
        uiCamera.transform.position = new Vector3(0, 5000, 0);

        cameraManager.ClearCamera = clearCamera;
        cameraManager.MainCamera = mainCamera;
        cameraManager.OverlayCamera = overlayCamera;
        cameraManager.UICamera = uiCamera;
    }

    // ---- the Game root: a new game's fields, persistence and the effects ----

    static void BuildGameRoot()
    {
        var root = Node("Game", null);
        game = root.AddComponent<Game>();
        persistence = root.AddComponent<Persistence>();
        scene.Game = game;
        game.CameraManager = cameraManager;
        game.Persistence = persistence;

        // A new game, as Game.FactoryResetGame leaves one.
        game.BioMassField.Value = 1000;
        game.BioMassField.Set();
        game.CoinsField.Value = 30;
        game.CoinsField.Set();

        game.CoinPrefab = MakeCoinPrefab();
        game.BioMassPrefab = Visual("BioMass", prefabs, Vector3.zero, 0.2f, Paint("BioMass", new Color(0.3f, 0.9f, 0.3f))).transform;
        game.GiftPrefab = MakeGiftPrefab();
        game.TowerRevealPrefab = MakeTowerRevealPrefab();

        // Asteroids fall on the current stage's path.
        var asteroids = Node<AsteroidBonus>("AsteroidBonus", root.transform);
        asteroids.AsteroidPrefab = MakeAsteroidPrefab();
        asteroids.AsteroidCount = 5;
        asteroids.HitParticles = Node<ParticleSystem>("Hits", asteroids.transform);
        game.AsteroidBonus = asteroids;

        // The coin show, the biomass that flies to the counter and the zoom wind ride in front of the main camera.
        var view = mainCamera.transform;

        var coinShow = Node<CoinShowAnim>("CoinShow", view);
        // The coin show sits 4 units in front of the camera. Its pivot is at local z -1, so coins
        // appear 3 units away.
        coinShow.transform.localPosition = new Vector3(0, 0, 4);
        coinShow.CoinShowPivot = Node("CoinShowPivot", coinShow.transform).transform;
        coinShow.CoinShowPivot.localPosition = new Vector3(0, 0, -1);
        coinShow.CoinEndPivot = Node("CoinEndPivot", coinShow.transform).transform;
        coinShow.CoinEndPivot.localPosition = new Vector3(0.5f, 1.2f, 0);
        coinShow.GlowQuad = Visual("GlowQuad", coinShow.transform, Vector3.zero, 1, Paint("Glow", Color.yellow)).transform;
        coinShow.Glow2Quad = Visual("Glow2Quad", coinShow.transform, Vector3.zero, 1, Paint("Glow2", Color.yellow)).transform;
        coinShow.TXT_Bonus = MakeTextMesh("TXT_Bonus", coinShow.transform, "+1").transform;
        coinShow.TXT_Bonus.localPosition = new Vector3(0, -0.4f, -1);
        // The glows and the bonus text start hidden.
        coinShow.GlowQuad.gameObject.SetActive(false);
        coinShow.Glow2Quad.gameObject.SetActive(false);
        coinShow.TXT_Bonus.gameObject.SetActive(false);
        game.CoinShowAnimator = coinShow;

        var zoomer = Node<IncomeZoomer>("IncomeZoomer", view);
        zoomer.EndPosition = Node("EndPosition", zoomer.transform).transform;
        // This is 4 units ahead and up to the left, mirroring the coin end pivot at (0.5, 1.2) in
        // front of the coin show, also 4 units ahead. Coins fly up to the right and biomass flies
        // up to the left.
        zoomer.EndPosition.localPosition = new Vector3(-0.5f, 1.2f, 4);
        game.IncomeAnimator = zoomer;

        var wind = Node<WindZoom>("WindZoom", view);
        wind.transform.localPosition = new Vector3(0, 0, 2);
        wind.gameObject.AddComponent<MeshFilter>();
        wind.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Paint("Wind", Color.white);
        game.WindZoom = wind;
    }

    // ---- the stages ----

    // Earth: grunts walk a straight path between two rows of four slots; laser turrets shoot them; pods drop in.
    static Stage BuildEarth()
    {
        // The sizes are 1, 4, 16 and 64. Each stage is four times the one it contains.
        var stage = MakeStage<Stage>("Earth", "Earth", 1);
        // The Earth path runs from z = 12 to z = -12, toward the camera at z = -16.
        MakePath(stage, 12, 24);
        stage.TowerSlots = MakeSlots(stage, 1.6f);
        stage.GiftPivot = MakeGiftPivot(stage);

        var grunt = Node<GruntPath>("GruntPath", prefabs);
        grunt.Speed = 1;
        Visual("Body", grunt.transform, new Vector3(0, 0.25f, 0), 0.5f, Paint("Grunt", new Color(0.5f, 0.8f, 0.3f)));

        // Earth grunts are worth round(5 * 2.5^i * 2): 10, 25, then 62 for tier 2, since
        // Mathf.RoundToInt rounds 62.5 to the even 62.
        var grunts = MakeGruntTypes(stage, grunt, 0, LaserInterval);
        stage.TowerTypes = MakeTowerTypes(stage, "Laser", "laser", 0, LaserInterval, grunts, MakeLaserPrefab);

        var spawner = Node<SpawnerPath>("Spawner", stage.transform);
        spawner.Stage = stage;
        spawner.GruntTypes = grunts;
        spawner.SpawnInterval = 3;
        spawner.SpawnRandom = 1;
        stage.Spawner = spawner;

        // The pod type is saved in the stage's metas; Interval 0 keeps it out of the income estimates.
        var podType = Node<TowerType>("Drop Pod", stage.transform.Find("Types"));
        podType.TowerPrefab = MakePodPrefab();
        podType.FileId = "pod";
        podType.Thumbnail = blankSprite;
        podType.Interval = 0;

        var dropper = Node<BoxSpawner>("BoxDropper", stage.transform);
        dropper.Stage = stage;
        dropper.TowerBoxPrefab = podType;
        dropper.BoxDropInPrefab = MakeDropInPrefab();
        dropper.Drop = new Repeater(5, 0);
        // The tutorial's drop-pod upgrade turns dropping on.
        dropper.AllowDrop = false;
        stage.BoxDropper = dropper;
        return stage;
    }

    // Moon: slots on top of a sphere of radius 20.5; grunts come from afar and fall onto the sphere when shot.
    static Stage BuildMoon()
    {
        var stage = MakeStage<Stage>("Moon", "Moon", 4);
        MakePath(stage, 10, 20);
        stage.TowerSlots = MakeSlots(stage, 2f);
        stage.GiftPivot = MakeGiftPivot(stage);
        stage.SphereArea = Node("SphereArea", stage.World).transform;
        // Putting the sphere's centre 20.5 below the stage puts its top at y = 0, the plane the
        // slots sit on.
        stage.SphereArea.localPosition = new Vector3(0, -20.5f, 0);

        var projectile = MakeProjectilePrefab("Shell", Color.white);
        // The Moon starts at level 6, so its first grunt is worth round(5 * 244.140625 * 5) =
        // 6104.
        var grunts = MakeGruntTypes(stage, MakeGruntPlannedPrefab("GruntPlanned", new Color(0.6f, 0.6f, 0.9f)), TierCount, PlannedInterval);
        stage.TowerTypes = MakeTowerTypes(stage, "Cannon", "cannon", TierCount, PlannedInterval, grunts,
            tier => MakePlannedPrefab<TowerPlanned>("TowerPlanned" + (tier + 1), tier, projectile));
        stage.Spawner = MakePlannedSpawner(stage, grunts);
        return stage;
    }

    // Space: no slots; up to 16 ships float in the tower area.
    static Stage BuildSpace()
    {
        var stage = MakeStage<Stage>("Space", "Deep Space", 16);
        MakePath(stage, 10, 20);
        stage.GiftPivot = MakeGiftPivot(stage);
        stage.TowerArea = Node<StageArea>("TowerArea", stage.World);
        // The area covers -3..3 by -4.5..4.5, the same depth span as the slot rows elsewhere.
        stage.TowerArea.Area = new UnityEngine.Rect(-3, -4.5f, 6, 9);

        var projectile = MakeProjectilePrefab("Bolt", new Color(0.3f, 0.9f, 1f));
        // Space starts at level 12, so its Mk1 costs round(100 * 2.5^12) = 5960464 biomass and 65
        // coins.
        var grunts = MakeGruntTypes(stage, MakeGruntPlannedPrefab("GruntShip", new Color(0.9f, 0.4f, 0.9f)), 2 * TierCount, PlannedInterval);
        stage.TowerTypes = MakeTowerTypes(stage, "Ship", "ship", 2 * TierCount, PlannedInterval, grunts,
            tier => MakePlannedPrefab<TowerShip>("TowerShip" + (tier + 1), tier, projectile));
        stage.Spawner = MakePlannedSpawner(stage, grunts);
        return stage;
    }

    // The black hole: one tower of the scene whose level grows with every fusion of Space's last tier; it swallows
    // planets for biomass.
    static StageBlackHole BuildBlackHole()
    {
        var stage = MakeStage<StageBlackHole>("BlackHole", "Black Hole", 64);
        MakePath(stage, 10, 20);

        var spawner = Node<Spawner>("Spawner", stage.transform);
        spawner.Stage = stage;
        stage.Spawner = spawner;

        // Its XY plane faces the camera: planets circle in it.
        var hole = Node<TowerBlackHole>("BlackHole", stage.World);
        hole.transform.localPosition = new Vector3(0, 1, 0);
        // The rotation is a world rotation taken from the shared camera pose. The forward axis
        // points from the camera to the target.
        hole.transform.rotation = Quaternion.LookRotation(StageCameraTarget - StageCameraPosition, Vector3.up);
        hole.Pivot = Node("Pivot", hole.transform).transform;
        Visual("Core", hole.Pivot, Vector3.zero, 1, Paint("Core", Color.black));
        hole.PlaneColours = new Color[] { new Color(0.5f, 0.2f, 0.9f), new Color(0.9f, 0.3f, 0.5f), new Color(0.2f, 0.5f, 1f) };
        hole.Planes = new MeshRenderer[3];
        for (var i = 0; i < hole.Planes.Length; i++)
        {
            // Each plane gets its own material, but all three carry the same three colours.
            var plane = Paint("Plane" + (i + 1), Color.white);
            plane.SetColor("_Color1", hole.PlaneColours[0]);
            plane.SetColor("_Color2", hole.PlaneColours[1]);
            plane.SetColor("_Color3", hole.PlaneColours[2]);
            hole.Planes[i] = Visual("Plane" + (i + 1), hole.transform, Vector3.zero, 1, plane);
        }
        hole.LevelVisuals = new Transform[3];
        for (var i = 0; i < hole.LevelVisuals.Length; i++)
        {
            // The rings scale 2, 3 and 4 and start hidden.
            hole.LevelVisuals[i] = Visual("Ring" + (i + 1), hole.transform, Vector3.zero, 2 + i, Paint("Ring", Color.white)).transform;
            hole.LevelVisuals[i].gameObject.SetActive(false);
        }

        var planet = Node<BlackHoleEntity>("Planet", prefabs);
        Visual("Body", planet.transform, Vector3.zero, 0.6f, Paint("Planet", new Color(0.3f, 0.6f, 1f)));
        hole.PlanetPrefabs = new BlackHoleEntity[] { planet };

        // Not made through TowerType.Create: the scene's black hole is its type's prefab and holds the type.
        var type = Node<TowerType>("Black Hole", stage.transform.Find("Types"));
        type.TowerPrefab = hole;
        type.FileId = "blackhole";
        type.Thumbnail = blankSprite;
        type.Interval = BlackHoleInterval;
        hole.Type = type;
        stage.TowerTypes = new TowerType[] { type };
        stage.BlackHole = hole;

        var bigBang = Node<ParticleSystem>("BigBang", stage.World);
        // The flash is centred on the hole.
        bigBang.transform.localPosition = hole.transform.localPosition;
        Visual("Flash", bigBang.transform, Vector3.zero, 6, Paint("Flash", Color.white));
        bigBang.gameObject.SetActive(false);
        stage.BigBangParticles = bigBang;
        return stage;
    }

    // ---- stage pieces ----

    // A stage under Game with its World (what the zoom scales), its camera, name, size and shared effect prefabs,
    // and the holders "Types" (tower types) and "Grunts" (grunt types).
    static T MakeStage<T>(string objectName, string displayName, float size) where T : Stage
    {
        // game must already exist here.
        var stage = Node<T>(objectName, game.transform);
        stage.Name.English = displayName;
        stage.Size = size;
        stage.World = Node("World", stage.transform).transform;
        // The holders are found by these exact names with transform.Find. If they are renamed,
        // Find returns null and the type builders fail.
        Node("Types", stage.transform);
        Node("Grunts", stage.transform);

        // Its Camera stays disabled: the game blends its pose into the main camera. Shakes move this object.
        var camera = Node<Camera>("Camera", stage.transform);
        camera.enabled = false;
        camera.fieldOfView = StageCameraFov;
        // This is the stage's background colour; the camera itself never renders.
        camera.backgroundColor = new Color(0.1f, 0.12f, 0.2f, 1f);
        camera.transform.position = StageCameraPosition;
        camera.transform.LookAt(StageCameraTarget);
        var cameraGame = camera.gameObject.AddComponent<CameraGame>();
        cameraGame.Camera = camera;
        stage.Camera = cameraGame;

        // Both prefabs are null unless BuildWorld made them before this stage.
        stage.MergePrefab = mergePrefab;
        stage.IncomePrefab = incomePrefab;
        return stage;
    }

    // A straight path along the stage's Z axis, from z = start down to z = start - length. A track lies in its
    // local XY plane; turned 90 degrees about X that plane is the ground, local Y along world Z.
    static void MakePath(Stage stage, float start, float length)
    {
        var track = Node<Track>("Path", stage.World);
        track.transform.localRotation = Quaternion.Euler(90, 0, 0);
        // Direction (0, -1) runs toward the camera. For Earth the path covers local y 12 down to
        // -12, which lies along world z after the turn.
        track.nodes.Add(new Track.Node { Position = new Vector2(0, start), Direction = new Vector2(0, -1), Distance = length });
        stage.Path = track;
    }

    // Eight slots in two columns at x = -halfWidth and +halfWidth, four rows from near (Slot0, Slot1) to far
    // (Slot6, Slot7); the tutorial drops its first pod in Slot4 and moves the bought tower to Slot7.
    static TowerSlot[] MakeSlots(Stage stage, float halfWidth)
    {
        // The rows are 3 apart. i / 2 picks the row and i % 2 the column, so Slot4 is left at z
        // 1.5 and Slot7 is right at z 4.5.
        var rows = new float[] { -4.5f, -1.5f, 1.5f, 4.5f };
        var slots = new TowerSlot[rows.Length * 2];
        for (var i = 0; i < slots.Length; i++)
        {
            var slot = Node<TowerSlot>("Slot" + i, stage.World);
            slot.transform.localPosition = new Vector3(i % 2 == 0 ? -halfWidth : halfWidth, 0, rows[i / 2]);
            slot.Stage = stage;
            slots[i] = slot;
        }
        return slots;
    }

    // Gifts wait to the left of the towers, away from their taps.
    static Transform MakeGiftPivot(Stage stage)
    {
        var pivot = Node("GiftPivot", stage.World).transform;
        // The pivot sits left of the left column, which is at x -1.6 on Earth and -2 on the Moon.
        pivot.localPosition = new Vector3(-3.6f, 0, 0);
        return pivot;
    }

    static SpawnerPlanned MakePlannedSpawner(Stage stage, GruntType[] grunts)
    {
        var spawner = Node<SpawnerPlanned>("Spawner", stage.transform);
        spawner.Stage = stage;
        spawner.GruntTypes = grunts;
        // This matches PlannedInterval, on which the Moon and Space grunt incomes and tower
        // intervals are computed.
        spawner.Duration = 5;
        return spawner;
    }

    // One grunt type a tier, worth a kill of a tower of that tier (its income a second times its interval).
    static GruntType[] MakeGruntTypes(Stage stage, Grunt prefab, int firstLevel, float interval)
    {
        var holder = stage.transform.Find("Grunts");
        // Grunt type i is the target of tower tier i in MakeTowerTypes, so both arrays must have
        // TierCount entries.
        var types = new GruntType[TierCount];
        for (var i = 0; i < TierCount; i++)
        {
            var type = Node<GruntType>("Grunt" + (i + 1), holder);
            type.GruntPrefab = prefab;
            type.Chance = 1;
            type.Income = Mathf.RoundToInt(BaseIncome * Mathf.Pow(LevelGrowth, firstLevel + i) * interval);
            types[i] = type;
        }
        return types;
    }

    // The six tiers of a stage, named "<kind> Mk1".."<kind> Mk6", saved as "<fileKind>1".."<fileKind>6".
    static TowerType[] MakeTowerTypes(Stage stage, string kind, string fileKind, int firstLevel, float interval, GruntType[] grunts, Func<int, Tower> makePrefab)
    {
        var holder = stage.transform.Find("Types");
        var types = new TowerType[TierCount];
        for (var i = 0; i < TierCount; i++)
        {
            var level = firstLevel + i;
            var type = Node<TowerType>(kind + " Mk" + (i + 1), holder);
            type.TowerPrefab = makePrefab(i);
            type.FileId = fileKind + (i + 1);
            type.Thumbnail = blankSprite;
            // Math.Round rounds half to even: level 0 costs 100, level 1 costs 250, level 2 costs
            // 625 and level 3 costs 1562.
            type.CostBio = (long)Math.Round(BaseCost * Math.Pow(LevelGrowth, level));
            // The coin cost grows 5 per level, from 5 for Earth Mk1 to 90 for Space Mk6 (level
            // 17).
            type.CostCoin = 5 * (level + 1);
            type.Interval = interval;
            // Each tower targets only the grunt type of its own tier.
            type.GruntTypes = new TowerType.GruntTarget[] { new TowerType.GruntTarget { Grunt = grunts[i], Chance = 1 } };
            types[i] = type;
        }
        return types;
    }

    // ---- tower prefabs ----

    static Tower MakeLaserPrefab(int tier)
    {
        var material = Paint("Laser" + (tier + 1), TierColour(tier));
        var tower = Node<TowerLaser>("TowerLaser" + (tier + 1), prefabs);
        // The base grows 0.08 per tier, from 0.8 at Mk1 to 1.2 at Mk6.
        Visual("Base", tower.transform, new Vector3(0, 0.25f, 0), 0.8f + 0.08f * tier, material);
        tower.Pivot = Node("Pivot", tower.transform).transform;
        tower.Pivot.localPosition = new Vector3(0, 0.6f, 0);
        Visual("Head", tower.Pivot, Vector3.zero, 0.5f, material);
        var laser = Node("Laser", tower.Pivot).transform;
        // The beam sits one unit ahead of the head, along the pivot's forward axis.
        Visual("Beam", laser, new Vector3(0, 0, 1), 0.15f, beamMaterial);
        tower.LaserVisuals.Pivot = laser;
        tower.LaserVisuals.Hits = new Transform[0];
        tower.FirePhaseDuration = 0.5f;
        tower.ShakeIntensity = 1;
        return tower;
    }

    static Tower MakePlannedPrefab<T>(string name, int tier, ProjectilePlanned projectile) where T : TowerPlanned
    {
        var material = Paint(name, TierColour(tier));
        var tower = Node<T>(name, prefabs);
        Visual("Base", tower.transform, new Vector3(0, 0.25f, 0), 0.8f + 0.08f * tier, material);
        tower.Pivot = Node("Pivot", tower.transform).transform;
        tower.Pivot.localPosition = new Vector3(0, 0.6f, 0);
        Visual("Head", tower.Pivot, Vector3.zero, 0.5f, material);
        var muzzle = Node("Muzzle", tower.Pivot).transform;
        muzzle.localPosition = new Vector3(0, 0, 0.5f);
        tower.FirePoints = new Transform[] { muzzle };
        tower._Projectile = projectile;
        tower.Range = 3;
        return tower;
    }

    // The pod: a TowerBox whose child "Animation" holds the clips the drop and the opening play.
    static Tower MakePodPrefab()
    {
        var box = Node<TowerBox>("DropPod", prefabs);
        box.Pivot = Node("Pivot", box.transform).transform;
        var animation = Node<Animation>("Animation", box.Pivot);
        Visual("Shell", animation.transform, new Vector3(0, 0.4f, 0), 0.8f, Paint("Pod", new Color(0.8f, 0.8f, 0.8f)));
        foreach (var clipName in new[] { "Fall", "Land", "Open" })
        {
            var clip = new AnimationClip();
            clip.name = clipName;
            animation.AddClip(clip, clipName);
        }
        animation.clip = animation.GetClip("Land");
        return box;
    }

    static BoxDropIn MakeDropInPrefab()
    {
        var dropIn = Node<BoxDropIn>("DropIn", prefabs);
        dropIn.FlameParticles = Node<ParticleSystem>("Flames", dropIn.transform);
        dropIn.SmokeParticles = Node<ParticleSystem>("Smoke", dropIn.transform);
        return dropIn;
    }

    static GruntPlanned MakeGruntPlannedPrefab(string name, Color colour)
    {
        var grunt = Node<GruntPlanned>(name, prefabs);
        grunt.Speed = 1;
        Visual("Body", grunt.transform, Vector3.zero, 0.6f, Paint(name, colour));
        return grunt;
    }

    static ProjectilePlanned MakeProjectilePrefab(string name, Color colour)
    {
        var projectile = Node<ProjectilePlanned>(name, prefabs);
        Visual("Body", projectile.transform, Vector3.zero, 0.15f, Paint(name, colour));
        return projectile;
    }

    // ---- effect prefabs ----

    static TowerMerge MakeMergePrefab()
    {
        var merge = Node<TowerMerge>("Merge", prefabs);
        merge.SparkParticles = Node<ParticleSystem>("Sparks", merge.transform);
        merge.SmokeParticles = Node<ParticleSystem>("Smoke", merge.transform);
        return merge;
    }

    static IncomeDisplay MakeIncomePrefab()
    {
        var text = MakeTextMesh("Income", prefabs, "");
        var income = text.gameObject.AddComponent<IncomeDisplay>();
        income.TextMesh = text;
        income.TextRenderer = text.GetComponent<MeshRenderer>();
        return income;
    }

    static TowerReveal MakeTowerRevealPrefab()
    {
        var reveal = Node<TowerReveal>("TowerReveal", prefabs);
        reveal.Particles = Node<ParticleSystem>("Particles", reveal.transform);
        return reveal;
    }

    // A golden gift: its "Visuals" hold the Animation whose "Open" clip the gift reveal plays.
    static GoldenTurretGift MakeGiftPrefab()
    {
        var gift = Node<GoldenTurretGift>("Gift", prefabs);
        var animation = Node<Animation>("Visuals", gift.transform);
        Visual("Box", animation.transform, new Vector3(0, 0.3f, 0), 0.6f, Paint("Gift", new Color(1f, 0.8f, 0.2f)));
        var clip = new AnimationClip();
        clip.name = "Open";
        animation.AddClip(clip, "Open");
        gift.Visuals = animation.transform;
        return gift;
    }

    // A coin with the trail CoinShowAnim moves along with it.
    static Transform MakeCoinPrefab()
    {
        var coin = Visual("Coin", prefabs, Vector3.zero, 0.3f, Paint("Coin", Color.yellow)).transform;
        Node<TrailRenderer>("Trail", coin);
        return coin;
    }

    static Transform MakeAsteroidPrefab()
    {
        var asteroid = Visual("Asteroid", prefabs, Vector3.zero, 0.7f, Paint("Asteroid", new Color(0.5f, 0.4f, 0.3f))).transform;
        Node<ParticleSystem>("Trail", asteroid);
        return asteroid;
    }

    // ---- small helpers ----

    static Material Paint(string name, Color colour)
    {
        // Shader.Find returns null when the Standard shader isn't in the build, and a Material
        // cannot be made from null.
        var material = new Material(Shader.Find("Standard"));
        material.name = name;
        material.color = colour;
        return material;
    }

    static Color TierColour(int tier)
    {
        // tier / 5 runs from 0 (blue) at tier 0 to 1 (red) at tier 5. A tier above 5 would pass 1,
        // and Color.Lerp clamps it to red.
        return Color.Lerp(new Color(0.3f, 0.5f, 0.9f), new Color(0.9f, 0.3f, 0.2f), tier / (float)(TierCount - 1));
    }

    // A blank mesh with a plain material, at a place and size under its parent.
    static MeshRenderer Visual(string name, Transform parent, Vector3 localPosition, float scale, Material material)
    {
        var go = Node(name, parent);
        go.transform.localPosition = localPosition;
        go.transform.localScale = Vector3.one * scale;
        go.AddComponent<MeshFilter>();
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        return renderer;
    }

    static TextMesh MakeTextMesh(string name, Transform parent, string text)
    {
        var go = Node(name, parent);
        var mesh = go.AddComponent<TextMesh>();
        mesh.text = text;
        go.AddComponent<MeshRenderer>();
        return mesh;
    }
}
