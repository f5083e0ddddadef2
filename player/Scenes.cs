// The player (does Unity's part): builds each scene that the game names from the project's own components.
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.Kit;

namespace Player
{
    public static class Scenes
    {
        public static void RegisterAll()
        {
            Engine.RegisterScene("1_CityMenu", CityMenu);
            Engine.RegisterScene("2_LandsGallery", LandsGallery);
            Engine.RegisterScene("1_NFTGallery", NFTGallery);
            Engine.RegisterScene("3_BuildScene", () => Camera());
            Engine.RegisterScene("SampleScene", City);
            Engine.RegisterScene("2_CityExplore", City);
            GameScenes.Register();
        }

        internal static Camera Camera()
        {
            GameObject cam = Obj("Main Camera", null, new Vector3(0f, 1f, -10f));
            cam.tag = "MainCamera";
            return cam.AddComponent<Camera>();
        }

        /// <summary>The account panels that OpenAuthMenuButton, AccountMenuController and CityAuthManager share.</summary>
        public sealed class AuthPanels
        {
            public GameObject Login, Register, Profile, EditProfile, LoggedInAuth;
        }

        public static AuthPanels Auth(Transform canvas)
        {
            return new AuthPanels
            {
                Login = UI("LoginPanel", canvas, false),
                Register = UI("RegisterPanel", canvas, false),
                Profile = UI("ProfilePanel", canvas, false),
                EditProfile = UI("EditProfilePanel", canvas, false),
                LoggedInAuth = UI("LoggedInAuthPanel", canvas, false),
            };
        }

        private static void CityMenu()
        {
            Camera();
            GameObject canvas = Canvas("Canvas");
            Transform c = canvas.transform;
            GameObject controllers = Obj("MenuControllers");
            GameObject mainMenu = UI("MainMenu", c);
            AuthPanels auth = Auth(c);
            GameObject account = UI("AccountPanel", c);

            OpenAuthMenuButton openAuth = Add<OpenAuthMenuButton>(controllers, "mainMenu", mainMenu, "loginPanel", auth.Login,
                "registerPanel", auth.Register, "loggedInAuthPanel", auth.LoggedInAuth);
            AccountMenuController accountMenu = Add<AccountMenuController>(controllers, "loginPanel", auth.Login, "registerPanel", auth.Register,
                "profilePanel", auth.Profile, "editProfilePanel", auth.EditProfile, "accountPanel", account);
            Transform tabs = UI("Tabs", account.transform).transform;
            Button("LoginTab", tabs, "Login", accountMenu.ShowLoginTab);
            Button("RegisterTab", tabs, "Register", accountMenu.ShowRegisterTab);
            Button("ProfileTab", tabs, "Profile", accountMenu.ShowProfileTab);
            Button("EditProfileTab", tabs, "Edit Profile", accountMenu.ShowEditProfileTab);
            Button("CloseButton", tabs, "Close", accountMenu.CloseAccountPanel);
            Button("CloseAuthButton", tabs, "Back", openAuth.CloseAuthMenu);

            GameObject cityMenu = UI("CityMenu", c, false);
            Label("Title", cityMenu.transform, "City Menu");
            GameObject settings = UI("SettingsPanel", c, false);
            GameObject slide = UI("SlideMenu", c);
            slide.AddComponent<CanvasGroup>();
            Label("Title", slide.transform, "Menu");

            ViewLandsButton lands = controllers.AddComponent<ViewLandsButton>();
            GoToLandsButton gallery = controllers.AddComponent<GoToLandsButton>();
            PanelController panels = Add<PanelController>(controllers, "panel", settings);
            CityMenuManager cityMenuManager = Add<CityMenuManager>(controllers, "menuCanvas", cityMenu);
            MenuPanelController slideMenu = Add<MenuPanelController>(controllers, "menuPanel", slide);
            ExitGame exit = controllers.AddComponent<ExitGame>();
            Button("CloseButton", slide.transform, "Close", slideMenu.CloseMenu);

            GameObject walletConnector = Obj("WalletConnector");
            WalletConnector connector = Add<WalletConnector>(walletConnector);

            Button("AccountButton", mainMenu.transform, "Account", openAuth.OpenAuthMenu);
            Button("LandsButton", mainMenu.transform, "Lands", lands.OpenLands);
            Button("NFTGalleryButton", mainMenu.transform, "NFT Gallery", gallery.GoToLands);
            Button("SettingsButton", mainMenu.transform, "Settings", panels.OpenPanel);
            Button("CityMenuButton", mainMenu.transform, "City Menu", cityMenuManager.ToggleMenu);
            Button("MenuButton", mainMenu.transform, "Menu", slideMenu.OpenMenu);
            Button connect = Button("ConnectWalletButton", mainMenu.transform, "Connect Wallet", connector.ConnectWallet);
            Button("ExitButton", mainMenu.transform, "Exit", exit.Exit);

            Transform s = settings.transform;
            GraphicsSettingsManager graphics = Add<GraphicsSettingsManager>(controllers,
                "qualitySlider", Slider("QualitySlider", s), "qualityText", Label("QualityText", s),
                "resolutionSlider", Slider("ResolutionSlider", s), "resolutionText", Label("ResolutionText", s),
                "shadowsToggle", Toggle("ShadowsToggle", s), "postProcessingToggle", Toggle("PostProcessingToggle", s),
                "vSyncToggle", Toggle("VSyncToggle", s), "fpsText", Label("FPSText", s));
            Button("PerformanceButton", s, "Performance Mode", graphics.PerformanceMode);
            Button("CloseButton", s, "Close", panels.ClosePanel);

            Obj("FPSCounter").AddComponent<FPSCounter>();
            Add<WalletManager>(Obj("WalletManager"), "connectButtonGO", connect.gameObject);
            AccountScene.BuildMenu(c, auth, mainMenu, openAuth);
            UpdateScene.Build(c);
        }

