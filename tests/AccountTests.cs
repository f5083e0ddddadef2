/*
 * Drives the account flows end to end through a scripted Play session on the menu scene:
 * registration checks, login, resuming a stored session, logout, profile editing, avatar spawning
 * and land markers. Each test builds its own Play inside a using block and sends steps such as
 * click, type, wait, scene and send, then reads UI text, object state and the log. The session
 * lives in PlayerPrefs keys (CityAuthToken, CityUsername, CityUserID, SelectedAvatarID), which
 * carry over scene reloads within a test. Most tests first call SignIn, because they need an
 * account that exists on the server and a logged-in state.
 */
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Hierarchy path prefixes: L, R and E name panels under the canvas A, so R + "MessageText"
        /// gives "Canvas/RegisterPanel/MessageText".
        /// </summary>
        private const string A = "Canvas/", L = A + "LoginPanel/", R = A + "RegisterPanel/", E = A + "EditProfilePanel/";

        /// <summary>
        /// Reads the text of the TMP_Text found at the path through Play.Get.
        /// </summary>
        private static string Text(Play play, string path) { return play.Get<TMP_Text>(path).text; }

        /// <summary>Registers USER (email USER@city.test, password secret1) and logs in from the menu; the city loads.</summary>
        private static void SignIn(Play play, string user)
        {
            // Only the password is typed on the login panel. After registration the login email
            // field already holds the registered address, which the register test asserts. The
            // wait of 2 gives the register panel time to hand over to the login panel before that
            // typing starts.
            play.Run("wait 0.1", "click Canvas/MainMenu/AccountButton", "click " + L + "ShowRegisterButton",
                "type " + R + "EmailInput " + user + "@city.test", "type " + R + "UsernameInput " + user,
                "type " + R + "DisplayNameInput " + user + " Doe", "type " + R + "PasswordInput secret1",
                "click " + R + "RegisterButton", "wait 2", "type " + L + "PasswordInput secret1", "click " + L + "LoginButton", "wait 1.5");
        }

        [Fact]
        public void RegisterChecksEachFieldThenCreatesTheAccountOnceAndGoesToLogin()
        {
            // The using block disposes the Play session at the end of the test, including when an
            // assertion fails.
            using (Play play = new Play("1_CityMenu", true))
            {
                play.Run("wait 0.1", "click Canvas/MainMenu/AccountButton", "click " + L + "ShowRegisterButton");
                // Each entry fills the field that the matching message complains about. The last
                // entry types a 5-character password so that the fifth check, the length rule, can
                // fire.
                string[] steps = { "EmailInput eve@city.test", "UsernameInput eve", "DisplayNameInput Eve", "PasswordInput 12345" };
                string[] messages = { "Type your Email.", "Type your Username.", "Type your Display Name.", "Type your Password.", "more than 6 characters" };
                // Trace of the loop: at i = 0 the click shows "Type your Email." and the email is
                // typed, and so on up to i = 3, which shows the password message and types
                // "12345". At i = 4 the click shows "more than 6 characters". Because steps has
                // only 4 entries, nothing is typed after that.
                for (int i = 0; i < messages.Length; i++)
                {
                    play.Run("click " + R + "RegisterButton");
                    Assert.Contains(messages[i], Text(play, R + "MessageText"));
                    if (i < steps.Length) play.Run("type " + R + steps[i]);
                }

                // "secret1" has 7 characters, so it passes the length check and the request
                // reaches the server.
                play.Run("type " + R + "PasswordInput secret1", "click " + R + "RegisterButton", "wait 0.5");
                Assert.Equal("Created account going to Login...", Text(play, R + "MessageText"));
                // The success message stays up for a while before the panels swap. The further 1.5
                // lets the login panel open with eve's email carried over.
                play.Run("wait 1.5");
                Assert.True(play.Find(L).activeSelf);
                Assert.False(play.Find(R).activeSelf);
                Assert.Equal("eve@city.test", play.Get<TMP_InputField>(L + "EmailInput").text);

                // Reopening the register panel keeps eve's entries, so a second click sends the
                // same email and the server answers with the duplicate message.
                play.Run("click " + L + "ShowRegisterButton", "click " + R + "RegisterButton", "wait 0.5");
                Assert.Equal("This email is already registered.", Text(play, R + "MessageText"));
            }
        }

        [Fact]
        public void LoginChecksItsInputAndTheServerThenOpensTheProfileAndTheCity()
        {
            using (Play play = new Play("1_CityMenu", true))
            {
                SignIn(play, "eve");
                // Logs out and reloads the menu so the login panel starts empty. The login panel's
                // messages write "Your" with a capital, unlike the register panel's, and the
                // asserts match each one exactly.
                play.Run("click Canvas/LoggedInMenu/LogoutButton", "scene 1_CityMenu", "wait 0.1", "click " + L + "LoginButton");
                Assert.Equal("Type Your Email.", Text(play, L + "MessageText"));
                play.Run("type " + L + "EmailInput eve@city.test", "click " + L + "LoginButton");
                Assert.Equal("Type Your Password.", Text(play, L + "MessageText"));
                // "wrong12" is not empty, so it passes the local checks and is rejected by the
                // server instead.
                play.Run("type " + L + "PasswordInput wrong12", "click " + L + "LoginButton", "wait 0.1");
                Assert.Equal("Invalid email or password.", Text(play, L + "MessageText"));

                // Counts the land requests logged so far, so the check after login shows exactly
                // one new request.
                int asked = play.Count("MY LAND REQUEST");
                play.Run("type " + L + "PasswordInput secret1", "click " + L + "LoginButton", "wait 0.5");
                Assert.Equal("Welcome, eve Doe!", Text(play, L + "MessageText"));
                Assert.True(play.Find(A + "ProfilePanel").activeSelf);
                Assert.Equal("eve@city.test", Text(play, A + "ProfilePanel/EmailText"));
                // The stored token is 64 characters. eve is the first account registered in this
                // session, so her ID is 1.
                Assert.Equal(64, PlayerPrefs.GetString("CityAuthToken", "").Length);
                Assert.Equal("eve", PlayerPrefs.GetString("CityUsername", ""));
                Assert.Equal(1, PlayerPrefs.GetInt("CityUserID", 0));
                Assert.Equal(asked + 1, play.Count("MY LAND REQUEST"));
                // Right after the welcome message the menu scene is still loaded. The explore
                // scene takes over within the next 0.6.
                Assert.Equal("1_CityMenu", Engine.CurrentScene);
                play.Run("wait 0.6");
                Assert.Equal("2_CityExplore", Engine.CurrentScene);
            }
        }

        [Fact]
        public void AutoLoginResumesTheSessionUntilTheServerForgetsTheToken()
        {
            using (Play play = new Play("1_CityMenu", true))
            {
                SignIn(play, "eve");
                // Reloads the menu without logging out. The token stored by SignIn is enough to
                // show the logged-in menu with the display name.
                play.Run("scene 1_CityMenu", "wait 0.2");
                Assert.True(play.Find("Canvas/LoggedInMenu").activeSelf);
                Assert.Equal("eve Doe", Text(play, "Canvas/LoggedInMenu/UsernameText"));
                Assert.False(play.Find(L).activeSelf);

                // Restarting the server drops the tokens it issued. The next auto login then gets
                // 401, which clears the stored token and username and brings back the login panel.
                play.StopServer();
                play.StartServer();
                play.Run("scene 1_CityMenu", "wait 0.2");
                Assert.True(play.Logged("AUTO LOGIN REQUEST FAILED: 401"));
                Assert.Equal("", PlayerPrefs.GetString("CityAuthToken", ""));
                Assert.Equal("", PlayerPrefs.GetString("CityUsername", ""));
                Assert.True(play.Find(L).activeSelf);
                Assert.False(play.Find("Canvas/LoggedInMenu").activeSelf);
            }
        }

        [Fact]
        public void AuthMenuFollowsTheSessionAndLogoutClearsIt()
        {
            using (Play play = new Play("1_CityMenu", true))
            {
                // Even after the register tab is chosen, opening the auth panel while logged out
                // shows the login panel, not the register panel.
                play.Run("wait 0.1", "click Canvas/AccountPanel/Tabs/RegisterTab", "click Canvas/OpenAuthButton");
                Assert.True(play.Find(L).activeSelf);
                Assert.False(play.Find(R).activeSelf);

                SignIn(play, "eve");
                // Once signed in, the same button opens the logged-in auth panel instead.
                play.Run("click Canvas/OpenAuthButton");
                Assert.True(play.Find(A + "LoggedInAuthPanel").activeSelf);
                Assert.Equal("eve Doe", Text(play, A + "LoggedInAuthPanel/UsernameText"));

                play.Run("click " + A + "LoggedInAuthPanel/LogoutButton");
                Assert.Equal("", PlayerPrefs.GetString("CityAuthToken", ""));
                Assert.Equal(0, PlayerPrefs.GetInt("CityUserID", 0));
                // activeInHierarchy also requires every parent to be active, so this checks that
                // the login panel can really be seen.
                Assert.True(play.Find(L).activeInHierarchy);
                Assert.False(play.Find(A + "LoggedInAuthPanel").activeSelf);
                Assert.False(play.Find("Canvas/LoggedInMenu").activeSelf);
            }
        }

        [Fact]
        public void EditProfileListsTheGendersAvatarsWithPreviewsAndSavesToTheServer()
        {
            using (Play play = new Play("1_CityMenu", true))
            {
                SignIn(play, "eve");
                // Index 2 of the gender dropdown is "female", as the profile text and the reopened
                // dropdown assert later. Only the avatars of that gender are listed.
                play.Run("click Canvas/LoggedInMenu/EditProfileButton", "choose " + E + "GenderDropdown 2", "wait 0.1");
                Transform list = play.Find(E + "AvatarSelectionPanel/AvatarContainer").transform;
                Assert.Equal(new[] { "female_01", "female_02" }, list.Cast<Transform>().Select(t => t.GetComponentInChildren<TMP_Text>().text).ToArray());
                // Every listed button has a preview texture loaded into its RawImage.
                Assert.All(list.Cast<Transform>(), t => Assert.NotNull(t.GetComponentInChildren<RawImage>().texture));

                // The path names the instantiated avatar button. The asserts show that the click
                // selects female_01, the first one in the list.
                play.Run("click " + E + "AvatarSelectionPanel/AvatarContainer/AvatarButton(Clone)", "type " + E + "AgeInput 30",
                    "type " + E + "CityInput Tabriz", "click " + E + "SaveButton", "wait 0.1");
                Assert.Equal("Selected Avatar: female_01", Text(play, E + "SelectedAvatarText"));
                Assert.Equal("Profile Saved Successfully!", Text(play, E + "MessageText"));
                // Saving spawns the chosen avatar under Player/AvatarRoot straight away, before
                // the profile panel opens.
                Assert.NotNull(play.Find("Player/AvatarRoot/PlayerAvatar_female_01"));
                play.Run("wait 1");
                Assert.True(play.Find(A + "ProfilePanel").activeSelf);
                Assert.Equal("female", Text(play, A + "ProfilePanel/GenderText"));
                Assert.Equal("Tabriz", Text(play, A + "ProfilePanel/CityText"));

                // The send step calls GetMyProfile. The logged reply shows the server storing age
                // as the string "30" and country as an empty string.
                play.Run("send CityAuthManager GetMyProfile", "wait 0.1");
                Assert.True(play.Logged("\"gender\":\"female\",\"age\":\"30\",\"country\":\"\",\"city\":\"Tabriz\",\"avatar_id\":\"female_01\""));
                // Reopening the editor restores the dropdown index, the age and the selected
                // avatar from the saved profile.
                play.Run("click " + A + "ProfilePanel/EditButton");
                Assert.Equal(2, play.Get<TMP_Dropdown>(E + "GenderDropdown").value);
                Assert.Equal("30", play.Get<TMP_InputField>(E + "AgeInput").text);
                Assert.Equal("Selected Avatar: female_01", Text(play, E + "SelectedAvatarText"));
            }
        }

        [Fact]
        public void PlayerAvatarSpawnsTheSavedAvatarWithItsPoseAndReportsAnUnknownOne()
        {
            using (Play play = new Play("SampleScene"))
            {
                // The ID is set before the first wait, so the avatar is spawned from PlayerPrefs
                // as the scene starts.
                PlayerPrefs.SetString("SelectedAvatarID", "male_03");
                play.Run("wait 0.1");
                Transform avatar = play.Find("Player/AvatarRoot/PlayerAvatar_male_03").transform;
                // The local pose must match the avatar's definition in CityAuthManager. Rotation
                // is compared as formatted Euler strings, so small float differences from the
                // quaternion round trip, below the printed precision, do not fail the test.
                AvatarDefinition def = play.Get<CityAuthManager>("CityAuthManager").availableAvatars.Single(a => a.id == "male_03");
                Assert.True(avatar.localPosition == def.playerPosition && avatar.localScale == def.playerScale);
                Assert.Equal(def.playerRotation.ToString(), avatar.localRotation.eulerAngles.ToString());
                // The spawned avatar's collider is disabled, and the object named "CITY ROBAT 1"
                // is deactivated.
                Assert.False(avatar.GetComponent<Collider>().enabled);
                Assert.False(play.Find("Player/CITY ROBAT 1").activeSelf);

                // An unknown ID is logged as an error after the reload, and AvatarRoot is left
                // with no children.
                PlayerPrefs.SetString("SelectedAvatarID", "ghost");
                play.Run("scene SampleScene", "wait 0.1");
                Assert.True(play.Logged("PLAYER AVATAR ERROR: Avatar NOT FOUND = ghost"));
                Assert.Equal(0, play.Find("Player/AvatarRoot").transform.childCount);
            }
        }

        [Fact]
        public void MyLandMarksAlicesLandAndNoneForBob()
        {
            using (Play play = new Play("1_CityMenu", true))
            {
                // The server answers alice's land request with LAND-0001. Its marker sits at
                // (12.5, 0, -30) and is scaled to 40 on x and z.
                SignIn(play, "alice");
                play.Run("wait 2");
                Assert.True(play.Logged("MY LAND FOUND"));
                Transform marker = play.Find("MyLand_LAND-0001").transform;
                Assert.Equal("(12.50, 0.00, -30.00)", marker.position.ToString());
                Assert.Equal(40f, marker.localScale.x);
                Assert.Equal(40f, marker.localScale.z);

                play.Run("click Canvas/LoggedInMenu/LogoutButton", "scene 1_CityMenu");
                SignIn(play, "bob");
                // bob has no land. The two send steps list the chat users, which include alice,
                // and create a conversation whose id is "1".
                play.Run("wait 2", "send CityAuthManager TestChatUsers", "send CityAuthManager TestCreateConversation", "wait 0.1");
                Assert.True(play.Logged("MY LAND: USER DOES NOT HAVE LAND"));
                // No MyLand_ root survives from alice's session once bob is signed in.
                Assert.DoesNotContain(Engine.Roots(), r => r.name.StartsWith("MyLand_"));
                Assert.True(play.Logged("\"username\":\"alice\""));
                Assert.True(play.Logged("{\"success\":true,\"conversation_id\":\"1\"}"));

                // Alice logs in from the city's own login panel, after its first land check.
                play.Run("click Canvas/LoggedInMenu/LogoutButton", "scene 2_CityExplore", "wait 2.5", "type " + L + "EmailInput alice@city.test",
                    "type " + L + "PasswordInput secret1", "click " + L + "LoginButton", "wait 2.5");
                // The marker appears after this login as well, so the land check runs again after
                // a login in the explore scene and not only when a scene starts.
                Assert.NotNull(play.Find("MyLand_LAND-0001"));
            }
        }
    }
}
