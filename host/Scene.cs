// The game's scenes as the engine would load them: the objects and components the game's jobs reach, their inspector
// fields wired, and the child objects the scripts look up. Prefabs (tiles, characters, effects) are built the same way
// and marked as assets. Components are added in the order their Awake calls need each other.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using VoxelBusters.NativePlugins;

namespace Host
{
    public static partial class Scene
    {
        /// <summary>Resets the engine and loads scene 0 (the game). Awake and OnEnable have run; no frame has.</summary>
        public static void Start()
        {
            // The scene table is filled only after the reset. Index 0 is the game built below.
            // Index 1 is the builder that the SceneButton's scene = 1 refers to.
            Engine.Reset();
            // A method group is stored here, not built objects, so the whole hierarchy in Game is
            // only created when LoadScene asks for scene 0.
            Engine.Scenes[0] = Game;
            Engine.Scenes[1] = Example;
            Engine.LoadScene(0);
        }

        /// <summary>Runs frames until the loading fade has cleared and the menu is ready (at most maxSeconds of game time),
        /// then 0.1 s more, so what waits for the menu (the music) has started.</summary>
        public static void Settle(float maxSeconds = 15)
        {
            // t grows by each frame's deltaTime. With 1/60 s frames, the 15 s cap means at most
            // 900 frames. UnityEngine.Object's implicit bool makes a missing or destroyed
            // controller count as not ready, so the loop keeps going rather than reading uiReady
            // on nothing.
            for (float t = 0; t < maxSeconds && !(UIController.instance && UIController.instance.uiReady); t += Time.deltaTime) Engine.Frame();
            // Runs after the loop whether it ended because the menu was ready or because it hit
            // the time cap.
            Engine.Run(0.1f);
        }

        // ---- shared shapes ----
        static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            // With a null parent the object becomes a scene root. Otherwise it takes the parent's
            // layout kind below.
            var g = new GameObject(name);
            // The RectTransform is added before parenting. This way a child of a UI object is
            // itself a UI object. A child of a plain Transform keeps a plain Transform.
            if (parent is RectTransform) g.AddComponent<RectTransform>();
            // SetParent with false keeps the new object's local position, rotation and scale at
            // their defaults under the parent, so every child starts at the parent's origin.
            if (parent != null) g.transform.SetParent(parent, false);
            // Deactivation comes after parenting, so the object is inactive from its first use in
            // the hierarchy. The hidden panels, cooldown displays and indicators below rely on
            // this.
            if (!active) g.SetActive(false);
            return g;
        }
        /// <summary>
        /// Unlike Go, this adds a RectTransform even without a parent. The canvas and the effect
        /// prefabs need one as roots.
        /// </summary>
        static GameObject UiRoot(string name) { var g = new GameObject(name); g.AddComponent<RectTransform>(); return g; }
        /// <summary>
        /// set is optional and runs on the new component before Add returns. That lets one
        /// expression create, configure and hand back a component. A null set leaves the defaults.
        /// </summary>
        static T Add<T>(GameObject g, Action<T> set = null) where T : Component { var c = g.AddComponent<T>(); set?.Invoke(c); return c; }
        /// <summary>
        /// Returns the Text, not its object. Callers reach .gameObject to stack more components
        /// (CurrencyText, Button, AdLivesText) on the same label.
        /// </summary>
        static Text Txt(Transform parent, string name, string text = "", bool active = true) { var t = Go(name, parent, active).AddComponent<Text>(); t.text = text; return t; }
        static Image Img(Transform parent, string name, bool active = true) => Go(name, parent, active).AddComponent<Image>();
        /// <summary>
        /// Every button gets an Image next to it. The click listener is attached only when one is
        /// given, but interactable is always written, so passing false builds a disabled button.
        /// </summary>
        static Button Btn(Transform parent, string name, UnityAction click = null, bool interactable = true, bool active = true)
        {
            var g = Go(name, parent, active);
            g.AddComponent<Image>();
            var b = g.AddComponent<Button>();
            if (click != null) b.onClick.AddListener(click);
            b.interactable = interactable;
            return b;
        }
        /// <summary>
        /// The toggle's bool is dropped, so changed fires on both switching on and switching off.
        /// </summary>
        static Toggle Tgl(Transform parent, string name, ToggleGroup group, UnityAction changed)
        {
            var g = Go(name, parent);
            g.AddComponent<Image>();
            var t = g.AddComponent<Toggle>();
            t.group = group;
            if (changed != null) t.onValueChanged.AddListener(_ => changed());
            return t;
        }
        /// <summary>
        /// allowSwitchOff lets every toggle in the group be off at once, instead of forcing one on.
        /// </summary>
        static ToggleGroup Group(GameObject g) { var tg = g.AddComponent<ToggleGroup>(); tg.allowSwitchOff = true; return tg; }
        /// <summary>
        /// As with Tgl, the new text is dropped. Listeners only learn that the field changed and
        /// must read its text themselves.
        /// </summary>
        static InputField Field(Transform parent, string name, UnityAction changed = null)
        {
            var f = Go(name, parent).AddComponent<InputField>();
            if (changed != null) f.onValueChanged.AddListener(_ => changed());
            return f;
        }
        /// <summary>
        /// Mono, 44100 Hz, not streamed. The sample count is 44100 × seconds, truncated. The 0.5 s
        /// default gives 22050 samples; the 90 s theme gives 3 969 000.
        /// </summary>
        static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
        /// <summary>
        /// playAutomatically is off, so nothing animates at load until a script plays the clip. The
        /// clip is given the name, length and wrap mode passed in.
        /// </summary>
        static Animation Anim(GameObject g, string clip, WrapMode mode = WrapMode.Once, float length = 0.5f)
        {
            var a = g.AddComponent<Animation>();
            a.playAutomatically = false;
            a.clip = new AnimationClip { name = clip, length = length, wrapMode = mode };
            return a;
        }
        /// <summary>
        /// Adds a further clip under its own name and returns the same Animation, so a default clip
        /// and extra ones can be chained on one object.
        /// </summary>
        static Animation AddClip(Animation a, string clip, WrapMode mode = WrapMode.Once, float length = 0.5f)
        {
            a.AddClip(new AnimationClip { name = clip, length = length, wrapMode = mode }, clip);
            return a;
        }
        /// <summary>
        /// Screens start inactive unless asked otherwise. Only the level menu and the game screen
        /// are built active.
        /// </summary>
        static UIScreen Screen(Transform canvas, string name, bool active = false) => Go(name, canvas, active).AddComponent<UIScreen>();

