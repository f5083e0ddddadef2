/*
 * Tests for the city menu scene that drive buttons, sliders, toggles and messages through a Play
 * session and check panel visibility, tween positions, stored settings, wallet state and scene
 * changes. Most tests use a single session. The graphics test keeps the first session's DataDir
 * and opens a second session on it, so settings saved in one run are read back at the next start.
 * Scene switches are followed by a short wait before Engine.CurrentScene or the new scene's
 * objects are checked.
 */
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void CityMenuTogglesAndSettingsPanelOpensAndCloses()
        {
            // The city menu button toggles its panel on each click, and the settings panel closes
            // from its own close button.
            using (Play play = new Play("1_CityMenu"))
            {
                Assert.False(play.Find("Canvas/CityMenu").activeSelf);
                play.Run("click Canvas/MainMenu/CityMenuButton");
                Assert.True(play.Find("Canvas/CityMenu").activeSelf);
                play.Run("click Canvas/MainMenu/CityMenuButton");
                Assert.False(play.Find("Canvas/CityMenu").activeSelf);

                play.Run("click Canvas/MainMenu/SettingsButton");
                Assert.True(play.Find("Canvas/SettingsPanel").activeSelf);
                play.Run("click Canvas/SettingsPanel/CloseButton");
                Assert.False(play.Find("Canvas/SettingsPanel").activeSelf);
            }
        }

        [Fact]
        public void SlideMenuAnimatesInAndOutAndClosingAClosedMenuDoesNothing()
        {
            // At rest the slide menu sits off screen at -2020, which is -1920 - 100, with alpha 0.
            using (Play play = new Play("1_CityMenu"))
            {
                RectTransform rect = (RectTransform)play.Find("Canvas/SlideMenu").transform;
                CanvasGroup group = play.Get<CanvasGroup>("Canvas/SlideMenu");
                Assert.Equal(-1920f - 100f, rect.anchoredPosition.x, 2);
                Assert.Equal(0f, group.alpha);

                play.Run("click Canvas/MainMenu/MenuButton", "wait 0.35");
                // Partway through the slide in, x lies between -1000 and -1.
                Assert.InRange(rect.anchoredPosition.x, -1000f, -1f);
                play.Run("wait 0.5");
                // After about 0.85 seconds in total the menu rests at x 0 and is fully opaque.
                Assert.Equal(0f, rect.anchoredPosition.x, 2);
                Assert.Equal(1f, group.alpha);

                play.Run("click Canvas/SlideMenu/CloseButton", "wait 0.8");
                Assert.Equal(-2020f, rect.anchoredPosition.x, 2);
                Assert.Equal(0f, group.alpha);
                // Closing slides it back to -2020, fades it out and deactivates it.
                Assert.False(rect.gameObject.activeSelf);

                play.Run("click Canvas/SlideMenu/CloseButton");
                // A close request on an already closed menu does nothing, so MENU CLOSE is logged
                // only once.
                Assert.Equal(1, play.Count("MENU CLOSE"));
            }
        }

        [Fact]
        public void TheFirstCommandsOfAScenePlayAfterItsStart()
        {
            // Commands issued with no wait, at the session start and straight after a scene
            // command, must act on the started scene.
            using (Play play = new Play("1_CityMenu"))
            {
                play.Run("click Canvas/AccountPanel/Tabs/RegisterTab");
                Assert.True(play.Find("Canvas/RegisterPanel").activeSelf);
                play.Run("scene 1_CityMenu", "click Canvas/AccountPanel/Tabs/RegisterTab");
                Assert.True(play.Find("Canvas/RegisterPanel").activeSelf);
            }
        }

        [Fact]
        public void AccountTabsSwitchAndTheAuthMenuOpensOnLogin()
        {
            using (Play play = new Play("1_CityMenu"))
            {
                // Opening the account view hides the main menu and starts on the login panel.
                play.Run("click Canvas/MainMenu/AccountButton");
                Assert.False(play.Find("Canvas/MainMenu").activeSelf);
                Assert.True(play.Find("Canvas/LoginPanel").activeSelf);

                // Switching tabs shows only the chosen panel and hides the one before it.
                play.Run("click Canvas/AccountPanel/Tabs/RegisterTab");
                Assert.True(play.Find("Canvas/RegisterPanel").activeSelf);
                Assert.False(play.Find("Canvas/LoginPanel").activeSelf);
                play.Run("click Canvas/AccountPanel/Tabs/EditProfileTab");
                Assert.True(play.Find("Canvas/EditProfilePanel").activeSelf);
                Assert.False(play.Find("Canvas/RegisterPanel").activeSelf);

                play.Run("click Canvas/AccountPanel/Tabs/CloseAuthButton");
                Assert.False(play.Find("Canvas/LoginPanel").activeSelf);
                play.Run("click Canvas/AccountPanel/Tabs/CloseButton");
                Assert.False(play.Find("Canvas/AccountPanel").activeSelf);
            }
        }

        [Fact]
        public void GraphicsSettingsApplySaveAndComeBackAtTheNextStart()
        {
            string data;
            using (Play play = new Play("1_CityMenu"))
            {
                data = play.DataDir;
                // Medium is the quality shown before any settings are changed.
                play.Run("click Canvas/MainMenu/SettingsButton");
                Assert.Equal("Quality: Medium", play.Get<TMP_Text>("Canvas/SettingsPanel/QualityText").text);
                // The quality slider snaps 3.4 to 3, which shows "High", and 0.7 on the resolution
                // slider shows as 70%. Each toggle click flips its setting, turning shadows off,
                // vsync on and post-processing off.
                play.Run("slide Canvas/SettingsPanel/QualitySlider 3.4", "slide Canvas/SettingsPanel/ResolutionSlider 0.7",
                    "click Canvas/SettingsPanel/ShadowsToggle", "click Canvas/SettingsPanel/VSyncToggle",
                    "click Canvas/SettingsPanel/PostProcessingToggle");
                Assert.Equal("Quality: High", play.Get<TMP_Text>("Canvas/SettingsPanel/QualityText").text);
                Assert.Equal("Resolution: 70%", play.Get<TMP_Text>("Canvas/SettingsPanel/ResolutionText").text);
                Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
                Assert.Equal(1, QualitySettings.vSyncCount);
                Assert.Equal(0, PlayerPrefs.GetInt("Graphics_PostProcessing", 1));

                // After just over a second the FPS readout has text, both in the panel and in an
                // OnGUI label.
                play.Run("wait 1.1");
                Assert.StartsWith("FPS: ", play.Get<TMP_Text>("Canvas/SettingsPanel/FPSText").text);
                Assert.Contains(GUI.Labels, l => l.StartsWith("FPS: "));
            }
            // The second session reuses the first one's data directory, so the saved slider and
            // toggle values must be restored at start.
            using (Play play = new Play("1_CityMenu", false, data))
            {
                play.Run("click Canvas/MainMenu/SettingsButton");
                Assert.Equal(3f, play.Get<Slider>("Canvas/SettingsPanel/QualitySlider").value);
                Assert.Equal(0.7f, play.Get<Slider>("Canvas/SettingsPanel/ResolutionSlider").value, 3);
                Assert.False(play.Get<Toggle>("Canvas/SettingsPanel/ShadowsToggle").isOn);
                Assert.True(play.Get<Toggle>("Canvas/SettingsPanel/VSyncToggle").isOn);

                // The performance preset sets quality to Very Low and resolution to 60%, saves 0.6
                // and turns vsync off.
                play.Run("click Canvas/SettingsPanel/PerformanceButton");
                Assert.Equal("Quality: Very Low", play.Get<TMP_Text>("Canvas/SettingsPanel/QualityText").text);
                Assert.Equal("Resolution: 60%", play.Get<TMP_Text>("Canvas/SettingsPanel/ResolutionText").text);
                Assert.Equal(0.6f, PlayerPrefs.GetFloat("Graphics_Resolution"), 3);
                Assert.Equal(0, QualitySettings.vSyncCount);
            }
        }

        [Fact]
        public void ExitQuitsTheGame()
        {
            using (Play play = new Play("1_CityMenu"))
            {
                play.Run("click Canvas/MainMenu/ExitButton");
                Assert.True(Engine.QuitRequested);
            }
        }

        [Fact]
        public void LandsButtonShowsTheThreeLands()
        {
            using (Play play = new Play("1_CityMenu"))
            {
                play.Run("click Canvas/MainMenu/LandsButton", "wait 0.1");
                Assert.Equal("2_LandsGallery", Engine.CurrentScene);
                // Texts lists the labels under Content in order, which are the three land entries.
                Assert.Equal(new[] { "Land #101", "Land #205", "Land #537" }, play.Texts("Canvas/Content"));
            }
        }

        [Fact]
        public void TestModeWalletConnectsOnceAcrossSceneLoads()
        {
            // In test mode the connect button fills in a fixed wallet and contract, hides itself
            // and loads coins, and AddCoins(5) from zero logs a total of 5.
            using (Play play = new Play("1_CityMenu"))
            {
                play.Run("click Canvas/MainMenu/ConnectWalletButton");
                Assert.Equal("0xTEST_USER_123456", WalletManager.Instance.connectedWallet);
                Assert.Equal("0xNFT_CONTRACT_ADDRESS_HERE", WalletManager.Instance.currentNFTContract);
                Assert.False(play.Find("Canvas/MainMenu/ConnectWalletButton").activeSelf);
                Assert.True(play.Logged("Loading coins for wallet : 0xTEST_USER_123456"));
                WalletManager.Instance.AddCoins(5);
                Assert.True(play.Logged("Coins Added : 5 Total : 5"));

                WalletManager first = WalletManager.Instance;
                // Reloading the scene keeps the same WalletManager instance, with one root each
                // for the manager and the connector and no copy from the new scene.
                play.Run("scene 1_CityMenu", "wait 0.1");
                Assert.Same(first, WalletManager.Instance);
                Assert.Equal(1, play.Roots("WalletManager"));
                Assert.Equal(1, play.Roots("WalletConnector"));
            }
        }

        [Fact]
        public void NFTsFromThePageOpenTheGalleryAndItsButtonsRoute()
        {
            using (Play play = new Play("1_CityMenu"))
            {
                // The send command delivers the message OnNFTsChecked with "101,205" to
                // WalletManager, which opens the gallery with one entry per token.
                play.Run("send WalletManager OnNFTsChecked 101,205", "wait 0.1");
                Assert.Equal("1_NFTGallery", Engine.CurrentScene);
                Assert.Equal(new[] { "Land #101", "Land #205" }, play.Texts("Canvas/Content"));
                Assert.False(play.Find("Canvas/BuildButton").activeSelf);

                // Index [1] picks the second clone, so token 205 is selected and the build and
                // teleport buttons appear.
                play.Run("click Canvas/Content/NFTButton(Clone)[1]");
                Assert.Equal("205", PlayerData.SelectedToken);
                Assert.True(play.Find("Canvas/BuildButton").activeSelf);
                Assert.True(play.Find("Canvas/TeleportButton").activeSelf);
                play.Run("click Canvas/TeleportButton", "wait 0.1");
                Assert.Equal("2_CityExplore", Engine.CurrentScene);

                // With the first entry selected, Build leads to the build scene instead.
                play.Run("scene 1_NFTGallery", "wait 0.1", "click Canvas/Content/NFTButton(Clone)", "click Canvas/BuildButton", "wait 0.1");
                Assert.Equal("3_BuildScene", Engine.CurrentScene);

                // An OnNFTsChecked message with no token list is treated as visitor mode and goes
                // straight to the explore scene.
                play.Run("send WalletManager OnNFTsChecked", "wait 0.1");
                Assert.True(play.Logged("Visitor mode - No NFT"));
                Assert.Equal("2_CityExplore", Engine.CurrentScene);
            }
        }
    }
}
