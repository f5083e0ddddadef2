/*
 * Tests that open a scene in a Play session and drive it with text commands passed to Run, such as
 * wait, click, drag, choose, type and release. After the commands they check Engine.CurrentScene,
 * PlayerPrefs, the log through Logged and Count, and component values reached by path through Find
 * and Get. Each session sits in a using block, so it is disposed when the test ends. The last
 * joystick test then boots Player.Program outside any session, with an environment variable set
 * only for that call.
 */
using System;
using StandIn;
using TalroDor.AA;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class GameTests
    {
        [Fact]
        public void PortalSavesThePlayerAndTheGamesExitPutsItBackOnce()
        {
            // The portal saves a return pose, the exit restores it and clears the saved flag, and
            // a second exit with no saved pose is only logged.
            using (Play play = new Play("SampleScene"))
            {
                // The short wait lets the scene start before Player is looked up and moved.
                play.Run("wait 0.1");
                GameObject player = play.Find("Player");
                player.transform.position = new Vector3(5f, 1f, 7f);
                player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                play.Run("click GamePortal", "wait 0.1");
                Assert.Equal("Game_AA", Engine.CurrentScene);
                // GameReturn_Valid is 1 only after the portal has stored the pose.
                Assert.Equal(1, PlayerPrefs.GetInt("GameReturn_Valid", 0));

                play.Run("click Canvas/BackToCityButton", "wait 0.1");
                Assert.Equal("SampleScene", Engine.CurrentScene);
                Assert.Equal(new Vector3(5f, 1f, 7f), play.Find("Player").transform.position);
                // The yaw is compared to one decimal place, so float rounding in eulerAngles does
                // not fail the check.
                Assert.Equal(90f, play.Find("Player").transform.eulerAngles.y, 1);
                // Returning consumes the saved pose, so the flag drops back to 0.
                Assert.Equal(0, PlayerPrefs.GetInt("GameReturn_Valid", 0));

                // The poster route stores nothing, and the flag is already 0 from the last return,
                // so going back must log the missing-position message.
                play.Run("click GamePoster", "wait 0.1", "click Canvas/BackToCityButton", "wait 0.1");
                Assert.True(play.Logged("NO SAVED GAME RETURN POSITION!"));

                play.Run("click GamePoster", "wait 0.1", "click Canvas/ExitButton", "click Canvas/ExitButton", "wait 0.1");
                Assert.Equal("SampleScene", Engine.CurrentScene);
                Assert.Equal(1, play.Count("AA GAME: Returning to MetaGlobal City..."));
            }
        }

        [Fact]
        public void GameCenterKeepsThePlayerAtItsSpawnPointAndReturns()
        {
            // The game center scene places the player at SpawnPoint and returns it to the city
            // without leaving a duplicate Player root.
            using (Play play = new Play("SampleScene"))
            {
                play.Run("wait 0.1");
                GameObject player = play.Find("Player");
                play.Run("click Canvas/GameCenterButton", "wait 0.1");
                Assert.Equal("GameCenter", Engine.CurrentScene);
                // A Unity object tests false once destroyed, so this checks that the city player
                // survived the scene change.
                Assert.True(player);
                Assert.Equal(play.Find("SpawnPoint").transform.position, player.transform.position);

                play.Run("click Canvas/ReturnToCityButton", "wait 0.1");
                Assert.Equal("SampleScene", Engine.CurrentScene);
                Assert.True(play.Logged("PLAYER RETURNED TO CITY"));
                // Roots counts top-level objects named Player, and exactly one must remain after
                // the return.
                Assert.Equal(1, play.Roots("Player"));

                player = play.Find("Player");
                play.Run("click Canvas/GameCenterButton", "wait 0.1");
                Assert.Equal(play.Find("SpawnPoint").transform.position, player.transform.position);
                play.Run("click Canvas/ReturnToCityButton", "wait 0.1");
                Assert.Equal(2, play.Count("PLAYER RETURNED TO CITY"));
                Assert.False(player);
            }
        }

        [Fact]
        public void AAPiecesTakeTheGameColoursAndTheIntroButtonsSpin()
        {
            // Checks that the game scene applies its background and dot colours to the camera and
            // UI, then checks the spinning intro buttons and the more-games link.
            using (Play play = new Play("Game_AA"))
            {
                play.Run("wait 0.1");
                Color background = new Color(0.1f, 0.2f, 0.3f);
                Color dots = new Color(0.9f, 0.8f, 0.1f);
                Assert.Equal(background, play.Get<Camera>("Main Camera").backgroundColor);
                Assert.Equal(dots, play.Get<Image>("Canvas/DotsImage").color);
                Assert.Equal(dots, play.Get<Text>("Canvas/DotsText").color);
                Assert.Equal(background, play.Get<Image>("Canvas/CamColorImage").color);
                // A red background is set directly, and after a short wait CamColorText must show
                // it as RGBA with three decimals.
                play.Get<Camera>("Main Camera").backgroundColor = new Color(1f, 0f, 0f);
                play.Run("wait 0.05");
                Assert.Contains("color=RGBA(1.000, 0.000, 0.000, 1.000)", play.Show("Canvas/CamColorText"));

                Transform button = play.Find("Canvas/IntroButtons/PlayButton").transform;
                play.Run("wait 2.5");
                // After 2.5 seconds of spinning, the button's z angle must lie between 260 and 275
                // degrees.
                Assert.InRange(button.eulerAngles.z, 260f, 275f);
                play.Run("click Canvas/MoreGamesButton");
                Assert.True(play.Logged("[OpenURL] http://u3d.as/9cs"));
            }
        }

        [Fact]
        public void LevelRulesFollowTheLevelNumber()
        {
            // Level derives its rules from the level number alone, and the expected numbers are
            // listed pair by pair.
            using (Play play = new Play("Game_AA"))
            {
                Level one = new Level(1), four = new Level(4), seven = new Level(7), twelve = new Level(12);
                // Each pair is (dots to create, dots on circle): 1 gives (3, 0), 4 gives (6, 5)
                // and 7 gives (13, 2).
                Assert.Equal((3, 0), (one.numberDotsToCreate, one.numberDotsOnCircle));
                Assert.Equal((6, 5), (four.numberDotsToCreate, four.numberDotsOnCircle));
                Assert.Equal((13, 2), (seven.numberDotsToCreate, seven.numberDotsOnCircle));
                Assert.Equal(0.8f, seven.lineRadius, 4);
                Assert.Equal(0.7f, twelve.lineRadius, 4);
                // rotateDelay is 9 for level 7, 6 for level 23 and 8 for level 24.
                Assert.Equal(9f, seven.rotateDelay);
                Assert.Equal(6f, new Level(23).rotateDelay);
                Assert.Equal(8f, new Level(24).rotateDelay);
                // Level 600 uses an Incremental loop and level 601 uses Yoyo, so the loop type
                // changes between neighbouring numbers.
                Assert.Equal(DG.Tweening.LoopType.Incremental, new Level(600).rotateLoopType);
                Assert.Equal(DG.Tweening.LoopType.Yoyo, new Level(601).rotateLoopType);
                Assert.Equal(DG.Tweening.Ease.Linear, one.rotateEase);
                Assert.DoesNotContain("Elastic", new Level(23).rotateEase.ToString());
                // Creating levels in range must not open the more-games page.
                Assert.False(play.Logged("moregames"));

                // Level 1300 goes past the top: LEVEL and LEVEL_PLAYED are both stored as 1200,
                // and the more-games page is opened.
                new Level(1300);
                Assert.Equal(1200, PlayerPrefs.GetInt("LEVEL", 0));
                Assert.Equal(1200, PlayerPrefs.GetInt("LEVEL_PLAYED", 0));
                Assert.True(play.Logged("[OpenURL] http://moregames.example/moregames.php"));
            }
        }

        [Fact]
        public void ObjectPoolReusesGrowsToItsMaximumAndClears()
        {
            // The pool is built with one object up front and a maximum of two.
            using (Play play = new Play("Game_AA"))
            {
                GameObject dot = Player.Kit.Prefab(() => new GameObject("Dot"));
                ObjectPool pool = new ObjectPool(dot, 1, 2);
                GameObject first = pool.GetObject();
                // The first request returns the pre-made object at index 0.
                Assert.Same(pool.pooledObjects[0], first);
                first.SetActive(false);
                // An inactive pooled object counts as free, so the same instance comes back.
                Assert.Same(first, pool.GetObject());
                GameObject second = pool.GetObject();
                Assert.NotSame(first, second);
                // With both objects active and the maximum of two reached, GetObject returns null
                // and logs the limit.
                Assert.Null(pool.GetObject());
                Assert.True(play.Logged("AA ObjectPool: Pool reached maximum size for Dot"));
                pool.Clear();
                // Unity destroys objects only at the end of the frame, so the test waits before
                // checking that first is gone.
                play.Run("wait 0.05");
                Assert.False(first);
                Assert.Empty(pool.pooledObjects);
            }
        }

        [Fact]
        public void TextMeshProSamplesWork()
        {
            // Exercises the TextMeshPro sample scripts: dropdown validation, digit-only input,
            // sample method logs, the coin counter and tweens that stop when their manager is
            // disabled.
            using (Play play = new Play("Samples"))
            {
                play.Run("click Canvas/ShowSelectionButton");
                // With nothing chosen in either dropdown, the button reports an error instead of
                // values.
                Assert.Equal("Error: Please make a selection", play.Get<TMP_Text>("Canvas/DropdownText").text);
                play.Run("choose Canvas/Dropdown 2", "choose Canvas/DropdownWithPlaceholder 1", "click Canvas/ShowSelectionButton");
                // Choosing 2 and 1 gives "Selected values:" followed by "2 - 1" on the next line.
                Assert.Equal("Selected values:\n2 - 1", play.Get<TMP_Text>("Canvas/DropdownText").text);

                play.Run("type Canvas/DigitInput a1b2-3");
                // Letters and the dash are dropped from "a1b2-3", which leaves "123".
                Assert.Equal("123", play.Get<TMP_InputField>("Canvas/DigitInput").text);

                play.Run("click Canvas/SampleFloatButton", "click Canvas/SampleVector3Button");
                Assert.True(play.Logged("Sample method log > 2.5"));
                Assert.True(play.Logged("Sample method log > (1.00, 2.00, 3.00)"));

                play.Run("click Canvas/AddCoinButton", "click Canvas/AddCoinButton");
                // Two clicks give the count 2, which the label shows with a leading space.
                Assert.Equal(" 2", play.Get<TMP_Text>("Canvas/CoinText").text);

                play.Run("wait 1");
                Transform target = play.Find("TweenTarget1").transform;
                // One second in, the tween is partway, with x between 1 and 4.9, and by 2.1
                // seconds it has reached 5.
                Assert.InRange(target.position.x, 1f, 4.9f);
                play.Run("wait 1.1");
                Assert.Equal(5f, target.position.x, 3);
                target.position = Vector3.zero;
                play.Find("TweenTarget2").transform.position = Vector3.zero;
                // The manager is turned off, on and off again with both targets at zero, and the
                // targets must still be at zero a second later.
                play.Find("TweenManager").SetActive(false);
                play.Find("TweenManager").SetActive(true);
                play.Find("TweenManager").SetActive(false);
                play.Run("wait 1");
                Assert.Equal(0f, target.position.x);
            }
        }

        [Fact]
        public void JoysticksDriveTheExamplePlayersAndTheToggleHidesThem()
        {
            // A fixed joystick gives axis values from drag positions and the floating one appears
            // where touched. The two example players move and face along the input, and the toggle
            // hides the mobile UI.
            using (Play play = new Play("Samples"))
            {
                play.Run("wait 0.05", "drag Canvas/MobileUI/FixedJoystick 250 200");
                FixedJoystick stick = play.Get<FixedJoystick>("Canvas/MobileUI/FixedJoystick");
                // A drag to (250, 200) must read as half right with no vertical input.
                Assert.Equal((0.5f, 0f), (stick.Horizontal, stick.Vertical));
                play.Run("drag Canvas/MobileUI/FixedJoystick 200 500", "wait 0.5");
                // A drag to (200, 500) gives full up input, and half a second of it moves Player2D
                // to y between 3.5 and 4.5, facing up.
                Assert.Equal((0f, 1f), (stick.Horizontal, stick.Vertical));
                Transform player2D = play.Find("Player2D").transform;
                Assert.InRange(player2D.position.y, 3.5f, 4.5f);
                Assert.Equal(Vector3.up, player2D.up);
                // With the axis limited to horizontal, the vertical value stays 0 after the drag
                // to (260, 280), and release zeroes the horizontal value.
                stick.joystickAxis = JoystickAxis.Horizontal;
                play.Run("drag Canvas/MobileUI/FixedJoystick 260 280");
                Assert.Equal(0f, stick.Vertical);
                play.Run("release Canvas/MobileUI/FixedJoystick");
                Assert.Equal(0f, stick.Horizontal);

                play.Run("drag Canvas/MobileUI/FloatingJoystick 900 500");
                Assert.True(play.Find("Canvas/MobileUI/FloatingJoystick/Background").activeSelf);
                // The floating joystick's background is shown and placed at the first touch point.
                Assert.Equal(new Vector3(900f, 500f, 0f), play.Find("Canvas/MobileUI/FloatingJoystick/Background").transform.position);
                play.Run("drag Canvas/MobileUI/FloatingJoystick 1000 500", "wait 0.5");
                Transform player3D = play.Find("Player3D").transform;
                Assert.InRange(player3D.position.x, 1f, 10f);
                Assert.Equal(Vector3.right, player3D.forward);
                play.Run("release Canvas/MobileUI/FloatingJoystick");
                // Releasing the floating joystick hides its background and resets its input.
                Assert.False(play.Find("Canvas/MobileUI/FloatingJoystick/Background").activeSelf);
                Assert.Equal(0f, play.Get<FloatingJoystick>("Canvas/MobileUI/FloatingJoystick").Horizontal);

                Assert.Equal("Hide Joystick", play.Get<TMP_Text>("Canvas/JoystickToggleLabel").text);
                play.Run("click Canvas/JoystickToggleButton");
                // One click hides MobileUI and the Android panel, shows the desktop-only panel and
                // relabels the button "Show Joystick".
                Assert.False(play.Find("Canvas/MobileUI").activeSelf);
                Assert.Equal("Show Joystick", play.Get<TMP_Text>("Canvas/JoystickToggleLabel").text);
                Assert.False(play.Find("Canvas/AndroidJoystickUI").activeSelf);
                Assert.True(play.Find("Canvas/DesktopOnlyPanel").activeSelf);
            }
            // With CITY_MOBILE set to 1, booting the scene must flip the panels, showing the
            // Android joystick UI and hiding the desktop-only panel.
            Environment.SetEnvironmentVariable("CITY_MOBILE", "1");
            try
            {
                Player.Program.Boot("Samples");
                Assert.False(Player.Commands.Find("Canvas/DesktopOnlyPanel").activeSelf);
                Assert.True(Player.Commands.Find("Canvas/AndroidJoystickUI").activeSelf);
            }
            finally
            {
                // The variable is cleared in finally, so a failed assertion cannot leave mobile
                // mode on for later tests.
                Environment.SetEnvironmentVariable("CITY_MOBILE", null);
            }
        }

        [Fact]
        public void WebPageBridgeCallsReceiveNFTs()
        {
            using (Play play = new Play("Samples"))
            {
                // Both buttons send an external receiveNFTs call: one with token numbers and one
                // with NFT names.
                play.Run("click Canvas/SendNFTsButton", "click Canvas/TestNFTsButton");
                Assert.True(play.Logged("[ExternalCall] receiveNFTs(101,205)"));
                Assert.True(play.Logged("[ExternalCall] receiveNFTs(NFT1,NFT2,NFT3,NFT4)"));
            }
        }
    }
}
