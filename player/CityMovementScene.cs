// The player (does Unity's part): moving in the city (player controllers, vehicle, train, teleports, NPCs, cinema, day and night, ocean, coins on the ground).
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player.Kit;

namespace Player
{
    public static class CityMovementScene
    {
        /// <summary>
        /// Builds the player's physics and controls first, then the vehicle, train, teleports,
        /// NPCs, day and night, ocean, cinema and coins. The pause controller comes last because it
        /// needs the menu that Cinema returns. The player must already have a Camera child and, for
        /// the WASD controller, a PlayerAvatarManager.
        /// </summary>
        public static void Build(Transform canvas, GameObject player)
        {
            Transform p = player.transform;
            // The rigidbody is kept in rb because both the fly toggle and StepClimber use it.
            Rigidbody rb = player.AddComponent<Rigidbody>();
            // The capsule is added with default settings. With its default height of 2 and centre
            // at the origin, its bottom lies 1 below the player's origin.
            player.AddComponent<CapsuleCollider>();
            // 0.9 below the origin, which is 0.1 above the capsule's bottom. This is the point
            // PlayerController checks for ground.
            Transform groundCheck = Obj("GroundCheck", p, new Vector3(0f, -0.9f, 0f)).transform;
            Transform pivot = Obj("CameraPivot", p, new Vector3(0f, 0.6f, 0f)).transform;
            // Takes the first Camera in the player or its children. If there is none, cam is null
            // and the next line throws.
            Camera cam = p.GetComponentInChildren<Camera>();
            // With worldPositionStays false the camera keeps its local values, which the next line
            // replaces. The result is 0.5 above and 4 behind the pivot; with the pivot 0.6 up, the
            // camera sits 1.1 above and 4 behind the player's origin.
            cam.transform.SetParent(pivot, false);
            cam.transform.localPosition = new Vector3(0f, 0.5f, -4f);

            GameObject mobile = UI("MobileUI", canvas);
            // The move stick's background is placed 200 across and the look stick's 1700 across,
            // both 200 up inside MobileUI.
            FixedJoystick move = Stick("MoveJoystick", mobile.transform, new Vector3(200f, 200f, 0f));
            FixedJoystick look = Stick("LookJoystick", mobile.transform, new Vector3(1700f, 200f, 0f));
            PlayerController controller = Add<PlayerController>(player, "cameraPivot", pivot, "groundCheck", groundCheck,
                "groundMask", new LayerMask { value = -1 }, "moveJoystick", move, "lookJoystick", look);
            Button("JumpButton", mobile.transform, "Jump", controller.MobileJump);
            PlayerJoystickController sticks = Add<PlayerJoystickController>(player, "cameraPivot", pivot, "joystickMove", move, "joystickLook", look);
            // The joystick controller runs only on mobile platforms. PlayerController above still
            // gets both joysticks on every platform.
            sticks.enabled = Application.isMobilePlatform;
            // GetComponent returns null if no PlayerAvatarManager is on the player yet, so
            // AccountScene.BuildCity must have run on this player before this line.
            PlayerWASDController wasd = Add<PlayerWASDController>(player, "avatarManager", player.GetComponent<PlayerAvatarManager>());
            player.AddComponent<SwimmingController>();
            // Two ray origins 0.5 ahead of the player, at -0.8 and -0.4, which is 0.2 and 0.6
            // above the capsule's bottom. The 0.3 high curb built at the end of Build has its top
            // between those two heights.
            Add<StepClimber>(player, "rb", rb, "lowerRay", Obj("LowerRay", p, new Vector3(0f, -0.8f, 0.5f)).transform,
                "upperRay", Obj("UpperRay", p, new Vector3(0f, -0.4f, 0.5f)).transform);
            BirdFlightController bird = Add<BirdFlightController>(player, "maxHeight", 20f);
            // Flying starts off, and only the fly toggle turns it on.
            bird.enabled = false;
            // The toggle switches the flight controller and the rigidbody's kinematic flag
            // together. While flying, gravity and collisions no longer move the body; when the
            // toggle is turned off, physics takes over again.
            Toggle("FlyToggle", mobile.transform).onValueChanged.AddListener(on => { bird.enabled = on; rb.isKinematic = on; });
            Button("FlyUpButton", mobile.transform, "Up", bird.HeightUp);
            Button("FlyDownButton", mobile.transform, "Down", bird.HeightDown);
            ButtonLook turn = player.AddComponent<ButtonLook>();
            // Turning lasts only while the button is held: pointer down sets the flag and pointer
            // up clears it.
            Hold("TurnLeftButton", mobile.transform, "Left", () => turn.rotateLeft = true, () => turn.rotateLeft = false);
            Hold("TurnRightButton", mobile.transform, "Right", () => turn.rotateRight = true, () => turn.rotateRight = false);

            GameObject miniCam = Obj("MiniMapCamera");
            Camera mini = miniCam.AddComponent<Camera>();
            // An orthographic projection with a 90 degree pitch gives a flat, straight-down view
            // for the minimap.
            mini.orthographic = true;
            miniCam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // The minimap camera and the marker in the MiniMap panel are both handed the same
            // player transform.
            Add<MiniMapCameraFollow>(miniCam, "player", p);
            GameObject map = UI("MiniMap", canvas);
            Add<MiniMapPlayerMarker>(UI("PlayerMarker", map.transform), "player", p);

            // The vehicle takes the main camera and both player controllers, so this call must
            // come after they are made above.
            Vehicle(canvas, player, cam, controller, wasd);
            Train(player);
            Teleports(canvas, p);
            Npcs(canvas);
            DayNight(canvas, p);
            GameObject ocean = Obj("Ocean");
            // The ocean's radii run from 500 to 1500, far beyond the city objects placed within a
            // few hundred units of the origin.
            Add<OceanGenerator>(ocean, "innerRadius", 500f, "outerRadius", 1500f, "segments", 32, "rings", 2);
            ocean.AddComponent<OceanWaves>();
            GameObject cinemaMenu = Cinema(canvas);
            Coins(p);

            GameObject overlay = UI("PauseOverlay", canvas);
            overlay.AddComponent<Image>();
            // The cinema menu is the only menu listed as one that pauses the city.
            Add<GamePauseController>(Obj("GamePauseController"), "menusThatPauseCity", new[] { cinemaMenu }, "pauseOverlay", overlay);
            Add<CityComputer>(Cube("Computer", null, new Vector3(-20f, 0.5f, 120f)), "player", p);
            // A 3000 by 3000 plate, 1 thick and centred at -20.5, so its top face lies at -20.
            Cube("Seabed", null, new Vector3(0f, -20.5f, 0f), new Vector3(3000f, 1f, 3000f));
            // The curb (0.3 high) and the wall (3 high) are each centred at half their height, so
            // both rest on y 0, at x 20 and x 30.
            Cube("Curb", null, new Vector3(20f, 0.15f, 100f), new Vector3(4f, 0.3f, 1f));
            Cube("Wall", null, new Vector3(30f, 1.5f, 100f), new Vector3(4f, 3f, 1f));
        }

