// The player (does Unity's part): the account, profile and avatar parts of the menu and the city.
using UnityEngine;
using UnityEngine.UI;
using static Player.Kit;

namespace Player
{
    public static class AccountScene
    {
        /// <summary>CityAuthManager and its UI in 1_CityMenu, on the panels that the menu's account buttons share.</summary>
        public static void BuildMenu(Transform canvas, Scenes.AuthPanels panels, GameObject mainMenu, OpenAuthMenuButton openAuth)
        {
            CityAuthManager auth = BuildAuth(canvas, panels);
            auth.citySceneName = "2_CityExplore";
            openAuth.authManager = auth;
        }

        /// <summary>CityAuthManager, the player's avatar and my land in the city.</summary>
        public static void BuildCity(Transform canvas, GameObject player)
        {
            // Scenes.Auth makes the panels for this canvas, because the city has no menu panels to
            // share as BuildMenu does.
            CityAuthManager auth = BuildAuth(canvas, Scenes.Auth(canvas));
            // A cube child of the player. Its collider is removed on the next line, so the cube
            // only shows and adds no collision of its own to the player.
            GameObject robot = Cube("CITY ROBAT 1", player.transform);
            Object.DestroyImmediate(robot.GetComponent<Collider>());
            // The avatar root is an empty child of the player, and the avatar manager gets the
            // same auth manager as MyLandManager below. CityMovementScene.Build looks this
            // PlayerAvatarManager up on the player, so this method has to run on the player first.
            Add<PlayerAvatarManager>(player, "avatarRoot", Obj("AvatarRoot", player.transform).transform, "cityAuthManager", auth);
            GameObject marker = Prefab(() =>
            {
                // A flat marker, 1 by 1 wide and 0.05 high, made into the prefab that
                // MyLandManager receives as landMarkerPrefab.
                GameObject go = Cube("LandMarker", null, null, new Vector3(1f, 0.05f, 1f));
                go.AddComponent<LandAreaVisualizer>();
                return go;
            });
            Add<MyLandManager>(Obj("MyLandManager"), "authManager", auth, "landMarkerPrefab", marker);
        }

        /// <summary>The avatars that can be chosen: a blank placeholder model (a cube) each.</summary>
        public static AvatarDefinition[] Avatars()
        {
            // Five choices: three with gender "male" and two with "female". The gender decides
            // which walk clip name Avatar gives each model.
            return new[] { Avatar("male_01", "male"), Avatar("male_02", "male"), Avatar("male_03", "male"),
                Avatar("female_01", "female"), Avatar("female_02", "female") };
        }

        /// <summary>The avatar's legacy Animation with its walk clip (an empty placeholder clip), named as PlayerWASDController looks for it.</summary>
        private static GameObject Walker(GameObject avatar, string clipName)
        {
            // The clip is marked legacy because the legacy Animation component only plays legacy
            // clips. It holds no curves, only its name and a length of 1 second.
            AnimationClip walk = new AnimationClip { name = clipName, legacy = true, length = 1f };
            Animation animation = avatar.AddComponent<Animation>();
            // Adding the clip under clipName lets it be found by that name. Setting it as the
            // default clip makes it the one that plays when no name is given.
            animation.AddClip(walk, clipName);
            animation.clip = walk;
            return avatar;
        }

        /// <summary>
        /// The prefab lambda makes a cube named "Avatar_" plus the id, for example
        /// "Avatar_female_01". Its walk clip is named "mixamo.com" when the gender is exactly
        /// "female", and "Take 001" for any other gender, "male" included.
        /// </summary>
        private static AvatarDefinition Avatar(string id, string gender)
        {
            return new AvatarDefinition
            {
                id = id, gender = gender, prefab = Prefab(() => Walker(Cube("Avatar_" + id), gender == "female" ? "mixamo.com" : "Take 001")),
                playerPosition = new Vector3(0f, -0.1f, 0f), playerRotation = new Vector3(0f, 180f, 0f), playerScale = new Vector3(0.6f, 1.8f, 0.4f)
            };
        }

