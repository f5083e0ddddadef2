/*
 * Tests the update check run from 1_CityMenu against the version data that the test server serves
 * from the data folder. A newer version opens the update panel, and its Update button downloads
 * the zip into the Updates folder beside Application.dataPath, where it is compared byte for byte
 * with the served file. A mandatory flag hides the Later button. The same version, or an address
 * with no working server, logs the outcome and leaves the panel closed with the city menu still
 * reachable.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        [Fact]
        public void ANewerVersionShowsThePanelAndUpdateDownloadsTheFile()
        {
            string file = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Updates", "MetaGlobalExpo_v20.zip");
            // A file left from an earlier run could pass the byte comparison, so it is deleted
            // before the test and again in finally.
            File.Delete(file);
            try
            {
                using (Play play = new Play("1_CityMenu", withServer: true))
                {
                    play.Run("wait 0.5");
                    Assert.True(play.Find("Canvas/UpdatePanel").activeSelf);
                    Assert.Equal("Version 19.1.0", play.Get<TMP_Text>("Canvas/UpdatePanel/VersionText").text);
                    Assert.StartsWith("MetaGlobal City 19.1.0 is available", play.Get<TMP_Text>("Canvas/UpdatePanel/MessageText").text);
                    Assert.True(play.Find("Canvas/UpdatePanel/LaterButton").activeSelf);

                    play.Run("click Canvas/UpdatePanel/UpdateButton", "wait 0.5");
                    Assert.False(play.Find("Canvas/UpdatePanel").activeSelf);
                    Assert.Equal("100%", play.Get<TMP_Text>("Canvas/UpdatePanel/ProgressText").text);
                    Assert.Equal(1f, play.Get<Slider>("Canvas/UpdatePanel/ProgressBar").value);
                    Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "updates", "MetaGlobalCity-19.1.0.zip")),
                        File.ReadAllBytes(file));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AMandatoryUpdateHidesLater()
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data", "version.json");
            string json = File.ReadAllText(data);
            using (Play play = new Play("1_CityMenu"))
            {
                try
                {
                    // The flag is flipped only around StartServer and restored in finally, so the
                    // server must read version.json when it starts and other tests keep the
                    // original file.
                    File.WriteAllText(data, json.Replace("\"mandatory\": false", "\"mandatory\": true"));
                    play.StartServer();
                }
                finally
                {
                    File.WriteAllText(data, json);
                }
                play.Run("wait 0.5");
                Assert.True(play.Find("Canvas/UpdatePanel").activeSelf);
                Assert.False(play.Find("Canvas/UpdatePanel/LaterButton").activeSelf);
            }
        }

        [Theory]
        [InlineData("19.1.0", "✅ GAME IS UP TO DATE")]
        [InlineData(null, "⚠ UPDATE CHECK FAILED")]
        public void TheSameVersionOrNoServerLeavesThePanelClosed(string current, string logged)
        {
            using (Play play = new Play("1_CityMenu", withServer: current != null))
            {
                // The version is set, or the server address replaced, after Boot but before any
                // frame runs, so the check sees the new value.
                if (current != null) play.Get<GameVersionManager>("UpdateManager").currentVersion = current;
                else Environment.SetEnvironmentVariable("CITY_SERVER", "http://127.0.0.1:9");
                // Clicking CityMenuButton shows that the menu still works while the panel stays
                // closed.
                play.Run("wait 0.5", "click Canvas/MainMenu/CityMenuButton");
                Assert.True(play.Logged(logged));
                Assert.False(play.Find("Canvas/UpdatePanel").activeSelf);
                Assert.True(play.Find("Canvas/CityMenu").activeSelf);
            }
        }
    }
}