        /// <summary>
        /// A joystick is an empty holder with a 200 by 200 background placed at the given position
        /// and a handle inside the background. The cast assumes UI gives the background a
        /// RectTransform.
        /// </summary>
        private static FixedJoystick Stick(string name, Transform parent, Vector3 position)
        {
            GameObject stick = UI(name, parent);
            GameObject background = UI("Background", stick.transform);
            background.transform.localPosition = position;
            ((RectTransform)background.transform).sizeDelta = new Vector2(200f, 200f);
            return Add<FixedJoystick>(stick, "background", background.transform, "handle", UI("Handle", background.transform).transform);
        }

        /// <summary>A button held down: an EventTrigger's pointer down and up.</summary>
        private static Button Hold(string name, Transform parent, string label, UnityAction down, UnityAction up)
        {
            Button b = Button(name, parent, label);
            EventTrigger trigger = b.gameObject.AddComponent<EventTrigger>();
            Entry(trigger, EventTriggerType.PointerDown, down);
            Entry(trigger, EventTriggerType.PointerUp, up);
            return b;
        }

        /// <summary>
        /// EventTrigger callbacks pass a BaseEventData. The lambda drops it so that a plain
        /// UnityAction can be used, and the entry joins the list the trigger checks for that event
        /// type.
        /// </summary>
        private static void Entry(EventTrigger trigger, EventTriggerType type, UnityAction action)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(_ => action());
            trigger.triggers.Add(entry);
        }