        /// <summary>CityAuthManager with its forms in the shared panels, the logged-in menu, the open-auth button and the avatar preview.</summary>
        private static CityAuthManager BuildAuth(Transform canvas, Scenes.AuthPanels panels)
        {
            // Short names for the shared panels' transforms. Every form control below is made as a
            // child of one of them.
            Transform login = panels.Login.transform, register = panels.Register.transform, profile = panels.Profile.transform;
            Transform edit = panels.EditProfile.transform, authPanel = panels.LoggedInAuth.transform;
            GameObject menu = UI("LoggedInMenu", canvas, false);
            // The avatar list is made under the edit-profile panel, so it belongs to that form
            // rather than to the canvas.
            GameObject selection = UI("AvatarSelectionPanel", edit, false);
            // Each avatar button prefab holds its Button, a name label and a RawImage preview, and
            // all three are passed to AvatarButtonUI.
            GameObject avatarButton = Prefab(() =>
            {
                Button b = Button("AvatarButton", null, null);
                Add<AvatarButtonUI>(b.gameObject, "button", b, "avatarNameText", Label("Name", b.transform),
                    "previewImage", UI("Preview", b.transform).AddComponent<RawImage>());
                return b.gameObject;
            });
            // The preview rig sits 1000 units below the origin, away from the city. Its camera,
            // root and light are its children and so stay with it.
            GameObject preview = Obj("AvatarPreview", null, new Vector3(0f, -1000f, 0f));
            Camera previewCamera = Obj("PreviewCamera", preview.transform).AddComponent<Camera>();
            // A disabled camera does not draw to the screen by itself. It is handed to
            // AvatarPreviewRenderer as previewCamera.
            previewCamera.enabled = false;
            AvatarPreviewRenderer renderer = Add<AvatarPreviewRenderer>(preview, "previewCamera", previewCamera,
                "previewRoot", Obj("PreviewRoot", preview.transform).transform, "previewLight", Obj("PreviewLight", preview.transform).AddComponent<Light>());

            // Each field name is paired with a control made under the matching panel. Names such
            // as "EmailInput", "MessageText" and "LogoutButton" repeat, but each sits under a
            // different parent and is a separate object.
            CityAuthManager auth = Add<CityAuthManager>(Obj("CityAuthManager"),
                "loginPanel", panels.Login, "loginEmailInput", Input("EmailInput", login), "loginPasswordInput", Input("PasswordInput", login),
                "loginButton", Button("LoginButton", login, "Login"), "showRegisterButton", Button("ShowRegisterButton", login, "Register"),
                "loginMessageText", Label("MessageText", login),
                "registerPanel", panels.Register, "registerEmailInput", Input("EmailInput", register),
                "registerUsernameInput", Input("UsernameInput", register), "registerDisplayNameInput", Input("DisplayNameInput", register),
                "registerPasswordInput", Input("PasswordInput", register), "registerButton", Button("RegisterButton", register, "Register"),
                "showLoginButton", Button("ShowLoginButton", register, "Login"), "registerMessageText", Label("MessageText", register),
                "profilePanel", panels.Profile, "editProfilePanel", panels.EditProfile,
                "profileDisplayNameText", Label("DisplayNameText", profile), "profileUsernameText", Label("UsernameText", profile),
                "profileEmailText", Label("EmailText", profile), "profileGenderText", Label("GenderText", profile),
                "profileAgeText", Label("AgeText", profile), "profileCountryText", Label("CountryText", profile),
                "profileCityText", Label("CityText", profile), "profileBioText", Label("BioText", profile),
                "profileEditButton", Button("EditButton", profile, "Edit Profile"), "profileBackButton", Button("BackButton", profile, "Back"),
                "genderInput", Dropdown("GenderDropdown", edit, "Select", "Male", "Female"), "ageInput", Input("AgeInput", edit),
                "countryInput", Input("CountryInput", edit), "cityInput", Input("CityInput", edit), "bioInput", Input("BioInput", edit),
                "instagramInput", Input("InstagramInput", edit), "telegramInput", Input("TelegramInput", edit),
                "whatsappInput", Input("WhatsappInput", edit), "websiteInput", Input("WebsiteInput", edit),
                "editProfileSaveButton", Button("SaveButton", edit, "Save"), "editProfileBackButton", Button("BackButton", edit, "Back"),
                "editProfileMessageText", Label("MessageText", edit),
                "avatarContainer", UI("AvatarContainer", selection.transform).transform, "avatarButtonPrefab", avatarButton,
                "avatarSelectionPanel", selection, "selectedAvatarText", Label("SelectedAvatarText", edit),
                "avatarPreviewRenderer", renderer,
                "loggedInPanel", menu, "loggedInUsernameText", Label("UsernameText", menu.transform),
                "loggedInStatusText", Label("StatusText", menu.transform), "loggedInProfileButton", Button("ProfileButton", menu.transform, "Profile"),
                "loggedInEditProfileButton", Button("EditProfileButton", menu.transform, "Edit Profile"),
                "loggedInLogoutButton", Button("LogoutButton", menu.transform, "Logout"),
                "loggedInAuthPanel", panels.LoggedInAuth, "loggedInAuthUsernameText", Label("UsernameText", authPanel),
                "loggedInAuthStatusText", Label("StatusText", authPanel), "loggedInAuthInfoText", Label("InfoText", authPanel),
                "loggedInAuthLogoutButton", Button("LogoutButton", authPanel, "Logout"), "loggedInAuthCloseButton", Button("CloseButton", authPanel, "Close"),
                "openAuthButton", Button("OpenAuthButton", canvas, "Account"), "availableAvatars", Avatars());
            // This button is made after Add returns because its click handler is auth.Logout,
            // which needs the finished manager.
            Set(auth, "profileLogoutButton", Button("LogoutButton", profile, "Logout", auth.Logout));
            return auth;
        }
    }
}
