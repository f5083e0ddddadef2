// The player (does Unity's part): the city's generators, zones, plots and buildings from the API.
using UnityEngine;
using UnityEngine.UI;
using static Player.Kit;

namespace Player
{
    public static class CityWorldScene
    {
        /// <summary>
        /// The block prefab and CityBlockGenerator come first, because the zone loader, the spawner
        /// and both building placers take that generator.
        /// </summary>
        public static void Build(Transform canvas, GameObject player)
        {
            GameObject block = Prefab(Block);
            // A grid of 3 columns and 2 rows of blocks, starting from (-120, 0, -10).
            CityBlockGenerator blocks = Add<CityBlockGenerator>(Obj("CityBlockGenerator"), "columns", 3, "rows", 2,
                "startPosition", new Vector3(-120f, 0f, -10f), "plot02Prefab", block);
            Add<CityZoneLoader>(Obj("CityZoneLoader"), "player", player.transform, "cityGenerator", blocks, "zoneSizeX", 1);
            Add<CityBuildingAPIPlacer>(Obj("CityBuildingAPIPlacer"), "cityGenerator", blocks, "useRandomSeed", true);
            // Two building prefabs: a 20 by 40 by 20 tower, and a 20 by 30 by 20 tower with a
            // legacy "Lights" clip 2 seconds long.
            GameObject tower = Prefab(() => Cube("Tower", null, null, new Vector3(20f, 40f, 20f)));
            GameObject animated = Prefab(() =>
            {
                GameObject go = Cube("AnimatedTower", null, null, new Vector3(20f, 30f, 20f));
                Animation anim = go.AddComponent<Animation>();
                anim.clip = new AnimationClip { name = "Lights", legacy = true, length = 2f };
                // The clip is stored under its own name, so it can be played by name as well as
                // being the default clip.
                anim.AddClip(anim.clip, anim.clip.name);
                return go;
            });
            // A plotsPerFrame of 24 equals the number of plots that Block puts in one block.
            Add<BuildingSpawner>(Obj("BuildingSpawner"), "buildingPrefabs", new System.Collections.Generic.List<GameObject> { tower, animated },
                "plotsPerFrame", 24, "cityGenerator", blocks);
            CityBuildingPlacer placer = Add<CityBuildingPlacer>(Obj("CityBuildingPlacer"), "cityGenerator", blocks);
            Add<CityBuildingAutoPlacer>(Obj("CityBuildingAutoPlacer"), "buildingPlacer", placer);
            // The loader's plot is 16 by 0.2 by 16, the same size as each plot in a block.
            Add<CityBuildingModelLoader>(Obj("CityBuildingModelLoader"), "targetPlot",
                Cube("LoaderPlot", null, new Vector3(0f, 0.1f, -60f), new Vector3(16f, 0.2f, 16f)).transform);
            Add<CityBuildingAnimationAutoPlayer>(Obj("CityBuildingAnimationAutoPlayer"), "animationSpeed", 0.5f);

            GameObject info = UI("BuildingInfoPanel", canvas);
            BuildingInfoUI infoUI = Add<BuildingInfoUI>(Obj("BuildingInfoUI"), "panel", info,
                "titleText", Label("TitleText", info.transform), "buildingIDText", Label("BuildingIDText", info.transform),
                "blockText", Label("BlockText", info.transform), "ownerText", Label("OwnerText", info.transform),
                "descriptionText", Label("DescriptionText", info.transform),
                "websiteButton", Button("WebsiteButton", info.transform, "Website"), "instagramButton", Button("InstagramButton", info.transform, "Instagram"),
                "telegramButton", Button("TelegramButton", info.transform, "Telegram"), "whatsappButton", Button("WhatsappButton", info.transform, "WhatsApp"));
            Button("CloseButton", info.transform, "Close", infoUI.Hide);

            // One PlotData is made in memory and filled with fixed text and links. The plot
            // prefab's PlotClick is given this object.
            PlotData data = ScriptableObject.CreateInstance<PlotData>();
            Set(data, "plotName", "Plot A-1", "owner", "MetaGlobal Estates", "address", "Street 1, Block 1",
                "description", "A free plot by the main street.", "websiteURL", "https://plots.metaglobal.example",
                "instagramURL", "https://instagram.com/metaglobal.plots", "whatsappURL", "https://wa.me/10000000009");
            GameObject plot = Prefab(() =>
            {
                GameObject go = Cube("Plot", null, null, new Vector3(4f, 0.2f, 4f));
                go.AddComponent<Plot>();
                Add<PlotClick>(go, "data", data);
                return go;
            });
            Add<CityGenerator>(Obj("CityGenerator"), "plotPrefab", plot, "streetCount", 5, "blocksPerStreet", 2, "rowsPerBlock", 1, "colsPerBlock", 2);
            // The plot panel's buttons call PlotUI to open each link or to close the panel.
            GameObject plotPanel = UI("PlotPanel", canvas, false);
            PlotUI plotUI = Add<PlotUI>(Obj("PlotUI"), "panel", plotPanel, "titleText", Label("TitleText", plotPanel.transform),
                "ownerText", Label("OwnerText", plotPanel.transform), "addressText", Label("AddressText", plotPanel.transform),
                "descriptionText", Label("DescriptionText", plotPanel.transform));
            Button("WebsiteButton", plotPanel.transform, "Website", plotUI.OpenWebsite);
            Button("InstagramButton", plotPanel.transform, "Instagram", plotUI.OpenInstagram);
            Button("WhatsappButton", plotPanel.transform, "WhatsApp", plotUI.OpenWhatsapp);
            Button("CloseButton", plotPanel.transform, "Close", plotUI.ClosePanel);

            // Three buildings stand at z -60: two of two floors at x -30 and x 30, each with a
            // different setup component, and a single mesh at x 60. That mesh gets AutoCollider,
            // and no collider is added to it here.
            Building("RuntimeSetupBuilding", new Vector3(-30f, 0f, -60f)).AddComponent<BuildingRuntimeSetup>();
            Building("MeshColliderBuilding", new Vector3(30f, 0f, -60f)).AddComponent<AutoMeshColliderGenerator>();
            GameObject plain = Obj("AutoColliderBuilding", null, new Vector3(60f, 0.5f, -60f));
            plain.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube();
            plain.AddComponent<MeshRenderer>();
            plain.AddComponent<AutoCollider>();

            Add<GLBTestUI>(Obj("GLBTest"), "statusText", Label("GLBStatusText", canvas));
            Obj("GLBImporterTest").AddComponent<GLBImporterTest>();
            // The menu button on the canvas calls this object's OpenMenu.
            CityMenuButton menu = Obj("CityMenuButton").AddComponent<CityMenuButton>();
            Button("MenuButton", canvas, "Menu", menu.OpenMenu);
        }