        /// <summary>A block of a level: scaled by the generator, with a mesh renderer the code retiles.</summary>
        static GameObject Tile<T>(string name, int blockType, bool collider, bool trigger = false, Action<T> set = null) where T : WorldBlock
        {
            // The tile is a root object and becomes a prefab only at the end, after its renderer,
            // optional collider and block component are in place.
            var g = Go(name);
            // Each tile gets its own material and a 1×1 texture named after the tile, so retiling
            // one tile kind does not touch another's material.
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { mainTexture = new Texture2D(1, 1) { name = name } };
            // trigger matters only when collider is true. A tile without a collider ignores it.
            if (collider) g.AddComponent<BoxCollider2D>().isTrigger = trigger;
            // The block type is written after set has run, so a set callback cannot override it.
            var b = Add(g, set);
            // blockType is written only when a component came back.
            if (b != null) b.blockType = blockType;
            return Engine.MakePrefab(g);
        }

        /// <summary>
        /// Every pickup has a trigger collider, so the player passes through it. The Idle Particles
        /// child is created after the pickup component.
        /// </summary>
        static GameObject Pickup<T>(string name, Action<T> set) where T : Pickable
        {
            var g = Go(name);
            g.AddComponent<MeshRenderer>();
            g.AddComponent<BoxCollider2D>().isTrigger = true;
            Add(g, set);
            Go("Idle Particles", g.transform).AddComponent<ParticleSystem>();
            return Engine.MakePrefab(g);
        }

        /// <summary>A ragdoll: the body (the root, whose position the game follows) with a head, arms and legs, each joined to
        /// it by a hinge (they move as one), on the Player layer, with the particle children the limb controller looks up. Heavy
        /// limbs with a fly force to match (the controller shares it among the limbs): a held touch lifts it steadily and the
        /// death's kick scatters the parts only a little.</summary>
        static GameObject Character(string name, AudioClip death, AudioClip hit)
        {
            // The root doubles as the body: Limb with a null name configures root itself instead
            // of creating a child.
            var root = Go(name);
            // Each part is kinematic with mass 90 and a box collider of the given size, and
            // carries a Limb component. The body's rigidbody is the one the other parts hinge to.
            Rigidbody2D Limb(string n, Vector3 at, Vector2 size)
            {
                var g = n == null ? root : Go(n, root.transform);
                g.transform.localPosition = at;
                // NameToLayer looks the layer up by name. Every part, the body included, goes on
                // the same layer.
                g.layer = LayerMask.NameToLayer("Player");
                var rb = g.AddComponent<Rigidbody2D>();
                rb.isKinematic = true;
                rb.mass = 90;
                g.AddComponent<BoxCollider2D>().size = size;
                g.AddComponent<global::Limb>();
                return rb;
            }
            var body = Limb(null, Vector3.zero, new Vector2(0.5f, 0.6f));
            // Each tuple is name, local x and y, then collider width and height. For example, the
            // head sits 0.5 above the body's centre, and the body's 0.6 height reaches only 0.3
            // up, so the parts are spread around the body rather than stacked on it.
            foreach (var (n, x, y, w, h) in new[] { ("Head", 0f, 0.5f, 0.4f, 0.4f), ("Left Arm", -0.35f, 0.05f, 0.2f, 0.5f),
                ("Right Arm", 0.35f, 0.05f, 0.2f, 0.5f), ("Left Leg", -0.13f, -0.55f, 0.2f, 0.5f), ("Right Leg", 0.13f, -0.55f, 0.2f, 0.5f) })
            {
                // The hinge goes on the limb, not the body, and connects to the body's rigidbody.
                // The limb's own Limb component then gets a reference to that joint.
                var joint = Limb(n, new Vector3(x, y, 0), new Vector2(w, h)).gameObject.AddComponent<HingeJoint2D>();
                joint.connectedBody = body;
                joint.GetComponent<global::Limb>().ownJoint = joint;
            }
            // The three particle children are named objects with their own marker components, made
            // before LimbController is added.
            Add<MoveParticles>(Go("Move Particles", root.transform)).gameObject.AddComponent<ParticleSystem>();
            Add<HitParticles>(Go("Hit Particles", root.transform)).gameObject.AddComponent<ParticleSystem>();
            Add<DeathExplosion>(Go("Death Explosion", root.transform)).gameObject.AddComponent<ParticleSystem>();
            // pressFlyForce is (140, 420), three times as much upward as sideways. The death and
            // hit sound arrays hold exactly one clip each, taken from the arguments.
            Add<LimbController>(root, l => { l.keepPressedToFly = true; l.pressFlyForce = new Vector2(140, 420); l.characterDeathSounds = new[] { death }; l.characterHitSounds = new[] { hit }; });
            return Engine.MakePrefab(root);
        }