        private static void LandsGallery()
        {
            Camera();
            GameObject canvas = Canvas("Canvas");
            GameObject content = UI("Content", canvas.transform);
            GameObject item = Prefab(() =>
            {
                GameObject go = UI("LandItem");
                LegacyText("Text", go.transform);
                return go;
            });
            Add<LandsGalleryManager>(Obj("LandsGalleryManager"), "contentParent", content.transform, "landItemPrefab", item);
        }

        private static void NFTGallery()
        {
            Camera();
            GameObject canvas = Canvas("Canvas");
            GameObject content = UI("Content", canvas.transform);
            GameObject item = Prefab(() =>
            {
                GameObject go = UI("NFTButton");
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                LegacyText("Text", go.transform);
                return go;
            });
            NFTGalleryManager manager = Add<NFTGalleryManager>(Obj("NFTGalleryManager"), "contentParent", content.transform, "nftButtonPrefab", item);
            Button build = Button("BuildButton", canvas.transform, "Build", manager.OnBuild);
            Button teleport = Button("TeleportButton", canvas.transform, "Teleport", manager.OnTeleport);
            build.gameObject.SetActive(false);
            teleport.gameObject.SetActive(false);
            Set(manager, "buildButton", build, "teleportButton", teleport);
        }

        private static void City()
        {
            Camera cam = Camera();
            GameObject player = Obj("Player", null, new Vector3(0f, 1f, 0f));
            player.tag = "Player";
            cam.transform.SetParent(player.transform, false);
            Cube("Ground", null, new Vector3(0f, -0.5f, 0f), new Vector3(1000f, 1f, 1000f));
            Transform canvas = Canvas("Canvas").transform;
            AccountScene.BuildCity(canvas, player);
            CityServicesScene.Build(canvas, player);
            GameScenes.BuildCity(canvas, player);
            CityWorldScene.Build(canvas, player);
            CityMovementScene.Build(canvas, player);
            MultiplayerScene.Build(canvas, player);
        }
    }
}
