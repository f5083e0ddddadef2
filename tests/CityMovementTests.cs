/*
 * Drives the SampleScene world through Play's scripted input steps and checks the results:
 * walking, mouse and joystick look, jumping, swimming, flying, the vehicle and the train,
 * teleports, NPC spawning, the day-night cycle, the ocean mesh, cinema video and audio, coins, the
 * computer, music start and the walk clip. Pos, Near, GoTo and Highest wrap the common reads and
 * moves. GoTo and Highest both move through the teleport panel's inputs and leave them filled, so
 * a later step in the same test can reuse a value typed earlier. Positions are compared with
 * rounding or tolerances because physics moves the player in steps. Only the cinema video and coin
 * tests start the server, and the coin test also calls it directly over HttpClient.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Tests
{
    public class CityMovementTests
    {
        /// <summary>
        /// World position of the object at the path.
        /// </summary>
        private static Vector3 Pos(Play play, string path) { return play.Find(path).transform.position; }

        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
        {
            // Passes when the two points are within tolerance of each other (0.05 by default). The
            // failure message shows both vectors.
            Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + " but was " + actual);
        }

        [Fact]
        public void PlayerWalksAtItsSpeedLooksWithTheRightButtonAndJumpsOnlyFromTheGround()
        {
            using (Play play = new Play("SampleScene"))
            {
                play.Run("wait 0.1");
                GoTo(play, 0f, 200f);
                play.Run("axis Vertical 1 1");
                // Assert.Equal with a precision rounds both values to that many decimals. Going
                // from z 200 to 205 over the one-second axis step means a walk speed of 5.
                Assert.Equal(205f, Pos(play, "Player").z, 0);
                play.Run("axis Horizontal 1", "axis Vertical 1 1", "axis Horizontal 0", "wait 0.1");
                // With both axes held, the player still ends 5 from the starting point, so
                // diagonal input is normalised. Unnormalised input would give a distance of about
                // 7.07, which is √50.
                Assert.Equal(5f, Vector3.Distance(new Vector3(0f, 1f, 205f), Pos(play, "Player")), 0);

                Transform player = play.Find("Player").transform, pivot = play.Find("Player/CameraPivot").transform;
                // Mouse axes alone do not turn the player. Turning needs the right button held.
                play.Run("axis Mouse X 1", "axis Mouse Y 1");
                Assert.Equal(0f, player.eulerAngles.y);
                // Holding Mouse1 locks the cursor while looking and unlocks it on release. Half a
                // second of Mouse X turns the player by about 24 to 25 degrees. Mouse Y leaves the
                // pivot at 350, the Euler form of -10.
                play.Run("press Mouse1 0.5");
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                play.Run("axis Mouse X 0", "axis Mouse Y 0", "wait 0.1");
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                Assert.InRange(player.eulerAngles.y, 23f, 26f);
                Assert.Equal(350f, pivot.localRotation.eulerAngles.x, 0);

                Rigidbody rb = play.Get<Rigidbody>("Player");
                // A second Space press in the air adds no lift: vertical velocity keeps falling
                // below the value measured while rising.
                play.Run("press Space", "wait 0.1");
                float rising = rb.velocity.y;
                Assert.True(Pos(play, "Player").y > 1.3f);
                play.Run("press Space", "wait 0.02");
                Assert.True(rb.velocity.y < rising);
                play.Run("wait 2");
                // After landing, the player rests at y 1, checked to three decimals.
                Assert.Equal(1f, Pos(play, "Player").y, 3);
                play.Run("click Canvas/MobileUI/JumpButton", "wait 0.1");
                Assert.True(Pos(play, "Player").y > 1.3f);

                // With useJoystick set, the look joystick adds about another 25 degrees to the
                // roughly 24 from the mouse, which gives the 49 to 52 range.
                player.GetComponent<PlayerController>().useJoystick = true;
                play.Run("drag Canvas/MobileUI/LookJoystick 1800 200", "wait 0.5", "release Canvas/MobileUI/LookJoystick", "wait 0.2");
                Assert.InRange(player.eulerAngles.y, 49f, 52f);

                play.Run("scene SampleScene");
                player = play.Find("Player").transform;
                // After a reload the player is set to yaw 90, and the mouse adds about 24 degrees
                // to reach 113 to 116. Look therefore turns relative to the current facing.
                player.rotation = Quaternion.Euler(0f, 90f, 0f);
                play.Run("axis Mouse X 1", "press Mouse1 0.5", "axis Mouse X 0");
                Assert.InRange(player.eulerAngles.y, 113f, 116f);
            }
        }

        [Fact]
        public void OpeningTheCinemaMenuPausesTheCityAndClosingItResumes()
        {
            using (Play play = new Play("SampleScene"))
            {
                play.Run("wait 0.1");
                Assert.False(play.Find("Canvas/PauseOverlay").activeSelf);
                play.Run("click Canvas/CinemaMenuButton", "wait 0.05");
                // While the cinema menu is open, the city pauses: movement and jump input leave
                // the player at (0, 1, 0).
                Assert.True(play.Find("Canvas/PauseOverlay").activeSelf);
                Assert.True(play.Logged("CITY PAUSED"));
                play.Run("axis Vertical 1 0.5", "press Space", "wait 0.5");
                Near(new Vector3(0f, 1f, 0f), Pos(play, "Player"));

                play.Run("click Canvas/CinemaMenuButton", "wait 0.05");
                Assert.False(play.Find("Canvas/PauseOverlay").activeSelf);
                Assert.True(play.Logged("CITY RESUMED"));
                // After resuming, half a second of forward input reaches z 2.5, which is the same
                // speed of 5.
                play.Run("axis Vertical 1 0.5");
                Assert.Equal(2.5f, Pos(play, "Player").z, 0);
            }
        }

        [Fact]
        public void MobileJoysticksMoveAndTurnThePlayerAndTiltThePivotWithinItsLimits()
        {
            using (Play play = new Play("SampleScene"))
            {
                // The variable is set only around the scene load and cleared right after, so the
                // mobile layout is picked when the scene loads.
                Environment.SetEnvironmentVariable("CITY_MOBILE", "1");
                play.Run("scene SampleScene", "wait 0.1");
                Environment.SetEnvironmentVariable("CITY_MOBILE", null);
                // Dragging the move joystick to (200, 300) for one second carries the player about
                // 1 unit forward.
                play.Run("drag Canvas/MobileUI/MoveJoystick 200 300", "wait 1", "release Canvas/MobileUI/MoveJoystick");
                Assert.Equal(1f, Pos(play, "Player").z, 1);
                play.Run("drag Canvas/MobileUI/LookJoystick 1750 200", "wait 0.5", "release Canvas/MobileUI/LookJoystick");
                Assert.InRange(play.Find("Player").transform.eulerAngles.y, 29f, 32f);
                // Holding the look joystick low drives the pivot to 45, and holding it high drives
                // it to 350, which is -10. The pivot's pitch therefore stays between -10 and 45.
                play.Run("drag Canvas/MobileUI/LookJoystick 1700 100", "wait 1");
                Assert.Equal(45f, play.Find("Player/CameraPivot").transform.localRotation.eulerAngles.x, 1);
                play.Run("drag Canvas/MobileUI/LookJoystick 1700 300", "wait 1");
                Assert.Equal(350f, play.Find("Player/CameraPivot").transform.localRotation.eulerAngles.x, 1);
            }
        }

        [Fact]
        public void OffTheGroundThePlayerSwimsBetweenBottomAndSurface()
        {
            using (Play play = new Play("SampleScene"))
            {
                Rigidbody rb = play.Get<Rigidbody>("Player");
                // Teleporting to x 600, z 0 starts swimming. Gravity is switched off and the
                // player floats between -20 and 0.
                play.Run("wait 0.1", "type Canvas/TeleportPanel/XInput 600", "type Canvas/TeleportPanel/ZInput 0", "click Canvas/TeleportPanel/TeleportButton", "wait 2");
                Assert.True(play.Logged("SWIMMING STARTED"));
                Assert.False(rb.useGravity);
                Assert.InRange(Pos(play, "Player").y, -20f, 0f);
                play.Run("press Space 2");
                Assert.InRange(Pos(play, "Player").y, -15f, -10f);
                // Three seconds of LeftControl sinks the player to -19 and no further.
                play.Run("press LeftControl 3");
                Assert.Equal(-19f, Pos(play, "Player").y, 2);
                // Seven seconds of Space brings the player to within half a unit below 0, and the
                // stop message has been logged by then.
                play.Run("press Space 7");
                Assert.True(play.Logged("SWIMMING STOPPED"));
                Assert.InRange(Pos(play, "Player").y, -0.5f, 0f);
                // Back on land, the player stands at y 1 and gravity is on again.
                GoTo(play, 5f, 250f);
                Assert.Equal(1f, Pos(play, "Player").y, 2);
                Assert.True(rb.useGravity);
            }
        }

        [Fact]
        public void ALowCurbLiftsThePlayerButAWallDoesNot()
        {
            using (Play play = new Play("SampleScene"))
            {
                // Z is typed once here. Highest retypes only X, so both samples use z 98.8. From x
                // 30 the player never rises above 1, while from x 20 it climbs past 1.1.
                play.Run("wait 0.1", "type Canvas/TeleportPanel/ZInput 98.8");
                Assert.Equal(1f, Highest(play, "30"), 2);
                Assert.True(Highest(play, "20") > 1.1f);
            }
        }

        /// <summary>Goes to X (facing the step), lands, then gives the highest point over a while.</summary>
        private static float Highest(Play play, string x)
        {
            // After a 0.6 settle, takes 30 samples 0.02 apart, which is a 0.6 window. Because the
            // maximum starts at 0, a player below 0 throughout would report 0.
            play.Run("type Canvas/TeleportPanel/XInput " + x, "click Canvas/TeleportPanel/TeleportButton", "wait 0.6");
            float highest = 0f;
            for (int i = 0; i < 30; i++)
            {
                play.Run("wait 0.02");
                highest = Mathf.Max(highest, Pos(play, "Player").y);
            }
            return highest;
        }

        [Fact]
        public void FlyingRaisesAndLowersThePlayerSmoothlyWithinItsLimits()
        {
            using (Play play = new Play("SampleScene"))
            {
                // Two seconds of R leaves the player between 3 and 6.9. After a further 2 it
                // reaches 7, so height eases toward a target instead of jumping to it.
                play.Run("wait 0.1", "click Canvas/MobileUI/FlyToggle", "press R 2");
                Assert.InRange(Pos(play, "Player").y, 3f, 6.9f);
                play.Run("wait 2");
                Assert.Equal(7f, Pos(play, "Player").y, 1);
                // Five FlyUp clicks settle at 20, the upper limit the test expects. Ten seconds of
                // F then brings the player back down to y 1.
                play.Run("click Canvas/MobileUI/FlyUpButton", "click Canvas/MobileUI/FlyUpButton", "click Canvas/MobileUI/FlyUpButton", "click Canvas/MobileUI/FlyUpButton", "click Canvas/MobileUI/FlyUpButton", "wait 3");
                Assert.Equal(20f, Pos(play, "Player").y, 1);
                play.Run("press F 10", "wait 2");
                Assert.Equal(1f, Pos(play, "Player").y, 1);
            }
        }

        [Fact]
        public void TurnButtonsTurnThePlayerAndTheMiniMapFollowsIt()
        {
            using (Play play = new Play("SampleScene"))
            {
                // Holding the turn button for 1.8 turns the player about 90 degrees, roughly 50
                // per second. The range 358 to 361 for the marker admits angles just under 360,
                // the Euler form of a small negative angle.
                play.Run("wait 0.1", "drag Canvas/MobileUI/TurnRightButton 0 0", "wait 1.8", "release Canvas/MobileUI/TurnRightButton", "wait 0.5");
                Assert.InRange(play.Find("Player").transform.eulerAngles.y, 89f, 92f);
                Assert.InRange(play.Find("Canvas/MiniMap/PlayerMarker").transform.localRotation.eulerAngles.z, 358f, 361f);
                // Facing +90, one second forward moves x to 5. The minimap camera keeps 100 above
                // the player.
                play.Run("axis Vertical 1 1");
                Near(Pos(play, "Player") + new Vector3(0f, 100f, 0f), Pos(play, "MiniMapCamera"));
                Assert.Equal(5f, Pos(play, "Player").x, 0);
            }
        }

        [Fact]
        public void TheVehicleTakesThePlayerAndTheCameraDrivesAndGivesThemBack()
        {
            using (Play play = new Play("SampleScene"))
            {
                Transform player = play.Find("Player").transform, camera = play.Find("Player/CameraPivot/Main Camera").transform;
                PlayerController controller = player.GetComponent<PlayerController>();
                // Pressing E far from the vehicle does nothing.
                play.Run("wait 0.1", "press E", "wait 0.1");
                Assert.Null(player.parent);
                // Boarding parents the player to the vehicle and unparents the camera so it can
                // follow the vehicle's camera point. The player controller is disabled while
                // driving.
                play.Run("type Canvas/TeleportPanel/XInput 22", "type Canvas/TeleportPanel/ZInput 120", "click Canvas/TeleportPanel/TeleportButton", "press E", "wait 0.1");
                Assert.Equal(play.Find("Vehicle").transform, player.parent);
                Assert.Null(camera.parent);
                Assert.False(controller.enabled);
                play.Run("press W 1");
                Assert.Equal(20f, Pos(play, "Vehicle").x, 0);
                Near(Pos(play, "Vehicle/CameraPoint"), camera.position);
                play.Run("press D 0.5", "drag Canvas/MobileUI/MoveJoystick 200 300", "wait 0.5", "release Canvas/MobileUI/MoveJoystick");
                Assert.Equal(15f, Pos(play, "Vehicle").x, 0);
                Assert.Equal(125f, Pos(play, "Vehicle").z, 0);
                // The asserts expect 30 after five Equals presses and 5 after six Minus presses.
                // The speed does not go below 5.
                play.Run("press Equals", "press Equals", "press Equals", "press Equals", "press Equals");
                Assert.Equal("Speed: 30", play.Get<TMP_Text>("Canvas/VehiclePanel/SpeedText").text);
                for (int i = 0; i < 6; i++) play.Run("press Minus");
                Assert.Equal("Speed: 5", play.Get<TMP_Text>("Canvas/VehiclePanel/SpeedText").text);
                // V switches the camera to the second camera point.
                play.Run("press V", "wait 0.1");
                Near(Pos(play, "Vehicle/CameraPoint2"), camera.position);

                // Leaving the vehicle puts the player at the exit point, re-parents the camera at
                // local (0, 0.5, -4) under the pivot, and enables the controller again.
                play.Run("press Q", "wait 0.1");
                Assert.Null(player.parent);
                Near(Pos(play, "Vehicle/ExitPoint"), player.position);
                Assert.Equal(play.Find("Player/CameraPivot").transform, camera.parent);
                Assert.Equal(new Vector3(0f, 0.5f, -4f), camera.localPosition);
                Assert.True(controller.enabled);

                // Mouse look while mounted does not carry over. On boarding again the player faces
                // along the vehicle's -right.
                play.Run("press E", "axis Mouse X 1", "press Mouse1 1", "axis Mouse X 0", "press Q", "press E", "wait 0.1");
                Near(-play.Find("Vehicle").transform.right, player.forward);
            }
        }

        [Fact]
        public void TheTrainLoopsItsPointsAndSeatsRidesAndLetsThePlayerOut()
        {
            using (Play play = new Play("SampleScene"))
            {
                Transform player = play.Find("Player").transform, train = play.Find("Train").transform;
                // The shortcut places the player at (-40, 1, 150). The train passes near that
                // point after about 3 and reaches P1 about 5 later, within 0.5.
                play.Run("press LeftShift+S", "wait 0.1");
                Near(new Vector3(-40f, 1f, 150f), player.position);
                play.Run("wait 2.9");
                Near(new Vector3(-40f, 1f, 150f), train.position, 0.5f);
                play.Run("wait 5");
                Near(Pos(play, "TrainPoints/P1"), train.position, 0.5f);

                // Placing the player at the door lets E seat it at Seat1 as a child of the train.
                player.position = Pos(play, "Train/Door");
                play.Run("wait 0.05", "press E", "wait 0.05");
                Assert.Equal(train, player.parent);
                Near(Pos(play, "Train/Seat1"), player.position);
                play.Run("wait 1");
                Near(Pos(play, "Train/Seat1"), player.position);
                // A second later the player is still on the seat but more than 5 from P1, so the
                // train carried the player along.
                Assert.True(Vector3.Distance(Pos(play, "TrainPoints/P1"), player.position) > 5f);
                // G moves the player to the other seat.
                play.Run("press G", "wait 0.05");
                Near(Pos(play, "Train/Seat2"), player.position);
                // Leaving restores a non-kinematic rigidbody with frozen rotation at the train's
                // exit point.
                play.Run("press E");
                Assert.Null(player.parent);
                Near(Pos(play, "Train/ExitPoint"), player.position, 0.3f);
                Assert.False(player.GetComponent<Rigidbody>().isKinematic);
                Assert.True(player.GetComponent<Rigidbody>().freezeRotation);
                // From the park, E does not board, so boarding needs the player at the door.
                play.Run("click Canvas/TeleportPanel/ParkButton", "press E", "wait 0.1");
                Assert.Null(player.parent);
            }
        }

        [Fact]
        public void TeleportsGoToTheVenuesAndToTypedPlacesAndSayWhatIsWrong()
        {
            using (Play play = new Play("SampleScene"))
            {
                // The park button is pressed before the cinema button, so each venue's position is
                // checked from a different starting point.
                play.Run("wait 0.1", "click Canvas/TeleportPanel/ConcertButton");
                Near(new Vector3(-100f, 1f, 200f), Pos(play, "Player"));
                play.Run("click Canvas/TeleportPanel/MallButton");
                Near(new Vector3(100f, 1f, 200f), Pos(play, "Player"));
                play.Run("click Canvas/TeleportPanel/ParkButton", "click Canvas/TeleportPanel/CinemaButton");
                Near(new Vector3(60f, 1f, 156f), Pos(play, "Player"));

                TMP_Text message = play.Get<TMP_Text>("Canvas/TeleportPanel/MessageText");
                // "x5" fails to parse as X. With a valid X and an empty Z, the Z check reports.
                // The Move button with no usable fields reports that there is no destination.
                play.Run("type Canvas/TeleportPanel/XInput x5", "click Canvas/TeleportPanel/TeleportButton");
                Assert.Equal("X error", message.text);
                play.Run("type Canvas/TeleportPanel/XInput 5", "click Canvas/TeleportPanel/TeleportButton");
                Assert.Equal("Z error", message.text);
                play.Run("click Canvas/TeleportPanel/MoveButton");
                Assert.Equal("No destination", message.text);
                // Here the player lands at y 1.5 rather than 1, so the height follows the surface
                // found at that spot.
                play.Run("type Canvas/TeleportPanel/ZInput 207", "click Canvas/TeleportPanel/TeleportButton");
                Assert.Equal("Moved to X:5 Z:207", message.text);
                Near(new Vector3(5f, 1.5f, 207f), Pos(play, "Player"));
                // The Move button with X and Z filled also moves the player, here to y 2.5.
                play.Run("type Canvas/TeleportPanel/XInput -20", "type Canvas/TeleportPanel/ZInput 120", "click Canvas/TeleportPanel/MoveButton");
                Assert.Equal("Moved By X Z", message.text);
                Near(new Vector3(-20f, 2.5f, 120f), Pos(play, "Player"));
                // Zone 1 refers to the generator's first child, index 0, so zone numbers count
                // from 1. Plot 3 is its child "z03", and the player takes that child's x and z
                // exactly.
                Transform block = play.Find("CityBlockGenerator").transform.GetChild(0);
                play.Run("type Canvas/TeleportPanel/ZoneInput 1", "type Canvas/TeleportPanel/PlotInput 3", "click Canvas/TeleportPanel/MoveButton");
                Assert.Equal("Moved To Plot", message.text);
                Assert.Equal((block.Find("z03").position.x, block.Find("z03").position.z), (Pos(play, "Player").x, Pos(play, "Player").z));
                // A plot that does not parse falls back to the zone's own position.
                play.Run("type Canvas/TeleportPanel/PlotInput x", "click Canvas/TeleportPanel/MoveButton");
                Assert.Equal("Moved To Zone", message.text);
                Assert.Equal((block.position.x, block.position.z), (Pos(play, "Player").x, Pos(play, "Player").z));
            }
        }

        [Fact]
        public void NpcsSpawnApartWanderPauseAndTurnAndAreCleared()
        {
            using (Play play = new Play("SampleScene"))
            {
                play.Run("wait 0.1");
                // The manager spawns 5 NPCs as children, each pair at least 8 apart.
                Transform[] npcs = play.Find("CityNPCManager").transform.Cast<Transform>().ToArray();
                Assert.Equal(5, npcs.Length);
                Assert.All(npcs, a => Assert.All(npcs.Where(b => b != a), b => Assert.True(Vector3.Distance(a.position, b.position) >= 8f)));
                Vector3 start = npcs[0].position;
                Quaternion facing = npcs[0].rotation;
                // After 3 the first NPC has moved more than 1 and turned. Every NPC stays within x
                // ±30, with 0.01 slack.
                play.Run("wait 3");
                Assert.True(Vector3.Distance(start, npcs[0].position) > 1f);
                Assert.NotEqual(facing, npcs[0].rotation);
                Assert.All(npcs, n => Assert.InRange(n.position.x, -30.01f, 30.01f));

                play.Run("click Canvas/NPCPanel/ClearButton", "wait 0.05");
                Assert.Equal(0, play.Find("CityNPCManager").transform.childCount);
                // A 10 by 10 area cannot fit 5 NPCs that are 8 apart, so spawning stops between 1
                // and 4 and logs that not all were placed.
                play.Get<CityNPCManager>("CityNPCManager").spawnAreaSize = new Vector3(10f, 0f, 10f);
                play.Run("click Canvas/NPCPanel/SpawnButton");
                Assert.InRange(play.Find("CityNPCManager").transform.childCount, 1, 4);
                Assert.True(play.Logged("Could not spawn all NPCs"));
            }
        }

        [Fact]
        public void DayTurnsToNightAt18AndBackAt5AndTheTopBarShowsIt()
        {
            using (Play play = new Play("SampleScene"))
            {
                Light sun = play.Get<Light>("Sun"), moon = play.Get<Light>("Moon");
                play.Run("wait 0.1");
                // The clock starts at 08 with the sun up and the moon off. The position and zone
                // texts read 0 at the origin.
                Assert.StartsWith("08:", play.Get<TMP_Text>("Canvas/TopBar/TimeText").text);
                Assert.Equal("DAY", play.Get<TMP_Text>("Canvas/TopBar/DayNightText").text);
                Assert.Equal("X: 0.0   Z: 0.0", play.Get<TMP_Text>("Canvas/TopBar/PositionText").text);
                Assert.Equal("ZONE: 0, 0", play.Get<TMP_Text>("Canvas/TopBar/ZoneText").text);
                Assert.True(sun.intensity > 0.5f);
                Assert.Equal(0f, moon.intensity);
                // From 08 to 18 is 10 hours in about 5, and from 18 to 05 is 11 hours in 5.5, so
                // the clock runs at about 2 hours per second. At night the sun has 0 intensity and
                // the moon 0.3, and their forward vectors point straight up and straight down.
                play.Run("wait 4.7");
                Assert.Equal("DAY", play.Get<TMP_Text>("Canvas/TopBar/DayNightText").text);
                play.Run("wait 0.3");
                Assert.StartsWith("18:", play.Get<TMP_Text>("Canvas/TopBar/TimeText").text);
                Assert.Equal("NIGHT", play.Get<TMP_Text>("Canvas/TopBar/DayNightText").text);
                Assert.Equal((0f, 0.3f), (sun.intensity, moon.intensity));
                Assert.Equal((1f, -1f), (MathF.Round(sun.transform.forward.y, 1), MathF.Round(moon.transform.forward.y, 1)));
                play.Run("wait 5.5");
                Assert.StartsWith("05:", play.Get<TMP_Text>("Canvas/TopBar/TimeText").text);
                Assert.Equal("DAY", play.Get<TMP_Text>("Canvas/TopBar/DayNightText").text);
            }
        }

        [Fact]
        public void TheOceanRingHasItsVerticesAndTheWavesMoveThem()
        {
            using (Play play = new Play("SampleScene"))
            {
                play.Run("wait 0.1");
                Mesh mesh = play.Get<MeshFilter>("Ocean").sharedMesh;
                // 33 × 3 = 99 vertices, and 32 × 2 quads each split into two triangles of 3
                // indices gives 384 indices. The first vertex lies at radius 500 and the last,
                // index 98, at 1500.
                Assert.Equal(33 * 3, mesh.vertexCount);
                Assert.Equal(32 * 2 * 6, mesh.triangles.Length);
                Assert.Equal(500f, new Vector2(mesh.vertices[0].x, mesh.vertices[0].z).magnitude, 2);
                Assert.Equal(1500f, new Vector2(mesh.vertices[98].x, mesh.vertices[98].z).magnitude, 2);
                int[] t = mesh.triangles;
                Vector3[] v = mesh.vertices;
                // For each triangle, the y of the cross product of its two edges must be positive,
                // so every triangle winds to face up.
                Assert.All(Enumerable.Range(0, t.Length / 3), i => Assert.True(Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]).y > 0f, "triangle " + i + " faces down"));
                // The waves change vertex 5's height within half a second and keep it inside
                // ±1.95.
                float before = mesh.vertices[5].y;
                play.Run("wait 0.5");
                Assert.NotEqual(before, mesh.vertices[5].y);
                Assert.InRange(mesh.vertices[5].y, -1.95f, 1.95f);
            }
        }

        [Fact]
        public void TheCinemaLoadsAVideoByUrlAndItsControlsPlayPauseStopSkipAndSeek()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                VideoPlayer video = play.Get<VideoPlayer>("Cinema/Screen");
                TMP_Text time = play.Get<TMP_Text>("Canvas/CinemaMenu/TimeText");
                play.Run("wait 0.1", "click Canvas/CinemaMenuButton", "click Canvas/CinemaMenu/LoadButton", "wait 0.1");
                // An empty URL is reported without loading. A URL that returns 404 is logged as a
                // video error, and nothing plays.
                Assert.True(play.Logged("Video URL is empty."));
                play.Run("type Canvas/CinemaMenu/URLInput https://cdn.example/cinema/missing.mp4", "click Canvas/CinemaMenu/LoadButton", "wait 0.1");
                Assert.True(play.Logged("Video Error: Can't play movie [https://cdn.example/cinema/missing.mp4]: HTTP 404"));
                Assert.False(video.isPlaying);

                play.Run("type Canvas/CinemaMenu/URLInput https://cdn.example/cinema/trailer.mp4", "click Canvas/CinemaMenu/LoadButton", "wait 1.5");
                Assert.True(play.Logged("Video prepared successfully."));
                Assert.True(video.isPlaying);
                Assert.Equal(12.0, video.length);
                // The trailer is 12 long. Preparing takes part of the 1.5 wait, so playback shows
                // 00:01.
                Assert.Equal("00:01 / 00:12", time.text);
                // Forward skips 10, from 1 to 11. A second skip would pass the 12 end and is held
                // at 12, so Backward then gives 2, matching the slider at 2/12.
                play.Run("click Canvas/CinemaMenu/ForwardButton", "wait 0.05");
                Assert.Equal("00:11 / 00:12", time.text);
                play.Run("click Canvas/CinemaMenu/ForwardButton", "click Canvas/CinemaMenu/BackwardButton", "wait 0.05");
                Assert.Equal("00:02 / 00:12", time.text);
                Assert.Equal(2f / 12f, play.Get<Slider>("Canvas/CinemaMenu/ProgressSlider").value, 2);
                play.Run("click Canvas/CinemaMenu/PauseButton", "wait 1");
                Assert.Equal("00:02 / 00:12", time.text);
                // Dragging the slider to 0.5 seeks to half of 12, which is 6. Play then runs 1
                // more second to 7.
                play.Run("drag Canvas/CinemaMenu/ProgressSlider 0 0", "slide Canvas/CinemaMenu/ProgressSlider 0.5", "release Canvas/CinemaMenu/ProgressSlider", "wait 0.05");
                Assert.Equal("00:06 / 00:12", time.text);
                play.Run("click Canvas/CinemaMenu/PlayButton", "wait 1");
                Assert.Equal("00:07 / 00:12", time.text);
                // Stop halts playback and rewinds to 0.
                play.Run("click Canvas/CinemaMenu/StopButton", "wait 0.05");
                Assert.Equal((false, 0.0), (video.isPlaying, video.time));
            }
        }

        [Fact]
        public void TheCinemaMenuTogglesItsSlidersSetTheVolumesAndItsZoneFadesTheSound()
        {
            using (Play play = new Play("SampleScene"))
            {
                AudioSource music = play.Get<AudioSource>("CityMusic"), sound = play.Get<AudioSource>("Cinema/CinemaAudio");
                play.Run("wait 0.1");
                Assert.False(play.Find("Canvas/CinemaMenu").activeSelf);
                play.Run("click Canvas/CinemaMenuButton");
                Assert.True(play.Find("Canvas/CinemaMenu").activeSelf);
                // The sliders start at city 1 and cinema 0, and each one sets its AudioSource
                // volume directly.
                Assert.Equal((1f, 0f), (play.Get<Slider>("Canvas/CinemaMenu/CityVolumeSlider").value, play.Get<Slider>("Canvas/CinemaMenu/CinemaVolumeSlider").value));
                play.Run("slide Canvas/CinemaMenu/CityVolumeSlider 0.4", "slide Canvas/CinemaMenu/CinemaVolumeSlider 0.2");
                Assert.Equal((0.4f, 0.2f), (music.volume, sound.volume));
                play.Run("click Canvas/CinemaMenuButton");
                Assert.False(play.Find("Canvas/CinemaMenu").activeSelf);

                // In the cinema zone, the music fades from 0.4 toward 0.1 over about a second
                // while the cinema sound goes to 1. Leaving brings back 1 and 0, not the slider
                // values.
                play.Run("click Canvas/TeleportPanel/CinemaButton", "wait 0.5");
                Assert.InRange(music.volume, 0.11f, 0.39f);
                play.Run("wait 0.6");
                Assert.Equal((0.1f, 1f), (music.volume, sound.volume));
                play.Run("click Canvas/TeleportPanel/ParkButton", "wait 1.1");
                Assert.Equal((1f, 0f), (music.volume, sound.volume));
            }
        }

        /// <summary>Goes to X Z through the teleport panel (onto what is found below) and lets the player land.</summary>
        private static void GoTo(Play play, float x, float z)
        {
            // InvariantCulture keeps the decimal point as a dot, so 98.8 is never typed as "98,8"
            // on other locales.
            play.Run("type Canvas/TeleportPanel/XInput " + x.ToString(CultureInfo.InvariantCulture), "type Canvas/TeleportPanel/ZInput " + z.ToString(CultureInfo.InvariantCulture),
                "click Canvas/TeleportPanel/TeleportButton", "wait 1");
        }

        [Fact]
        public void CoinsAroundThePlayerTurnBobAndAreCollectedOnTheServerOnlyWhenLoggedIn()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 0.1");
                Transform coin = play.Find("Coin_1").transform;
                // The five coins are spawned within 20 of the origin on x and z.
                Assert.All(Enumerable.Range(1, 5).Select(i => Pos(play, "Coin_" + i)), p => Assert.True(Mathf.Abs(p.x) <= 20f && Mathf.Abs(p.z) <= 20f));
                Quaternion facing = coin.rotation;
                // Coins spin and bob between 1.25 and 1.75, so after 0.3 the height is no longer
                // exactly 1.5.
                play.Run("wait 0.3");
                Assert.NotEqual(facing, coin.rotation);
                Assert.InRange(coin.position.y, 1.25f, 1.75f);
                Assert.NotEqual(1.5f, coin.position.y);

                Transform player = play.Find("Player").transform;
                // Without a stored token the coin is not collected. Unity's bool conversion of the
                // destroyed-object check shows it still exists.
                player.position = coin.position;
                play.Run("wait 0.5");
                Assert.True(play.Logged("CITY COIN: Cannot collect. No CityAuthToken."));
                Assert.True(play.Logged("Coin will remain."));
                Assert.True(coin);

                string token;
                using (HttpClient http = new HttpClient())
                {
                    // Registers and logs in directly over HTTP, blocking on .Result, to get a real
                    // token for the game to send.
                    Func<string, string, string> post = (path, json) => http.PostAsync(play.ServerUrl + "/wp-json/metacity/v1/" + path,
                        new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
                    post("register", "{\"email\":\"cy@city.test\",\"password\":\"secret1\",\"username\":\"cy\",\"display_name\":\"Cy\"}");
                    token = JsonDocument.Parse(post("login", "{\"email\":\"cy@city.test\",\"password\":\"secret1\"}")).RootElement.GetProperty("token").GetString();
                }
                PlayerPrefs.SetString("CityAuthToken", token);
                // The park teleport moves the player off the coin first, so coming back onto it
                // starts a new collection with the token.
                play.Run("click Canvas/TeleportPanel/ParkButton", "wait 0.1");
                player.position = coin.position;
                play.Run("wait 0.5");
                Assert.True(play.Logged("CITY COIN COLLECT SUCCESS!"));
                Assert.False(coin);
                // The coin is destroyed, the panel shows " 1" with a leading space, and the
                // server's balance agrees.
                Assert.Equal(" 1", play.Get<TMP_Text>("Canvas/CoinPanel/CoinText").text);
                using (HttpClient http = new HttpClient())
                {
                    http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    Assert.Contains("\"coins\":1", http.GetStringAsync(play.ServerUrl + "/wp-json/metacity/v1/coins/balance").Result);
                }
            }
        }

        [Fact]
        public void WalletCoinsAreCollectedThroughTheConnectedWalletAndWarnWithoutOne()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 0.1");
                // Reaching this spot without a wallet logs a warning, and WalletCoin1 is gone
                // afterwards.
                GoTo(play, -12f, 110f);
                Assert.True(play.Logged("Wallet not connected"));
                Assert.Null(play.Find("WalletCoins/WalletCoin1"));
                // The send step passes a wallet address as if the wallet had just connected. The
                // next coin then counts, and the balance reads 1.
                play.Run("send CityWalletManager OnWalletConnected 0xAbCdEf0123456789abcdef0123456789ABCDEF01", "wait 0.2");
                GoTo(play, -14f, 110f);
                Assert.True(play.Logged("Coin Collected +1"));
                Assert.Equal("Coins: 1", play.Get<TMP_Text>("Canvas/WalletPanel/CoinBalance").text);
                Assert.Null(play.Find("WalletCoins/WalletCoin2"));
            }
        }

        [Fact]
        public void TheComputerNoticesThePlayerComingAndGoingAndIsUsedWithE()
        {
            using (Play play = new Play("SampleScene"))
            {
                // E far from the computer is not counted as a use.
                play.Run("wait 0.1", "press E");
                Assert.False(play.Logged("COMPUTER USED"));
                GoTo(play, -20f, 118f);
                Assert.True(play.Logged("PLAYER IS NEAR COMPUTER"));
                // Near the computer one E press is one use. After walking away, E adds none, so
                // the count stays at 1.
                play.Run("press E", "wait 0.05");
                Assert.Equal(1, play.Count("COMPUTER USED"));
                GoTo(play, -20f, 110f);
                Assert.True(play.Logged("PLAYER LEFT COMPUTER"));
                play.Run("press E", "wait 0.05");
                Assert.Equal(1, play.Count("COMPUTER USED"));
            }
        }

        [Fact]
        public void TheFirstClickStartsTheCityMusicOnce()
        {
            using (Play play = new Play("SampleScene"))
            {
                AudioSource music = play.Get<AudioSource>("CityMusic");
                play.Run("wait 0.1");
                Assert.False(music.isPlaying);
                // The first mouse click starts the music. Once it is stopped, a later touch and
                // click do not start it again.
                play.Run("press Mouse0", "wait 0.05");
                Assert.True(music.isPlaying);
                music.Stop();
                play.Run("touch", "press Mouse0", "wait 0.05");
                Assert.False(music.isPlaying);
            }
        }

        [Fact]
        public void WasdWalksAndTurnsWithTheWalkClipAndHoldsTheIdlePoseAndIsIgnoredWhenMounted()
        {
            using (Play play = new Play("SampleScene"))
            {
                PlayerPrefs.SetString("SelectedAvatarID", "male_01");
                play.Run("wait 0.1");
                Transform player = play.Find("Player").transform;
                // The walk state is held at speed 0 and time 0 while idle.
                AnimationState walk = play.Get<Animation>("Player/AvatarRoot/PlayerAvatar_male_01")["Take 001"];
                Assert.Equal((0f, 0f), (walk.speed, walk.time));
                // One second of W reaches z 4, rounded. The clip's time keeps growing across the
                // 1.5 of walking, so it passes 0.5.
                play.Run("press W 1");
                Assert.Equal(4f, player.position.z, 0);
                play.Run("press W 0.5");
                Assert.True(walk.enabled && walk.speed > 0f && walk.time > 0.5f);
                // Once the keys are released, the clip goes back to speed 0 and time 0.
                play.Run("wait 0.1");
                Assert.Equal((0f, 0f), (walk.speed, walk.time));
                // D turns the player about 90 degrees in 0.75. Facing +90, half a second of S
                // moves x to -2.
                play.Run("press D 0.75");
                Assert.InRange(player.eulerAngles.y, 88f, 92f);
                play.Run("press S 0.5");
                Assert.Equal(-2f, player.position.x, 0);

                GoTo(play, 22f, 120f);
                play.Run("press E", "wait 0.1");
                // While mounted, W and A change neither the local seat position nor the facing,
                // and the walk clip stays stopped.
                Vector3 seat = player.localPosition;
                Quaternion facing = player.localRotation;
                play.Run("press W 0.5", "press A 0.5");
                Assert.Equal((seat, facing), (player.localPosition, player.localRotation));
                Assert.Equal(0f, walk.speed);
            }
        }
    }
}