        // ---- scene 0: the game ----
        static readonly (string name, bool special, int price, bool free, int unlock)[] Characters =
        {
            ("Rocko", false, 0, true, 0), ("Blip", false, 0, false, 0), ("Nova", false, 0, false, 1), ("Grub", false, 0, false, 2),
            ("Zed", false, 0, false, 3), ("Pip", false, 0, false, 3), ("King", true, 5000, false, 1), ("Ghost", true, 0, true, 2),
        };

        /// <summary>
        /// Builds scene 0 as a flat sequence: learning canvas, camera, background, the Game
        /// singletons, timers, levels, generator, characters, then the menu canvas. Fields that
        /// point across these parts are wired as each part is made.
        /// </summary>
        static void Game()
        {
            // The learning canvas first, so its Starts (the mathlab hooking the registration) run before the game's
            // SyranexIntegration opens the learning screens.
            Learning();
            var cam = Go("Main Camera");
            cam.tag = "MainCamera";
            // The camera sits 10 units in front of the z = 0 plane the level is built on.
            cam.transform.position = new Vector3(0, 0, -10);
            cam.AddComponent<Camera>();
            cam.AddComponent<CameraFollow>();

            var background = Go("Background");
            // The three layers are children created before BackgroundImage is added to their
            // parent.
            for (int i = 1; i <= 3; i++) Go("Background " + i, background.transform).AddComponent<MeshRenderer>();
            background.AddComponent<BackgroundImage>();

            // Singletons the scripts find; the save and the events first, as everything else reads them in Awake.
            var game = Go("Game");
            // t is the parent for the timers, audio objects, levels, generator and characters
            // below, so they all hang under Game.
            var t = game.transform;
            game.AddComponent<SaveGame>();
            game.AddComponent<EventDelegateCreator>();
            game.AddComponent<ApplicationController>();
            game.AddComponent<AnalyticsController>();
            // Four intervals, in ascending order.
            Add<TimedAnalytics>(game, x => x.intervalMinutes = new[] { 5, 10, 20, 40 });
            game.AddComponent<AdDisplayer>();
            game.AddComponent<IAPInitializer>();
            Add<LoginController>(game, x => x.autoLogin = true);
            game.AddComponent<GameServicesController>();
            game.AddComponent<LeaderBoards>();
            game.AddComponent<Achievements>();
            Add<ShareController>(game, x => x.shareText = "Look at my ragdoll!");
            game.AddComponent<RateMyApp>();
            game.AddComponent<RateMyAppTrigger>();
            game.AddComponent<AutoLocalization>();
            // The currency name "lives" must match the CurrencyText targets on the menu and game
            // screens. lives is also the currency the prize bar follows.
            var lives = Add<LivesController>(game, x => x.currencyName = "lives");
            // A second currency on the same object, kept apart from lives by its name.
            Add<GamesPlayed>(game, x => x.currencyName = "gamesPlayedGift");

            // Each timer is a child of Game. Interval and target are written first, then the extra
            // set, so the extra set can override them.
            T Timer<T>(string name, float interval, int to, Action<T> set = null) where T : Timer
                => Add<T>(Go(name, t), x => { x.countdownInterval = interval; x.countTimerTo = to; set?.Invoke(x); });
            // Interval 0 and target 0 with endlessTimer set. This is the only timer configured as
            // endless.
            Timer<LevelTimer>("Level Timer", 0, 0, x => x.endlessTimer = true);
            // The three cooldown timers share interval 1 and differ in target (600, 1800 and 600).
            // The last two also count time spent unfocused.
            Timer<LivesCooldownTimer>("Lives Cooldown Timer", 1, 600);
            var waitLivesTimer = Timer<WaitLivesTimer>("Wait Lives Timer", 1, 1800, x => x.addTimeBetweenPlays = x.addUnfocusTime = true);
            var adTimer = Timer<AdTimer>("Ad Timer", 1, 600, x => x.addUnfocusTime = true);
            // The gift timer counts to 0 and also adds time between plays.
            var dailyGiftTimer = Timer<DailyGiftTimer>("Daily Gift Timer", 1, 0, x => x.addTimeBetweenPlays = x.addUnfocusTime = true);

            var music = Go("Music", t).AddComponent<AudioSource>();
            music.loop = true;
            // Music and one-shot sounds get separate AudioSources. Only the music one loops. The
            // theme clip is 90 s long.
            var sound = Add<SoundController>(game, x => { x.musicSource = music; x.genericAudioSource = Go("Sounds", t).AddComponent<AudioSource>(); x.originalMusic = Clip("Theme", 90); });
            var gameController = Add<GameController>(game, x => { x.playerWinSound = Clip("Win"); x.playerLooseSound = Clip("Loose"); });

            // Levels: one per level map, the level objects children of the level controller in map order. They are made
            // before it, so their Starts (which load the saved completion) run before its Start finds the current level.
            int levelCount = 0;
            while (Resources.Load<TextAsset>("Levels/Level" + (levelCount + 1)) != null) levelCount++;
            // The count comes from the loop above, which stops at the first missing map. With
            // Level1 to Level3 present and Level4 absent it is 3, even if a Level5 exists.
            var levels = new LevelObject[levelCount];
            for (int i = 0; i < levelCount; i++)
                levels[i] = Add<LevelObject>(Go("Level " + (i + 1)), x => { x.levelIndex = i; x.usesJSON = true; });
            // The controller is created after its levels and then adopts them. SetParent in array
            // order makes the child order match the map order.
            var levelController = Go("Levels", t).AddComponent<LevelController>();
            foreach (var l in levels) l.transform.SetParent(levelController.transform, false);
            // Links each level to the next. The last level keeps no next level.
            for (int i = 0; i + 1 < levelCount; i++) levels[i].nextLevelObject = levels[i + 1];

            // The level generator with one tilemap per level (shared tile prefabs, own background) and the block prefabs.
            var ground = Tile<WorldBlock>("Ground", 0, true);
            // The filler tile has no collider, while ground and hazard do. Hazard differs from
            // ground only in its block type, 1.
            var filler = Tile<WorldBlock>("Filler", 0, false);
            var hazard = Tile<WorldBlock>("Hazard", 1, true);
            var pickSound = Clip("Pick");
            var diamond = Pickup<PickableDiamond>("Diamond", x => x.playOnPick = pickSound);
            // The gravity pickup sets a gravity scale of −1. Both pickups share one pick clip.
            var gravity = Pickup<PickableGravity>("Gravity", x => { x.playOnPick = pickSound; x.gravityScale = -1; });
            var generator = Add<JSONLevelGenerator>(Go("Level Generator", t), x =>
            {
                // The maps are loaded again with the same names, so jsonFiles[0] is Level1. The
                // array length matches levelCount because both stop at the same first gap.
                x.jsonFiles = Enumerable.Range(1, levelCount).Select(i => Resources.Load<TextAsset>("Levels/Level" + i)).ToArray();
                x.endlessScrollingX = Enumerable.Repeat(true, levelCount).ToArray();
                // The milestone is a trigger with block type 0.
                x.milestoneObject = Tile<MilestoneBlock>("Milestone", 0, true, true);
                // Start (type 2) has no collider. Finish (type 3) is a trigger, so it is detected
                // without blocking the player.
                x.levelTerminalObjects = new[] { Tile<TerminalBlock>("Start", 2, false), Tile<TerminalBlock>("Finish", 3, true, true) };
                // One particle prefab per level. The ParticleSystem is added to each prefab after
                // MakePrefab has returned it.
                x.particleSystems = Enumerable.Range(1, levelCount).Select(i => Engine.MakePrefab(Go("Lava Particles " + i))).ToArray();
                foreach (var p in x.particleSystems) p.AddComponent<ParticleSystem>();
            });
            // Assigned after Add returns, outside its set callback. Each tilemap is a child of the
            // generator, one per level in the same order as jsonFiles.
            generator.tilemaps = Enumerable.Range(1, levelCount).Select(i => Add<Tilemap>(Go("Tilemap " + i, generator.transform), m =>
            {
                m.backgroundSprite = Sprite.Blank("Background " + i);
                // Ground and ground-top share one array instance, as do filler and hazard filler,
                // so changing an element through one field changes it for the other too.
                m.groundVariations = m.groundTopVariations = new[] { ground };
                m.fillerVariations = m.hazardFillerVariations = new[] { filler };
                m.hazardVariations = new[] { hazard };
                m.pickableVariations = new[] { diamond, gravity };
            })).ToArray();

            // Characters: the first one free and owned, basic ones for the prize machine, two special ones.
            var charactersController = Go("Characters", t).AddComponent<CharactersController>();
            // Index i becomes the character's uniqueIndex, and the same order drives the shop
            // slots built later.
            for (int i = 0; i < Characters.Length; i++)
            {
                var c = Characters[i];
                // As with the levels, the lambda runs inside Add, so it sees the current i and the
                // matching tuple.
                Add<GameCharacter>(Go("Character " + i, charactersController.transform), x =>
                {
                    x.uniqueIndex = i; x.characterName = c.name;
                    x.isSpecialCharacter = c.special; x.specialCharacterPrice = c.price; x.isFreeCharacter = c.free;
                    // Only index 0 is owned from the start.
                    x.initiallyBought = i == 0; x.unlockLevel = c.unlock; x.displayImage = Sprite.Blank(c.name);
                    // Every character gets its own ragdoll prefab and two clips named after it,
                    // such as "Rocko Death" and "Rocko Hit".
                    x.characterObject = Character(c.name, Clip(c.name + " Death"), Clip(c.name + " Hit"));
                });
            }
            Add<WorldController>(game, x => x.defaultBackground = Sprite.Blank("Default Background"));
            // Kept in a variable so its fly target can be set once the game screen's lives icon
            // exists.
            var pickables = game.AddComponent<PickableController>();
            game.AddComponent<HazardParticleSystems>();
            // The heart animation for both sound components is filled in later, after the heart
            // object exists on the main screen.
            var levelSounds = Add<LevelObjectButtonSounds>(game, x => { x.buyLevelSound = Clip("Buy Level"); x.selectLevelSound = Clip("Select Level"); x.cannotPlaySound = Clip("Cannot Play"); x.cannotBuyNoMoneySound = Clip("No Money"); x.cannotBuyNoReachSound = Clip("No Reach"); });
            var itemSounds = Add<CharacterScreenItemSounds>(game, x => { x.buySound = Clip("Buy"); x.cannotBuySound = Clip("Cannot Buy"); x.selectCharacterSound = Clip("Select"); });
            var earnCurrency = game.AddComponent<EarnCurrencyEffectCreator>();
            var earnCharacter = game.AddComponent<EarnCharacterEffectCreator>();
            var suggestions = Add<SpecialSuggestions>(game, x => x.offerAppearSound = Clip("Offer"));
            var livesWatcher = game.AddComponent<LivesWatcher>();
            var dailyGift = game.AddComponent<DailyGift>();
            // The two notifications differ only in name, title and body.
            Add<DailyGiftNotification>(game, x => { x.notificationName = "dailyGift"; x.notificationTitle = "Your daily gift is ready"; x.notificationBody = "Come and get your diamonds!"; });
            Add<NoPlayNotification>(game, x => { x.notificationName = "noPlay"; x.notificationTitle = "We miss you"; x.notificationBody = "Free diamonds are waiting for you"; });
            // A promotion window of the past: it opens the gift screen only on a first launch inside the window.
            var dateGift = Add<DateBasedGift>(game, x => { x.dateStart = "2017-12-20"; x.dateEnd = "2018-01-07"; x.giftAmount = 2000; x.giftName = "christmasGift"; x.giftTextString = "Merry Christmas! Here are 2000 diamonds."; });
            var tutorial = game.AddComponent<TutorialArrows>();
            var integration = game.AddComponent<SyranexIntegration>();
            game.AddComponent<BuildSettings>();
            // The loader sits on its own root object, not under Game.
            Go("Loader").AddComponent<Loader>();

            // ---- the menu canvas ----
            var canvas = UiRoot("Canvas");
            // The canvas root takes the controller and all three screen-logic components. Each
            // logic component's target screen is assigned later, as its screen is built.
            var c0 = canvas.transform;
            var ui = canvas.AddComponent<UIController>();
            var mainLogic = canvas.AddComponent<MainScreenLogic>();
            var gameLogic = canvas.AddComponent<GameScreenLogic>();
            var charactersLogic = canvas.AddComponent<CharacterScreenLogic>();

            // The level menu (active at load, like the game screen that BuildSettings hides at Start).
            var main = Screen(c0, "MainScreen", true);
            var m0 = main.transform;
            // The lives counter opens the no-lives screen (its ad refill and the buy buttons).
            Add<Button>(Add<CurrencyText>(Txt(m0, "Lives").gameObject, x => x.targetCurrencyName = "lives").gameObject, x => x.onClick.AddListener(livesWatcher.ShowNoLivesPanel));
            var heart = Go("Heart", m0);
            // The heart's default clip plays once. "Heart Bounce" is added as a looping extra
            // under its own name.
            AddClip(Anim(heart, "Heart Bounce Once"), "Heart Bounce", WrapMode.Loop);
            var levelButtons = Go("Level Buttons", m0);
            // Item objects are named "Level 1", "Level 2", and so on, while their parts drop the
            // space. For i = 0 they are "Level1 Complete", "Level1 Time" under "Level1 Time Row",
            // "Level1 Play", "Level1 Locked" and "Level1 Leaderboard".
            for (int i = 0; i < levelCount; i++)
            {
                var item = Go("Level " + (i + 1), levelButtons.transform);
                var n = "Level" + (i + 1);
                Txt(item.transform, n + " Complete");
                Txt(Go(n + " Time Row", item.transform).transform, n + " Time");
                Btn(item.transform, n + " Play");
                var locked = Btn(item.transform, n + " Locked");
                // The locked button carries a kinematic Rigidbody2D, so physics does not move it.
                locked.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
                Txt(Go(n + " Price Tag", locked.transform).transform, n + " Price");
                Btn(item.transform, n + " Leaderboard");
                // LevelObjectButton is added after all the item's parts exist. Its index is the
                // same zero-based i as the level object's levelIndex.
                Add<LevelObjectButton>(item, x => x.index = i);
            }
            var charactersButton = Btn(m0, "CharactersButton");
            Anim(charactersButton.gameObject, "Bounce", WrapMode.Loop);
            // The notification child starts hidden.
            Add<CharactersButtonAttention>(charactersButton.gameObject, x => x.notificationObject = Go("Characters Notification", charactersButton.transform, false));
            charactersButton.gameObject.AddComponent<CharactersButton>();
            var giftButton = Btn(m0, "DailyGiftButton", dailyGift.ClickDailyGiftButton);
            var giftCooldown = Go("Daily Gift Cooldown", giftButton.transform, false);
            // The cooldown and ready displays both start inactive. The timer button follows the
            // daily gift timer and has no outside buttons.
            var giftTimerButton = Add<TimerButton>(giftButton.gameObject, x =>
            {
                x.outsideButtons = new Button[0]; x.timerToFollow = dailyGiftTimer; x.timerCooldownDisplay = giftCooldown; x.timerCooldownText = Txt(giftCooldown.transform, "Daily Gift Time");
                x.afterCooldownDisplay = Go("Daily Gift Ready", giftButton.transform, false);
            });
            // The gift logic is given the array holding this single timer button.
            dailyGift.dailygiftTimerButtons = new[] { giftTimerButton };
            var prizeBar = Go("Prize Bar", m0);
            var fill = Img(prizeBar.transform, "Prize Fill");
            Anim(fill.gameObject, "Fill");
            var prizeButton = Btn(prizeBar.transform, "PrizeButton");
            prizeButton.gameObject.AddComponent<RawImage>();
            Anim(prizeButton.gameObject, "Heart Bounce", WrapMode.Loop);
            // The bar follows the lives currency. Its prize screen is only assigned once that
            // screen is built further down.
            var prizeBarButton = Add<WinPrizeBarButton>(prizeBar, x => { x.fillBarImage = fill; x.currencyToFollow = lives; });
            prizeButton.onClick.AddListener(prizeBarButton.ClickPrizeButton);
            // Both toggles pass true.
            var musicButton = Btn(m0, "MusicButton", () => sound.ToggleMusic(true));
            Add<MusicButton>(musicButton.gameObject, x => { x.musicOnButton = Sprite.Blank("Music On"); x.musicOffButton = Sprite.Blank("Music Off"); });
            var soundsButton = Btn(m0, "SoundsButton", () => sound.ToggleSounds(true));
            Add<SoundsButton>(soundsButton.gameObject, x => { x.soundsOnIcon = Sprite.Blank("Sounds On"); x.soundsOffIcon = Sprite.Blank("Sounds Off"); });
            Add<LeaderBoardOpenButton>(Btn(m0, "LeaderboardButton").gameObject, x => x.leaderboardName = "leaderboardTotalCompletion");
            // The controller is looked up when the button is clicked, not when the scene is built.
            Btn(m0, "AchievementsButton", () => UnityEngine.Object.FindObjectOfType<GameServicesController>().ShowAchievementsUI());
            var share = Btn(m0, "SharePrizeButton");
            // The prize text is a child of the first and only share prize image.
            var sharePrize = Add<SharePrize>(share.gameObject, x => { x.sharePrizeImages = new[] { Go("Share Prize Image", share.transform) }; x.prizeText = Txt(x.sharePrizeImages[0].transform, "Share Prize"); });
            share.onClick.AddListener(sharePrize.ClickShare);
            var sony = Btn(m0, "SonyButton");
            Txt(sony.transform, "Sony Label", "Special reward");
            // The label text is set here. The click runs ClickButton on the component added to the
            // same button.
            sony.onClick.AddListener(sony.gameObject.AddComponent<SonyButton>().ClickButton);
            // Btn is the component type here, distinct from the static helper used for the inner
            // call. Its scene field is 1, the slot the Example builder was registered in.
            Add<Btn>(Btn(m0, "SceneButton").gameObject, x => x.scene = 1);
            Add<VersionNumberText>(Txt(m0, "Version").gameObject);
            // Both calls go through lambdas, so integration's methods are resolved only on click.
            Btn(m0, "MathlabButton", () => integration.BackToMathlab());
            Btn(m0, "ShopButton", () => integration.OpenShop());
            var quit = Btn(m0, "QuitButton");
            quit.gameObject.AddComponent<BackButton>();
            // The quit button also carries BackButton. Its click runs QuitGame on the QuitButton
            // component added in the same expression.
            quit.onClick.AddListener(quit.gameObject.AddComponent<QuitButton>().QuitGame);
            mainLogic.targetScreen = main;
            mainLogic.levelObjectButtonsContainer = levelButtons;
            // One Animation instance is shared by both sound components.
            levelSounds.heartBounceOnceAnimation = itemSounds.heartBounceOnceAnimation = heart.GetComponent<Animation>();

            // The game screen: the playing overlay and the round's result.
            var gameScreen = Screen(c0, "GameScreen", true);
            // The game screen has two halves. Game On is active during play. Game Over starts
            // hidden and holds the result texts and buttons.
            var g0 = gameScreen.transform;
            var gameOn = Go("Game On", g0);
            // The lives icon is the target for both the earn-currency effect and picked-up items.
            var flyTarget = Go("Lives Icon", gameOn.transform);
            Add<CurrencyText>(Txt(gameOn.transform, "Game Lives").gameObject, x => x.targetCurrencyName = "lives");
            // The control arrows start hidden. They are shared by the learning integration and the
            // tutorial.
            var arrows = Go("Control Arrows", gameOn.transform, false);
            // The back button and the Menu button both call StopPlaying.
            var gameBack = Btn(gameOn.transform, "GameBackButton", gameController.StopPlaying);
            gameBack.gameObject.AddComponent<BackButton>();
            // WorldController.instance is read at click time, after the controller added above has
            // had a chance to set it.
            Btn(gameOn.transform, "GiveUpButton", () => WorldController.instance.KillPlayer());
            var gameOver = Go("Game Over", g0, false);
            var g1 = gameOver.transform;
            gameLogic.levelNumberText = Txt(g1, "Level Number");
            gameLogic.completeText = Txt(g1, "Complete");
            gameLogic.levelRecord = Go("Level Record", g1, false);
            Txt(gameLogic.levelRecord.transform, "Record Label", "Record!");
            // Starts hidden with its default text.
            gameLogic.encouragementText = Txt(g1, "Encouragement", "Level complete!", false);
            var timerDisplay = Go("Timer Display", g1);
            Btn(g1, "RestartButton", gameController.RestartGame);
            var nextDisplay = Go("Next Level Display", g1, false);
            Btn(nextDisplay.transform, "NextLevelButton", gameController.StartNextLevel);
            var noNextDisplay = Go("No Next Level Display", g1, false);
            Btn(g1, "PlayButton").gameObject.AddComponent<DynamicPlayButton>();
            Btn(g1, "MenuButton", gameController.StopPlaying);
            Btn(g1, "AskQuestionsButton", () => integration.AskSingleQuestion());
            gameLogic.targetScreen = gameScreen;
            gameLogic.gameOverUI = gameOver; gameLogic.gameOnUI = gameOn;
            gameLogic.timerTextDisplay = timerDisplay;
            gameLogic.timerText = Txt(timerDisplay.transform, "Level Time");
            // The best-time text starts hidden, next to the level time in the same display.
            gameLogic.timerTextBest = Txt(timerDisplay.transform, "Best Time", "Best time!", false);
            gameLogic.nextLevelDisplay = nextDisplay; gameLogic.noNextLevelDisplay = noNextDisplay;
            gameLogic.inGameTimerText = Txt(gameOn.transform, "Game Time");

            // Out of lives: wait for the refill, watch an ad, or buy diamonds.
            var noLives = Screen(c0, "NoLivesScreen");
            // The panel and the wait panel sit side by side under the screen. The wait panel
            // starts hidden.
            var noLivesPanel = Go("No Lives Panel", noLives.transform);
            var waitTimer = Btn(noLivesPanel.transform, "WaitLivesButton");
            var waitCooldown = Go("Wait Cooldown", waitTimer.transform);
            // The cooldown display starts active here, unlike the ad and gift cooldowns.
            Add<TimerButton>(waitTimer.gameObject, x => { x.outsideButtons = new Button[0]; x.timerToFollow = waitLivesTimer; x.timerCooldownDisplay = waitCooldown; x.timerCooldownText = Txt(waitCooldown.transform, "Wait Time"); });
            var watchAd = Btn(noLivesPanel.transform, "WatchAdButton", livesWatcher.ClickShowVideo);
            Txt(watchAd.transform, "Ad Lives").gameObject.AddComponent<AdLivesText>();
            var adCooldown = Go("Ad Cooldown", watchAd.transform, false);
            Add<TimerButton>(watchAd.gameObject, x => { x.outsideButtons = new Button[0]; x.timerToFollow = adTimer; x.timerCooldownDisplay = adCooldown; x.timerCooldownText = Txt(adCooldown.transform, "Ad Time"); });
            // Each foreach pass has its own product variable, so each of the three buttons buys
            // its own product rather than the last one.
            foreach (var (size, product) in new[] { ("Small", "qs.tfh.diamonds_small"), ("Medium", "qs.tfh.diamonds_medium"), ("Large", "qs.tfh.diamonds_large") })
                Btn(noLivesPanel.transform, "Buy" + size + "DiamondsButton", () => IAPController.instance.BuyProduct(product));
            var waitPanel = Go("Wait Panel", noLives.transform, false);
            Btn(waitPanel.transform, "CollectLivesButton", livesWatcher.ClickWaitLives);
            // The back button returns to whichever screen the controller shows as previous.
            var noLivesBack = Btn(noLives.transform, "NoLivesBackButton", () => ui.ShowPreviousScreen());
            noLivesBack.gameObject.AddComponent<BackButton>();
            // Both panels are handed to LivesWatcher, the same component whose methods the
            // watch-ad and collect buttons call.
            livesWatcher.noLivesPanel = noLivesPanel; livesWatcher.waitPanel = waitPanel;

            // The lives offer after many deaths.
            var offer = Screen(c0, "OfferScreen");
            // The offer content starts hidden inside the screen. The close button is outside it,
            // so the screen can be closed while the content is hidden.
            var livesOffer = Go("Lives Offer", offer.transform, false);
            suggestions.livesOfferGameObject = livesOffer;
            suggestions.livesOfferAmountText = Txt(livesOffer.transform, "Offer Amount");
            Btn(livesOffer.transform, "WatchOfferButton", suggestions.ClickShowVideo);
            Btn(offer.transform, "CloseOfferButton", suggestions.CloseOffer).gameObject.AddComponent<BackButton>();

            // The character shop: rows of four, paged by the scroll snap.
            var characters = Screen(c0, "CharactersScreen");
            var rows = Go("Character Rows", characters.transform);
            rows.AddComponent<ScrollSnap>();
            for (int i = 0; i < Characters.Length; i++)
            {
                // A new row starts at every fourth character; otherwise the existing row is
                // fetched by index. i = 5 gives GetChild(1), "Row 2", and 8 characters make two
                // full rows. This relies on rows holding nothing but these Row children, in
                // creation order.
                var row = i % 4 == 0 ? Go("Row " + (i / 4 + 1), rows.transform) : rows.transform.GetChild(i / 4).gameObject;
                // Slots are made in the same order as the GameCharacter objects, so slot k sits at
                // position k across the rows.
                CharacterItem(row.transform, Characters[i].name);
            }
            var shareShot = Btn(characters.transform, "ShareScreenshotButton");
            Go("Share Icon", shareShot.transform).AddComponent<RawImage>();
            Txt(shareShot.transform, "Share Amount");
            shareShot.gameObject.AddComponent<ShareButton>();
            Btn(characters.transform, "CharactersBackButton", () => ui.ShowPreviousScreen()).gameObject.AddComponent<BackButton>();
            charactersLogic.targetScreen = characters;
            // The characters button opens this screen through the UI controller, added only now
            // that the screen exists.
            charactersButton.onClick.AddListener(() => ui.SwitchScreen(characters));

            // The prize machine: a random basic character for the prize price.
            var prize = Screen(c0, "PrizeScreen");
            var prizePrice = Txt(prize.transform, "Prize Price");
            // The price text is created before the component, so set can hand it over.
            var prizeLogic = Add<DailyGiftScreen>(prize.gameObject, x => x.priceText = prizePrice);
            Btn(prize.transform, "PrizeMachineButton", prizeLogic.ClickGiftButton);
            Btn(prize.transform, "PrizeBackButton", () => ui.ShowPreviousScreen()).gameObject.AddComponent<BackButton>();
            // This completes the link left open when the prize bar was built.
            prizeBarButton.prizeScreen = prize;

            // The date-based gift.
            var giftScreen = Screen(c0, "GiftScreen");
            dateGift.giftScreen = giftScreen;
            dateGift.giftText = Txt(giftScreen.transform, "Gift Text");
            // The claim button has no listener here; it is handed to the date-based gift
            // component.
            dateGift.giftButton = Btn(giftScreen.transform, "ClaimGiftButton");

            // The learning screen: the learning canvas shows over it.
            var mathlab = Screen(c0, "MathlabScreen");
            integration.mathLabScreen = mathlab;
            integration.gameScreen = gameScreen.gameObject;
            integration.controlArrows = arrows;
            // The integration gets the game screen's back button object, not the Button component.
            integration.backButton = gameBack.gameObject;
            // This button is placed in the Game Over group but made here, where integration's
            // screens are wired. The Button is kept on integration.
            integration.AskCurrencyGoalButton = Btn(g1, "AskCurrencyGoalButton", () => integration.AskCurrencyGoalQuestion());
            tutorial.tutorialArrowContainer = arrows;

            // Effects shown over everything, and the loading fade (a root group, a contents group, the splash animation).
            var effects = Go("Effects", c0);
            earnCurrency.effectParent = effects.transform;
            earnCurrency.smallCurrencyTarget = flyTarget.transform;
            earnCurrency.effectPrefab = EarnCurrencyEffect(sound);
            // The character effect parent starts hidden.
            var characterEffects = Go("Character Effects", c0, false);
            earnCharacter.effectParent = characterEffects.transform;
            earnCharacter.effectPrefab = EarnCharacterEffect();
            // The fade is the canvas's last child, so it covers everything until cleared. The
            // splash inside has its own CanvasGroup, so the splash can fade apart from the whole
            // fade.
            var fade = Go("LoadingScreen", c0);
            fade.AddComponent<CanvasGroup>();
            var splash = Go("Splash", fade.transform);
            splash.AddComponent<CanvasGroup>();
            Txt(splash.transform, "Loading Text", "Loading...");
            // The splash clip lasts 1 s, twice the default length.
            Anim(Go("Splash Character", splash.transform), "Loading Splash", WrapMode.Once, 1f);
            gameController.fadeScreenObject = fade;

            // These four screens are the only ones given to the controller directly. The others
            // are reached through the buttons and components wired above.
            ui.mainScreen = main; ui.gameScreen = gameScreen; ui.noLivesScreen = noLives; ui.offerScreen = offer;
            pickables.flyTarget = flyTarget;
        }