        private static void Vehicle(Transform canvas, GameObject player, Camera cam, PlayerController controller, PlayerWASDController wasd)
        {
            // The vehicle root is at (30, 0.5, 120), with a body cube 4 by 1 by 2.
            GameObject car = Obj("Vehicle", null, new Vector3(30f, 0.5f, 120f));
            Transform c = car.transform;
            Cube("Body", c, null, new Vector3(4f, 1f, 2f));
            GameObject panel = UI("VehiclePanel", canvas);
            // The seat, camera and exit points are children of the vehicle root, so they move with
            // it. The exit point is 3 back along local z, CameraPoint is 7 to the side and 4 up,
            // and CameraPoint2 is 2 up over the body.
            CityVehicle vehicle = Add<CityVehicle>(car, "player", player.transform, "vehicleRoot", c,
                "seatPoint", Obj("SeatPoint", c, new Vector3(0f, 1.5f, 0f)), "seatPoint2", Obj("SeatPoint2", c, new Vector3(-0.2f, 1.5f, 0f)),
                "mainCamera", cam, "cameraPoint", Obj("CameraPoint", c, new Vector3(7f, 4f, 0f)), "cameraPoint2", Obj("CameraPoint2", c, new Vector3(0f, 2f, 0f)),
                "vehiclePanel", panel, "exitPoint", Obj("ExitPoint", c, new Vector3(0f, 0.5f, -3f)), "speedText", Label("SpeedText", panel.transform),
                "playerController", controller, "playerWASDController", wasd);
            Button("SpeedUpButton", panel.transform, "+", vehicle.IncreaseSpeed);
            Button("SpeedDownButton", panel.transform, "-", vehicle.DecreaseSpeed);
        }

        private static void Train(GameObject player)
        {
            // The four stops form a 20 by 20 square, all at height 1, in this order: (-60, 140),
            // (-40, 140), (-40, 160), (-60, 160).
            Transform points = Obj("TrainPoints").transform;
            Transform[] stops = { Obj("P1", points, new Vector3(-60f, 1f, 140f)).transform, Obj("P2", points, new Vector3(-40f, 1f, 140f)).transform,
                Obj("P3", points, new Vector3(-40f, 1f, 160f)).transform, Obj("P4", points, new Vector3(-60f, 1f, 160f)).transform };
            // The train starts at the first stop's position.
            GameObject train = Obj("Train", null, stops[0].position);
            Rigidbody body = train.AddComponent<Rigidbody>();
            // Being kinematic and without gravity, the body is moved only by scripts; physics does
            // not push it or let it fall.
            body.isKinematic = true;
            body.useGravity = false;
            Add<TrainController>(train, "points", stops, "speed", 10f);
            Transform t = train.transform;
            GameObject door = Obj("Door", t, new Vector3(0f, 0f, 1.5f));
            // AddComponent returns the new collider so it can be made a trigger. GetComponent then
            // fetches that same collider to set its size to 3 by 2 by 3.
            door.AddComponent<BoxCollider>().isTrigger = true;
            door.GetComponent<BoxCollider>().size = new Vector3(3f, 2f, 3f);
            // The seats and the exit point are children of the train and travel with it. The exit
            // point is 4 ahead of the train's origin.
            Add<TrainDoorTrigger>(door, "train", t, "seats", new[] { Obj("Seat1", t, new Vector3(-1f, 0.5f, -2f)), Obj("Seat2", t, new Vector3(1f, 0.5f, -2f)) },
                "exitPoints", new[] { Obj("ExitPoint", t, new Vector3(0f, 0f, 4f)) });
            // TrainTeleport gets the same stop transforms as the train, plus the player to move.
            Add<TrainTeleport>(Obj("TrainTeleport"), "player", player.transform, "trainPoints", stops, "forwardDistance", 10f);
        }

