// The player (does Unity's part): the AA game, the game center, the samples and the city's game portals.
using StandIn;
using TalroDor.AA;
using TalroDor.XXXXXXXXXX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.Kit;

namespace Player
{
    public static class GameScenes
    {
        public static void Register()
        {
            Engine.RegisterScene("Game_AA", GameAA);
            Engine.RegisterScene("GameCenter", GameCenter);
            Engine.RegisterScene("Samples", Samples);
        }

        private static void GameAA()
        {
            Scenes.Camera().gameObject.AddComponent<SetCameraColor>();
            Add<Constant>(Obj("Constant"), "BackgroundColor", new Color(0.1f, 0.2f, 0.3f), "DotColor", new Color(0.9f, 0.8f, 0.1f));
            Obj("LevelManager").AddComponent<LevelManager>();
            Obj("IntroMenu").AddComponent<IntroMenu>();
            Obj("SoundManager").AddComponent<SoundManager>();
            Obj("Utils").AddComponent<Utils>();
            Transform canvas = Canvas("Canvas").transform;
            AAGameManager manager = Obj("AAGameManager").AddComponent<AAGameManager>();
            GameExitButton exit = Obj("GameExitButton").AddComponent<GameExitButton>();
            Button("ExitButton", canvas, "Exit", manager.ExitGame);
            Button("BackToCityButton", canvas, "Back to City", exit.ExitGame);
            Transform intro = UI("IntroButtons", canvas).transform;
            Button("PlayButton", intro, "Play").gameObject.AddComponent<RotateIntroButtons>();
            Button("LevelsButton", intro, "Levels").gameObject.AddComponent<RotateIntroButtons>();
            GameObject dotsImage = UI("DotsImage", canvas);
            dotsImage.AddComponent<Image>();
            dotsImage.AddComponent<SetColorLikeTheDots>();
            LegacyText("DotsText", canvas, "AA").gameObject.AddComponent<SetColorLikeTheDots>();
            GameObject camImage = UI("CamColorImage", canvas);
            camImage.AddComponent<Image>();
            camImage.AddComponent<UpdateColorEqualCamColor>();
            LegacyText("CamColorText", canvas, "Level").gameObject.AddComponent<UpdateColorEqualCamColor>();
            OpenMoreGames more = Obj("OpenMoreGames").AddComponent<OpenMoreGames>();
            Button("MoreGamesButton", canvas, "More Games", more.OnClicked);
        }

        private static void GameCenter()
        {
            Scenes.Camera();
            GameObject spawn = Obj("SpawnPoint", null, new Vector3(40f, 1f, 25f));
            spawn.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Cube("Floor", null, new Vector3(40f, -0.5f, 25f), new Vector3(50f, 1f, 50f));
            Transform canvas = Canvas("Canvas").transform;
            Button("ReturnToCityButton", canvas, "Return to City", () => GameSceneManager.Instance.ReturnToCity());
        }

        /// <summary>The game portal, the poster and the game center entrance in the city.</summary>
        public static void BuildCity(Transform canvas, GameObject player)
        {
            Cube("GamePortal", null, new Vector3(10f, 1f, 10f), new Vector3(2f, 2f, 0.2f)).AddComponent<GamePortal>();
            Cube("GamePoster", null, new Vector3(14f, 1.5f, 10f), new Vector3(1f, 1.5f, 0.1f)).AddComponent<GamePoster>();
            GameSceneManager manager = Add<GameSceneManager>(Obj("GameSceneManager"), "player", player);
            Button("GameCenterButton", canvas, "Game Center", manager.EnterGameCenter);
        }

        private static void Samples()
        {
            Scenes.Camera();
            GameObject samples = Obj("Samples");
            Transform canvas = Canvas("Canvas").transform;

            TMP_Dropdown plain = Dropdown("Dropdown", canvas, "Option A", "Option B", "Option C");
            TMP_Dropdown withPlaceholder = Dropdown("DropdownWithPlaceholder", canvas, "Option A", "Option B", "Option C");
            withPlaceholder.placeholder = Label("Placeholder", withPlaceholder.transform, "Select...");
            withPlaceholder.SetValueWithoutNotify(-1);
            DropdownSample dropdownSample = Add<DropdownSample>(samples, "text", Label("DropdownText", canvas),
                "dropdownWithoutPlaceholder", plain, "dropdownWithPlaceholder", withPlaceholder);
            Button("ShowSelectionButton", canvas, "Show", dropdownSample.OnButtonClick);

            Input("DigitInput", canvas).inputValidator = ScriptableObject.CreateInstance<TMP_DigitValidator>();

            CoinManager coins = Add<CoinManager>(samples, "coinText", Label("CoinText", canvas, "0"));
            Button("AddCoinButton", canvas, "Add Coin", () => coins.AddCoin(1));
            Button("SampleFloatButton", canvas, "Sample Float", () => new SampleFloatClass().SampleMethod(2.5f));
            Button("SampleVector3Button", canvas, "Sample Vector3", () => new SampleVector3Class().SampleMethod(new Vector3(1f, 2f, 3f)));

            Transform[] targets = { Cube("TweenTarget1", null, new Vector3(0f, 0f, 5f)).transform, Cube("TweenTarget2", null, new Vector3(0f, 2f, 5f)).transform };
            Add<TweenManager>(Obj("TweenManager"), "targets", targets);

            GameObject mobileUI = UI("MobileUI", canvas);
            FixedJoystick fixedStick = Stick<FixedJoystick>("FixedJoystick", mobileUI.transform, new Vector3(200f, 200f, 0f));
            FloatingJoystick floatingStick = Stick<FloatingJoystick>("FloatingJoystick", mobileUI.transform, new Vector3(1600f, 200f, 0f));
            Add<Player2DExample>(Obj("Player2D"), "joystick", fixedStick);
            Add<Player3DExample>(Obj("Player3D"), "joystick", floatingStick);
            Add<JoystickToggle>(samples, "mobileUI", mobileUI, "toggleButton", Button("JoystickToggleButton", canvas, null),
                "toggleLabel", Label("JoystickToggleLabel", canvas));
            GameObject androidUI = UI("AndroidJoystickUI", canvas);
            Add<MobileJoystickVisibility>(samples, "mobileJoystickUI", androidUI);
            UI("DesktopOnlyPanel", canvas).AddComponent<DesactivateIfMobile>();

            NFTSender sender = samples.AddComponent<NFTSender>();
            TestNFTBridge bridge = samples.AddComponent<TestNFTBridge>();
            Button("SendNFTsButton", canvas, "Send NFTs", () => sender.SendNFTsToJS("101,205"));
            Button("TestNFTsButton", canvas, "Test NFTs", bridge.TestSendNFTs);
        }

        private static T Stick<T>(string name, Transform parent, Vector3 position) where T : Joystick
        {
            GameObject stick = UI(name, parent);
            GameObject background = UI("Background", stick.transform);
            background.transform.localPosition = position;
            ((RectTransform)background.transform).sizeDelta = new Vector2(200f, 200f);
            GameObject handle = UI("Handle", background.transform);
            return Add<T>(stick, "background", background.transform, "handle", handle.transform);
        }
    }
}