        /// <summary>A slot of the character shop, with the parts CharacterScreenItem reads; it learns its character from
        /// its place in the rows (the parts are named after that character, so each can be clicked).</summary>
        static void CharacterItem(Transform row, string name)
        {
            // Every part's name begins with the character's name, so parts of different slots do
            // not share names.
            var g = Go(name, row);
            var x = g.AddComponent<CharacterScreenItem>();
            x.shadeImage = Go(name + " Shade", g.transform).AddComponent<RawImage>();
            var revealed = Go(name + " Revealed", g.transform);
            var r = revealed.transform;
            x.revealedInfoContainer = revealed;
            var display = Go(name + " Display", r);
            x.displayImage = display.AddComponent<Image>();
            // The Button is added to the display object and stored in the field named
            // buyButtonImage, so tapping the picture is a separate button from the Buy button.
            x.buyButtonImage = display.AddComponent<Button>();
            x.nameText = Txt(r, name + " Name");
            x.descriptionText = Txt(r, name + " Description");
            // Buy and Select both start hidden, as do the special and prize-machine indicators
            // below.
            x.buyButton = Btn(r, name + " Buy", active: false);
            Go(name + " Price Icon", x.buyButton.transform).AddComponent<RawImage>();
            x.priceText = Txt(x.buyButton.transform, name + " Price");
            x.specialCharacterPriceAnimation = Anim(x.buyButton.gameObject, "Price Bounce", WrapMode.Loop);
            x.selectButton = Btn(r, name + " Select", active: false);
            x.specialCharacterIndicator = Go(name + " Special", r, false);
            x.prizeMachineIndicator = Go(name + " Prize Machine", r, false);
            // The prize-machine indicator is itself clickable, and its price bounce animation sits
            // on the same object.
            x.prizeMachineIndicatorButton = x.prizeMachineIndicator.AddComponent<Button>();
            x.priceMachinePriceAnimation = Anim(x.prizeMachineIndicator, "Price Bounce", WrapMode.Loop);
            x.basicCharacterPriceText = Txt(x.prizeMachineIndicator.transform, name + " Basic Price");
            // The silhouette group starts hidden, while the revealed group and the lock image
            // start active.
            var silhouette = Go(name + " Silhouette", g.transform, false);
            x.silhouetteInfoContainer = silhouette;
            x.silhouetteDisplayButton = Btn(silhouette.transform, name + " Silhouette Display");
            x.silhouetteDescriptionButton = Btn(silhouette.transform, name + " Silhouette Description");
            x.unlockLevelText = Txt(silhouette.transform, name + " Unlock Level");
            x.lockImage = Go(name + " Lock", g.transform).AddComponent<RawImage>();
        }