        private static void Teleports(Transform canvas, Transform player)
        {
            Transform points = Obj("TeleportPoints").transform;
            // Each point is a child of TeleportPoints. For example, the cinema point at (60, 0,
            // 156) is 4 units from the cinema's origin at (60, 0, 160), inside the cinema's 20 by
            // 20 audio zone.
            TeleportManager manager = Add<TeleportManager>(Obj("TeleportManager"), "player", player,
                "cinemaPoint", Obj("CinemaPoint", points, new Vector3(60f, 0f, 156f)), "concertPoint", Obj("ConcertPoint", points, new Vector3(-100f, 0f, 200f)),
                "mallPoint", Obj("MallPoint", points, new Vector3(100f, 0f, 200f)), "parkPoint", Obj("ParkPoint", points, new Vector3(0f, 0f, 250f)));
            Transform panel = UI("TeleportPanel", canvas).transform;
            Button("CinemaButton", panel, "Cinema", manager.GoToCinema);
            Button("ConcertButton", panel, "Concert", manager.GoToConcert);
            Button("MallButton", panel, "Mall", manager.GoToMall);
            Button("ParkButton", panel, "Park", manager.GoToPark);
            // The X, Z, zone and plot inputs share the panel with the named-place buttons, and
            // CityTeleportUI is also handed the same manager.
            CityTeleportUI ui = Add<CityTeleportUI>(panel.gameObject, "player", player, "worldXInput", Input("XInput", panel), "worldZInput", Input("ZInput", panel),
                "zoneInput", Input("ZoneInput", panel), "plotInput", Input("PlotInput", panel), "teleportManager", manager, "messageText", Label("MessageText", panel));
            Button("TeleportButton", panel, "Go to X Z", ui.TeleportByWorldPosition);
            Button("MoveButton", panel, "Move", ui.MovePoint);
        }

        private static void Npcs(Transform canvas)
        {
            // The NPC prefab is a cube with its collider removed, given a NavMeshAgent and an
            // NPCController.
            GameObject npc = Prefab(() =>
            {
                GameObject go = Cube("NPC");
                Object.DestroyImmediate(go.GetComponent<Collider>());
                go.AddComponent<NavMeshAgent>();
                go.AddComponent<NPCController>();
                return go;
            });
            // Five NPCs are spawned around (0, 0, -150) within an area 60 by 60. The spawn and
            // clear buttons below call this manager.
            CityNPCManager manager = Add<CityNPCManager>(Obj("CityNPCManager"), "npcPrefab", npc, "npcCount", 5,
                "spawnCenter", new Vector3(0f, 0f, -150f), "spawnAreaSize", new Vector3(60f, 0f, 60f));
            Transform panel = UI("NPCPanel", canvas).transform;
            Button("SpawnButton", panel, "Spawn NPCs", manager.SpawnNPCs);
            Button("ClearButton", panel, "Clear NPCs", manager.ClearNPCs);
        }

        private static void DayNight(Transform canvas, Transform player)
        {
            Light sun = Obj("Sun").AddComponent<Light>();
            Light moon = Obj("Moon").AddComponent<Light>();
            DayNightCycle cycle = Add<DayNightCycle>(Obj("DayNightCycle"), "daySpeed", 30f, "sun", sun, "moon", moon);
            Transform bar = UI("TopBar", canvas).transform;
            // Passing true to FindObjectOfType also finds inactive objects. It finds a
            // CityZoneLoader only if CityWorldScene.Build has made one; otherwise zoneLoader is
            // null.
            Add<CityTopBar>(bar.gameObject, "dayNight", cycle, "player", player, "zoneLoader", Object.FindObjectOfType<CityZoneLoader>(true),
                "cityTimeText", Label("TimeText", bar), "dayNightText", Label("DayNightText", bar),
                "zoneText", Label("ZoneText", bar), "positionText", Label("PositionText", bar));
        }