        /// <summary>A city block: plots z01 to z24 in two rows, the ways between them and the base plate.</summary>
        private static GameObject Block()
        {
            GameObject block = Obj("Plot02");
            for (int i = 0; i < 24; i++)
                Cube("z" + (i + 1).ToString("00"), block.transform, new Vector3((i % 12 - 5.5f) * 19f, 0.1f, i < 12 ? -12f : 12f), new Vector3(16f, 0.2f, 16f));
            // The way runs 230 along x between the two rows, covering the plots' span of -112.5 to
            // 112.5. The base plate, 236 by 48, lies just beneath everything.
            Cube("ways", block.transform, new Vector3(0f, 0.05f, 0f), new Vector3(230f, 0.1f, 8f));
            Cube("backplat", block.transform, new Vector3(0f, -0.05f, 0f), new Vector3(236f, 0.1f, 48f));
            // Find depends on the exact names "z23" and "z24" made by the loop. z23 gets a marker
            // left at its defaults, and z24 gets one with hasUploadedBuilding set to true.
            block.transform.Find("z23").gameObject.AddComponent<UploadedBuildingMarker>();
            Add<UploadedBuildingMarker>(block.transform.Find("z24").gameObject, "hasUploadedBuilding", true);
            return block;
        }

        /// <summary>A building of two blank floors.</summary>
        private static GameObject Building(string name, Vector3 position)
        {
            GameObject go = Obj(name, null, position);
            // Floor1 spans heights 0 to 4. Floor2 is narrower at 6 by 6 and spans 4 to 8, so the
            // two floors stack with no gap.
            Cube("Floor1", go.transform, new Vector3(0f, 2f, 0f), new Vector3(8f, 4f, 8f));
            Cube("Floor2", go.transform, new Vector3(0f, 6f, 0f), new Vector3(6f, 4f, 6f));
            return go;
        }
    }
}
