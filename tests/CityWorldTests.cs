/*
 * Checks SampleScene's world-building: the block grid, a numbered plot city, distance-based block
 * activation, buildings placed from API data and at random, GLB download steps, collider helpers,
 * animation auto-play, and the plot and building info panels. Each test opens a fresh Play and
 * waits simulated seconds for the scene's coroutines to finish. It then inspects the hierarchy at
 * fixed paths and the log. The tests share the same scene and server data: a grid of 2 rows by 3
 * columns and six API buildings across its blocks.
 */
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CityWorldTests
    {
        /// <summary>
        /// Path prefix for the generator's children. Blocks are named CityBlock_row_column.
        /// </summary>
        private const string Blocks = "CityBlockGenerator/";

        [Fact]
        public void BlockGridIsNamedByRowAndColumnAndGeneratingAgainReplacesIt()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 0.05");
                Transform grid = play.Find("CityBlockGenerator").transform;
                // Children come in creation order, row by row: 2 rows of 3 columns.
                Assert.Equal(new[] { "CityBlock_0_0", "CityBlock_0_1", "CityBlock_0_2", "CityBlock_1_0", "CityBlock_1_1", "CityBlock_1_2" },
                    grid.Cast<Transform>().Select(t => t.name));
                // The expected position implies an origin of (-120, 0, -10), a spacing of 240.0353
                // along x per column and 50.7 along z per row. For CityBlock_1_2 that gives x =
                // -120 + 480.0706 = 360.0706 and z = -10 + 50.7 = 40.7.
                Assert.Equal(new Vector3(-120f + 2 * 240.0353f, 0f, -10f + 50.7f), play.Find(Blocks + "CityBlock_1_2").transform.position);

                GameObject first = play.Find(Blocks + "CityBlock_0_0");
                play.Run("send CityBlockGenerator GenerateCity", "wait 0.05");
                // Generating again destroys the old blocks. Unity's overloaded bool conversion
                // makes a destroyed object test false, so Assert.False confirms the destruction.
                Assert.False(first);
                Assert.Equal(6, grid.childCount);
                Assert.NotSame(first, play.Find(Blocks + "CityBlock_0_0"));
            }
        }

        [Fact]
        public void PlotCityNumbersStreetsBlocksPlotsAndZonesAndAClickLogsThem()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 0.05");
                // The 20 plots split 16 in zone 1 and 4 in zone 2, with none in zone 3. Zone 2's
                // plots continue the numbering at 17 to 20, all on street 5.
                Assert.True(play.Logged("CITY GENERATED | Total Plots: 20"));
                Assert.Equal(16, play.Find("CityGenerator/Zone_1").transform.childCount);
                Plot[] zone2 = play.Find("CityGenerator/Zone_2").GetComponentsInChildren<Plot>(false);
                Assert.Equal(new[] { 17, 18, 19, 20 }, zone2.Select(p => p.plotNumber));
                Assert.All(zone2, p => Assert.Equal((5, 2), (p.streetNumber, p.zoneNumber)));
                Assert.Equal(0, play.Find("CityGenerator/Zone_3").transform.childCount);

                // The first plot clone in zone 2 is plot 17, and the click logs its street, block,
                // plot and zone.
                play.Run("click CityGenerator/Zone_2/Plot(Clone)");
                Assert.True(play.Logged("Street: 5 Block: 1 Plot: 17 Zone: 2"));
            }
        }

        [Fact]
        public void ZoneLoaderKeepsOnlyNearBlocksActiveAndHidesUploadedPlots()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 0.05");
                CityZoneLoader loader = play.Get<CityZoneLoader>("CityZoneLoader");
                // At the start the player is in zone "0, 0". The adjacent block 1_1 is active
                // while 0_2 is not. Inside block 0_0, plot z24 is hidden and z23 is left active.
                Assert.Equal("0, 0", loader.GetCurrentZone());
                Assert.True(play.Find(Blocks + "CityBlock_1_1").activeSelf);
                Assert.False(play.Find(Blocks + "CityBlock_0_2").activeSelf);
                Assert.False(play.Find(Blocks + "CityBlock_0_0/z24").activeSelf);
                Assert.True(play.Find(Blocks + "CityBlock_0_0/z23").activeSelf);

                play.Find("Player").transform.position = new Vector3(400f, 1f, 0f);
                play.Run("wait 0.05");
                // After the player moves along x, the reported zone changes and the set of active
                // blocks shifts: 1_0 goes inactive and 0_2 becomes active.
                Assert.Equal("2, 0", loader.GetCurrentZone());
                Assert.False(play.Find(Blocks + "CityBlock_1_0").activeSelf);
                Assert.True(play.Find(Blocks + "CityBlock_0_2").activeSelf);
            }
        }

        [Fact]
        public void ApiBuildingsArePlacedOnReservedPlotsAndCounted()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 3");
                Transform block = play.Find(Blocks + "CityBlock_0_0").transform;
                // Counting includes inactive objects, because reserved plots are hidden once a
                // building takes them.
                Assert.Equal(28, play.Find("CityBlockGenerator").GetComponentsInChildren<APIReservedPlot>(true).Length);
                Transform container = block.Find("MGE_BLD-00002_CONTAINER");
                Assert.Equal(Vector3.one * 0.14f, container.localScale);
                // Single requires exactly one z-plot at the container's position; that plot is
                // hidden and still carries its reservation marker.
                Transform plot = block.Cast<Transform>().Single(t => t.name.StartsWith("z") && t.position == container.position);
                Assert.False(plot.gameObject.activeSelf);
                Assert.NotNull(plot.GetComponent<APIReservedPlot>());
                // The building's mesh child gets a collider built from its mesh and a click
                // handler, and the downloaded GLB is cached under DataDir.
                Transform mesh = container.Find("BLD-00002_Shopping Center/Building");
                Assert.Equal("Shopping Center", mesh.GetComponentInParent<BuildingInfo>().buildingName);
                Assert.NotNull(mesh.GetComponent<MeshCollider>().sharedMesh);
                Assert.NotNull(mesh.GetComponent<BuildingClickHandler>());
                Assert.True(File.Exists(Path.Combine(play.DataDir, "BLD-00002.glb")));
                Assert.True(play.Logged("🏗️ Buildings Created: 6"));
                Assert.True(play.Logged("🌐 Successful Requests: 6"));
            }
        }

        [Fact]
        public void ApiRequestsThatFailAreRetriedThenCountedAsFailed()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.StopServer();
                // Twenty-one seconds leaves room for three attempts at BLOCK-001 before its error
                // is logged. All six requests end up counted as failed, and no building is
                // created.
                play.Run("wait 21");
                Assert.Equal(3, play.Count("🌐 API REQUEST BLOCK-001 | Attempt"));
                Assert.True(play.Logged("❌ API ERROR BLOCK-001 : Cannot connect to destination host"));
                Assert.True(play.Logged("❌ Failed Requests: 6"));
                Assert.True(play.Logged("🏗️ Buildings Created: 0"));
            }
        }

        [Fact]
        public void RandomBuildingsGoOnFreePlotsFittedWithCollidersAndLoopingAnimations()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // A block model whose meshes have their pivot at the base, not at the centre of their box.
                foreach (MeshFilter f in play.Get<CityBlockGenerator>("CityBlockGenerator").plot02Prefab.GetComponentsInChildren<MeshFilter>(true))
                {
                    // Shifting every vertex up half a unit puts the pivot at the base.
                    // RecalculateBounds keeps the bounds in step, so any fitting that reads bounds
                    // sees the shifted box.
                    Mesh m = f.mesh;
                    m.vertices = m.vertices.Select(v => v + Vector3.up * 0.5f).ToArray();
                    m.RecalculateBounds();
                }
                play.Run("wait 5");
                Transform[] plots = play.Find("CityBlockGenerator").GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("z")).ToArray();
                // A plot counts as built when it has a child named "Building_" plus the plot's own
                // name.
                Transform[] built = plots.Where(p => p.Find("Building_" + p.name) != null).ToArray();
                Assert.True(play.Logged("Buildings: " + built.Length));
                Assert.NotEmpty(built);
                foreach (Transform plot in built)
                {
                    // Random buildings never go on API-reserved plots.
                    Assert.Null(plot.GetComponent<APIReservedPlot>());
                    GameObject building = plot.Find("Building_" + plot.name).gameObject;
                    Bounds b = building.GetComponent<Renderer>().bounds, land = plot.GetComponent<Renderer>().bounds;
                    // The footprint stays within 80% of the plot along x and z, with a 0.01
                    // tolerance.
                    Assert.True(b.size.x <= land.size.x * 0.8f + 0.01f && b.size.z <= land.size.z * 0.8f + 0.01f);
                    // The base sits 0.02 above the plot's top to 3 decimals, despite the shifted
                    // pivots.
                    Assert.Equal(land.max.y + 0.02f, b.min.y, 3);
                    Assert.NotNull(building.GetComponent<MeshCollider>());
                    Animation anim = building.GetComponent<Animation>();
                    // Active animated buildings must be playing "Lights" and be past its 2-second
                    // mark after the 5-second wait.
                    if (anim != null && building.activeInHierarchy) Assert.True(anim["Lights"].enabled && anim["Lights"].time > 2f);
                }
                // At least one built plot must carry an animation, so the loop above checked
                // something.
                Assert.Contains(built, p => p.GetComponentInChildren<Animation>() != null);
            }
        }

        [Fact]
        public void ClickingAnApiBuildingShowsItsInfoAndOnlyItsLinks()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 3", "click " + Blocks + "CityBlock_0_0/MGE_BLD-00003_CONTAINER/BLD-00003_City Bank/Building");
                // Clicking the bank's mesh fills every panel field from that building's data.
                Assert.Equal("City Bank", play.Get<TMP_Text>("Canvas/BuildingInfoPanel/TitleText").text);
                Assert.Equal("Building ID: BLD-00003", play.Get<TMP_Text>("Canvas/BuildingInfoPanel/BuildingIDText").text);
                Assert.Equal("Block: BLOCK-001", play.Get<TMP_Text>("Canvas/BuildingInfoPanel/BlockText").text);
                Assert.Equal("Owner: Nova Finance", play.Get<TMP_Text>("Canvas/BuildingInfoPanel/OwnerText").text);
                Assert.Equal("A bank tower on the first block.", play.Get<TMP_Text>("Canvas/BuildingInfoPanel/DescriptionText").text);
                string[] buttons = { "WebsiteButton", "InstagramButton", "TelegramButton", "WhatsappButton" };
                // Only the website and Telegram buttons show, in the order of the buttons array.
                Assert.Equal(new[] { true, false, true, false }, buttons.Select(b => play.Find("Canvas/BuildingInfoPanel/" + b).activeSelf));

                play.Run("click " + Blocks + "CityBlock_0_1/MGE_BLD-00006_CONTAINER/BLD-00006_City Garden/Building");
                // A building with no owner shows "-", and none of the previous building's link
                // buttons stay visible.
                Assert.Equal("Owner: -", play.Get<TMP_Text>("Canvas/BuildingInfoPanel/OwnerText").text);
                Assert.DoesNotContain(buttons, b => play.Find("Canvas/BuildingInfoPanel/" + b).activeSelf);
                play.Run("click Canvas/BuildingInfoPanel/CloseButton");
                Assert.False(play.Find("Canvas/BuildingInfoPanel").activeSelf);
            }
        }

        [Fact]
        public void ApiScanLogsEachBlockAndTheAutoPlacerPutsBlock1OnTheSelectedPlots()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 3");
                // The placer selects 5 plots, and the scan logs each API building with its block.
                Assert.True(play.Logged("🎯 SELECTED PLOTS: 5"));
                Assert.True(play.Logged("🏗️ MGE-00002 | Expo Hall | Block: BLOCK-002"));
                Assert.True(play.Logged("🎉 BUILDING API SCAN COMPLETE"));
                var plots = play.Get<CityBuildingPlacer>("CityBuildingPlacer").GetSelectedPlots();
                // All selected plots lie in block 0_0. The bank sits on the second plot at scale
                // 10, and the shopping center on the first.
                Assert.All(plots, p => Assert.Equal("CityBlock_0_0", p.parent.name));
                Transform bank = play.Find("BLD-00003_City Bank").transform;
                Assert.Equal(plots[1].position, bank.position);
                Assert.Equal(Vector3.one * 10f, bank.localScale);
                Assert.Equal(plots[0].position, play.Find("BLD-00002_Shopping Center").transform.position);
            }
        }

        [Fact]
        public void ModelLoaderPutsItsModelOnTheTargetOrReportsTheMissingTarget()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 0.1");
                Transform model = play.Find("MGE-00002_Building").transform;
                // The loader puts MGE-00002 on LoaderPlot at scale 10, with a mesh, and caches the
                // GLB file.
                Assert.Equal(play.Find("LoaderPlot").transform.position, model.position);
                Assert.Equal(Vector3.one * 10f, model.localScale);
                Assert.NotNull(model.Find("Building").GetComponent<MeshFilter>().sharedMesh);
                Assert.True(File.Exists(Path.Combine(play.DataDir, "MGE-00002.glb")));
            }
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // Clearing targetPlot before the first frame makes the loader log the missing
                // target and create nothing.
                play.Get<CityBuildingModelLoader>("CityBuildingModelLoader").targetPlot = null;
                play.Run("wait 0.1");
                Assert.True(play.Logged("❌ Target Plot is NOT assigned!"));
                Assert.Null(play.Find("MGE-00002_Building"));
            }
        }

        [Fact]
        public void GlbTestsShowEachStepAndTheSizeOrTheDownloadError()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                TMP_Text status = play.Get<TMP_Text>("Canvas/GLBStatusText");
                play.Run("wait 0.05");
                Assert.Equal("✅ GLB Download OK", status.text);
                Assert.True(play.Logged("GLB Size: 776 bytes"));
                play.Run("wait 1.1");
                Assert.Equal("✅ GLB Download OK\n\n📦 GLB Size: 776 bytes", status.text);
                play.Run("wait 2");
                // Two seconds on, the import line is appended. One more second and the whole text
                // is replaced by the created message, with the object's name using underscores for
                // spaces.
                Assert.EndsWith("⏳ شروع Import...", status.text);
                play.Run("wait 1");
                Assert.Equal("🎉 BUILDING CREATED!\n\nBLD-00002 Shopping Center", status.text);
                Assert.Equal(Vector3.one * 10f, play.Find("BLD-00002_Shopping_Center").transform.localScale);
            }
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // An unknown building id makes the download fail, and the status shows the HTTP
                // status line.
                play.Get<GLBTestUI>("GLBTest").modelURL = "https://assets.example/city-assets/buildings/BLD-09999/model.glb";
                play.Run("wait 0.05");
                Assert.Equal("❌ DOWNLOAD ERROR\n\nHTTP/1.1 404 Not Found", play.Get<TMP_Text>("Canvas/GLBStatusText").text);
            }
        }

        [Fact]
        public void ColliderHelpersAddTheirCollidersOnce()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // Each helper is invoked again after its own Start has already run, to prove the
                // second call adds nothing.
                play.Run("wait 0.05", "send RuntimeSetupBuilding SetupBuilding", "send MeshColliderBuilding GenerateColliders",
                    "send AutoColliderBuilding Start");
                Assert.Equal(2, play.Find("RuntimeSetupBuilding").GetComponentsInChildren<MeshCollider>(false).Length);
                Assert.NotNull(play.Get<BuildingClickHandler>("RuntimeSetupBuilding"));
                // The first setup logs 2 colliders and the repeated call logs 0. The added click
                // handler then opens the building info panel from a floor click.
                Assert.True(play.Logged("Colliders: 2") && play.Logged("RuntimeSetupBuilding | Colliders: 0"));
                play.Run("click RuntimeSetupBuilding/Floor2");
                Assert.True(play.Find("Canvas/BuildingInfoPanel").activeSelf);
                Assert.Equal(2, play.Find("MeshColliderBuilding").GetComponentsInChildren<MeshCollider>(false).Length);
                Assert.True(play.Logged("Collider Generated : 0 for MeshColliderBuilding"));
                // Even after Start runs twice, exactly one convex collider exists, with a 1×1×1
                // box.
                MeshCollider only = play.Find("AutoColliderBuilding").GetComponents<MeshCollider>().Single();
                Assert.True(only.convex);
                Assert.Equal(new Vector3(1f, 1f, 1f), only.bounds.size);
            }
        }

        [Fact]
        public void AutoPlayerStartsEachLegacyAnimationOnceWithItsSpeedAndWrapMode()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 2");
                Animation[] all = Object.FindObjectsOfType<Animation>(true);
                Assert.NotEmpty(all);
                // After 2 seconds every Animation's "Lights" state has speed 0.5, loops and is
                // enabled.
                Assert.All(all, a => Assert.Equal((0.5f, WrapMode.Loop, true), (a["Lights"].speed, a["Lights"].wrapMode, a["Lights"].enabled)));
                Assert.Equal(all.Length, play.Count("CITY ANIMATION PLAY: "));
                play.Run("wait 1");
                // The play log count matches the animation count and stays the same a second
                // later, so no animation is restarted.
                Assert.Equal(all.Length, play.Count("CITY ANIMATION PLAY: "));
            }
        }

        [Fact]
        public void MenuButtonLoadsTheCityMenu()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("click Canvas/MenuButton", "wait 0.05");
                // The menu button switches the engine to "1_CityMenu".
                Assert.Equal("1_CityMenu", Engine.CurrentScene);
            }
        }

        [Fact]
        public void PlotPanelShowsThePlotOpensItsLinksAndCloses()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                play.Run("wait 0.05", "click CityGenerator/Zone_1/Plot(Clone)");
                Assert.True(play.Find("Canvas/PlotPanel").activeSelf);
                // Clicking zone 1's first plot opens the panel with its title, owner and address.
                Assert.Equal("Plot A-1", play.Get<TMP_Text>("Canvas/PlotPanel/TitleText").text);
                Assert.Equal("MetaGlobal Estates", play.Get<TMP_Text>("Canvas/PlotPanel/OwnerText").text);
                Assert.Equal("Street 1, Block 1", play.Get<TMP_Text>("Canvas/PlotPanel/AddressText").text);
                play.Run("click Canvas/PlotPanel/WebsiteButton", "click Canvas/PlotPanel/InstagramButton", "click Canvas/PlotPanel/WhatsappButton");
                // Each link button's URL shows up in an "[OpenURL]" log line rather than being
                // opened.
                Assert.True(play.Logged("[OpenURL] https://plots.metaglobal.example"));
                Assert.True(play.Logged("[OpenURL] https://instagram.com/metaglobal.plots"));
                Assert.True(play.Logged("[OpenURL] https://wa.me/10000000009"));
                play.Run("click Canvas/PlotPanel/CloseButton");
                Assert.False(play.Find("Canvas/PlotPanel").activeSelf);
            }
        }
    }
}