        /// <summary>The cinema building, its screen, sound and audio zone, and its menu (returned, hidden at start).</summary>
        private static GameObject Cinema(Transform canvas)
        {
            GameObject cinema = Obj("Cinema", null, new Vector3(60f, 0f, 160f));
            Transform c = cinema.transform;
            // The city music is not a child of the cinema and does not start on its own; once
            // played, it loops.
            AudioSource music = Obj("CityMusic").AddComponent<AudioSource>();
            music.playOnAwake = false;
            music.loop = true;
            AudioSource sound = Obj("CinemaAudio", c).AddComponent<AudioSource>();
            // The cinema's own sound begins silent.
            sound.volume = 0f;
            VideoPlayer video = Obj("Screen", c, new Vector3(0f, 5f, 8f)).AddComponent<VideoPlayer>();
            video.playOnAwake = false;
            // The controller holds both sources, and the trigger zone below calls it.
            CinemaAudioController audio = Add<CinemaAudioController>(cinema, "cityMusic", music, "cinemaAudio", sound);
            // The zone is 20 by 6 by 20 and centred 3 up, so it spans heights 0 to 6 and reaches
            // 10 each way around the cinema's origin.
            GameObject zone = Obj("AudioZone", c, new Vector3(0f, 3f, 0f));
            zone.AddComponent<BoxCollider>().isTrigger = true;
            zone.GetComponent<BoxCollider>().size = new Vector3(20f, 6f, 20f);
            Add<CinemaAudioTrigger>(zone, "audioController", audio);

            GameObject menu = UI("CinemaMenu", canvas);
            Transform m = menu.transform;
            // The toggle button is placed on the canvas, not inside the menu, so it stays
            // reachable while the menu is closed.
            Add<CinemaMenuToggle>(cinema, "cinemaMenu", menu, "toggleButton", Button("CinemaMenuButton", canvas, "Cinema"));
            Add<CinemaURLLoader>(cinema, "videoPlayer", video, "urlInput", Input("URLInput", m), "loadButton", Button("LoadButton", m, "Load"));
            Slider progress = Slider("ProgressSlider", m);
            CinemaVideoControls controls = Add<CinemaVideoControls>(cinema, "videoPlayer", video, "playButton", Button("PlayButton", m, "Play"),
                "pauseButton", Button("PauseButton", m, "Pause"), "stopButton", Button("StopButton", m, "Stop"),
                "backwardButton", Button("BackwardButton", m, "-10 s"), "forwardButton", Button("ForwardButton", m, "+10 s"),
                "progressSlider", progress, "timeText", Label("TimeText", m));
            // Pointer down and up on the progress slider start and end dragging, through the same
            // Entry helper that Hold uses.
            EventTrigger drag = progress.gameObject.AddComponent<EventTrigger>();
            Entry(drag, EventTriggerType.PointerDown, controls.StartDragging);
            Entry(drag, EventTriggerType.PointerUp, controls.EndDragging);
            // Two sliders, one for the city music and one for the cinema sound, over the same two
            // sources the audio controller holds.
            Add<CinemaVolumeUI>(cinema, "cityMusic", music, "cinemaAudio", sound, "citySlider", Slider("CityVolumeSlider", m), "cinemaSlider", Slider("CinemaVolumeSlider", m));
            Add<WebGLAudioFix>(Obj("WebGLAudioFix"), "bgm", music);
            return menu;
        }

        private static void Coins(Transform player)
        {
            // The coin's box collider is a trigger, so the player passes through it instead of
            // being stopped.
            GameObject coin = Prefab(() =>
            {
                GameObject go = Cube("Coin", null, null, new Vector3(0.6f, 0.6f, 0.1f));
                go.GetComponent<BoxCollider>().isTrigger = true;
                go.AddComponent<Coin>();
                return go;
            });
            // Five coins within radius 20 of the player, each 0.5 above the ground.
            Add<CoinSpawner>(Obj("CoinSpawner"), "coinPrefab", coin, "player", player, "coinCount", 5, "spawnRadius", 20f, "coinHeight", 0.5f);
            Transform wallet = Obj("WalletCoins").transform;
            // Three fixed coins with CoinCollect, each 1.5 up at z 110. For i = 1, 2 and 3 the x
            // position is -12, -14 and -16.
            for (int i = 1; i <= 3; i++)
            {
                GameObject w = Cube("WalletCoin" + i, wallet, new Vector3(-10f - 2f * i, 1.5f, 110f), new Vector3(0.6f, 0.6f, 0.1f));
                w.GetComponent<BoxCollider>().isTrigger = true;
                w.AddComponent<CoinCollect>();
            }
        }
    }
}