        /// <summary>The big diamond reward: a fading panel, a brick that grows, the amount, small diamonds that fly to the
        /// lives counter (each adds its share) and a tap to collect.</summary>
        static GameObject EarnCurrencyEffect(SoundController sound)
        {
            // The prefab root is a UI root with a CanvasGroup. All its parts are children created
            // before MakePrefab.
            var g = UiRoot("EarnEffect");
            g.AddComponent<CanvasGroup>();
            var x = g.AddComponent<EarnCurrency>();
            x.earnSound = Clip("Earn");
            x.smallCurrencySound = Clip("Small Diamond");
            x.currencyGameObject = Go("Diamond Brick", g.transform);
            x.smallCurrencyContainer = Go("Small Diamonds", g.transform);
            // Five small diamonds, all hidden at first and kinematic, so physics does not move
            // them.
            for (int i = 1; i <= 5; i++) Go("Small Diamond " + i, x.smallCurrencyContainer.transform, false).AddComponent<Rigidbody2D>().isKinematic = true;
            x.earnText = Txt(g.transform, "Earn Amount");
            return Engine.MakePrefab(g);
        }

        /// <summary>The new character reveal: a fading panel with the character's image and name, confetti, parts that fly
        /// away on closing.</summary>
        static GameObject EarnCharacterEffect()
        {
            var g = UiRoot("CharacterEffect");
            g.AddComponent<CanvasGroup>();
            // The confetti starts hidden and is created before the EarnCharacter component.
            Go("Confetti", g.transform, false).AddComponent<ParticleSystem>();
            var x = g.AddComponent<EarnCharacter>();
            x.earnSound = Clip("Earn Character");
            x.closeSound = Clip("Close");
            x.characterImage = Img(g.transform, "Character Image");
            // The image is kinematic like the small diamonds, so physics does not move it.
            x.characterImage.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
            x.characterText = Txt(g.transform, "Character Name");
            // The close button calls ClickClose on this prefab's own EarnCharacter component.
            Btn(g.transform, "CloseEffectButton", x.ClickClose);
            return Engine.MakePrefab(g);
        }
    }
}
