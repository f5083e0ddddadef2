// The player (does Unity's part): the update check of 1_CityMenu.
using UnityEngine;
using static Player.Kit;

namespace Player
{
    public static class UpdateScene
    {
        /// <summary>GameVersionManager with UpdateUI and UpdateDownloader.</summary>
        public static void Build(Transform canvas)
        {
            // The UpdateUI component is added first because the downloader and the version manager
            // both receive it as their "updateUI" argument, so all three share one instance on the
            // same object.
            GameObject updater = Obj("UpdateManager");
            UpdateUI ui = updater.AddComponent<UpdateUI>();
            UpdateDownloader downloader = Add<UpdateDownloader>(updater, "updateUI", ui);
            Add<GameVersionManager>(updater, "updateUI", ui);

            Transform panel = UI("UpdatePanel", canvas).transform;
            // The downloader created above is handed to the UI as "downloader", and the Update and
            // Later buttons call StartUpdate and CloseUpdate on that same UpdateUI.
            Set(ui, "updatePanel", panel.gameObject, "titleText", Label("TitleText", panel, "Update Available"),
                "versionText", Label("VersionText", panel), "messageText", Label("MessageText", panel),
                "progressText", Label("ProgressText", panel), "progressBar", Slider("ProgressBar", panel),
                "updateButton", Button("UpdateButton", panel, "Update", ui.StartUpdate),
                "laterButton", Button("LaterButton", panel, "Later", ui.CloseUpdate), "downloader", downloader);
        }
    }
}
