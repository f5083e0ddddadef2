/*
 * Runs the player's account flow in a Unity scene against a JSON web API: registering, logging in,
 * resuming a saved session, showing and editing a profile, picking an avatar and fetching the
 * player's land. Button listeners wired in Start call public methods that check input fields,
 * build a serializable request object, turn it into JSON with JsonUtility and hand it to a
 * coroutine that sends it with UnityWebRequest. State shared across these calls is the bearer
 * token (authToken, mirrored in PlayerPrefs under CityAuthToken), the cached currentUser,
 * selectedAvatarId and the land and rental records. Every authenticated call reads authToken, so a
 * login or auto-login has to finish before profile, land or chat requests can succeed. Success
 * paths then switch which panel GameObjects are active.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CityAuthManager : MonoBehaviour
{
    /// <summary>
    /// Every endpoint URL is this value with a relative path appended (register, login, me,
    /// my-land, profile/update, chat/...), so it needs its trailing slash; as a serialized field, a
    /// value set in the inspector replaces this initializer.
    /// </summary>
    [SerializeField]
    [Header("API")]
    private string apiBaseUrl = "https://city-api.example/wp-json/metacity/v1/";
    /// <summary>
    /// Avatar chosen in the edit form, empty meaning none. SelectAvatar, OpenEditProfile,
    /// auto-login and GetCurrentAvatarId write it, OnGenderChanged clears it, and
    /// SaveProfileCoroutine sends it as avatar_id.
    /// </summary>
    private string selectedAvatarId = "";

    /// <summary>
    /// When non-empty, a successful manual login loads this scene one second after the welcome
    /// message; left empty, the player stays on the profile panel. Auto-login never loads it.
    /// </summary>
    [Header("After Login")]
    public string citySceneName = "";

    [Header("Login UI")]
    public GameObject loginPanel;

    public TMP_InputField loginEmailInput;
    public TMP_InputField loginPasswordInput;
    public Button loginButton;
    public Button showRegisterButton;
    public TMP_Text loginMessageText;

    [Header("Register UI")]
    public GameObject registerPanel;

    public TMP_InputField registerEmailInput;
    public TMP_InputField registerUsernameInput;
    public TMP_InputField registerDisplayNameInput;
    public TMP_InputField registerPasswordInput;
    public Button registerButton;
    public Button showLoginButton;
    public TMP_Text registerMessageText;

    [Header("Profile UI")]
    public GameObject profilePanel;
    public GameObject editProfilePanel;

    public TMP_Text profileDisplayNameText;
    public TMP_Text profileUsernameText;
    public TMP_Text profileEmailText;
    public TMP_Text profileGenderText;
    public TMP_Text profileAgeText;
    public TMP_Text profileCountryText;
    public TMP_Text profileCityText;
    public TMP_Text profileBioText;

    public Button profileEditButton;
    public Button profileBackButton;
    public Button profileLogoutButton;

    [Header("Edit Profile UI")]
    public TMP_Dropdown genderInput;
    public TMP_InputField ageInput;
    public TMP_InputField countryInput;
    public TMP_InputField cityInput;
    public TMP_InputField bioInput;
    public TMP_InputField instagramInput;
    public TMP_InputField telegramInput;
    public TMP_InputField whatsappInput;
    public TMP_InputField websiteInput;

    public Button editProfileSaveButton;
    public Button editProfileBackButton;
    public TMP_Text editProfileMessageText;

    [Header("Avatar Selection UI")]
    public Transform avatarContainer;

    public GameObject avatarButtonPrefab;
    public GameObject avatarSelectionPanel;
    public TMP_Text selectedAvatarText;

    [Header("Avatar Preview")]
    public AvatarPreviewRenderer avatarPreviewRenderer;

    [Header("Logged In Menu")]
    public GameObject loggedInPanel;

    public TMP_Text loggedInUsernameText;
    public TMP_Text loggedInStatusText;
    public Button loggedInProfileButton;
    public Button loggedInEditProfileButton;
    public Button loggedInLogoutButton;
    
    [Header("Logged In Auth Panel")]
    public GameObject loggedInAuthPanel;

    public TMP_Text loggedInAuthUsernameText;
    public TMP_Text loggedInAuthStatusText;
    public TMP_Text loggedInAuthInfoText;

    public Button loggedInAuthLogoutButton;
    public Button loggedInAuthCloseButton;
    
    [Header("Open Auth Button")]
    public Button openAuthButton;

    /// <summary>
    /// User record cached by ShowProfile or auto-login. OpenEditProfile, OpenAuthMenu and
    /// OpenProfileFromMenu depend on it being set, and SaveProfileCoroutine updates it in place
    /// after a save.
    /// </summary>
    private UserData currentUser;
    /// <summary>
    /// Bearer token put into the Authorization header of every authenticated request; an empty
    /// string means logged out, which is what IsLoggedIn tests.
    /// </summary>
    private string authToken = "";
    
    /// <summary>
    /// Filled only by GetMyLandCoroutine. myLand is set to null when the server reports has_land
    /// false, while myRental still takes whatever rental record that reply carries.
    /// </summary>
    private LandData myLand;
    private RentalData myRental;
    
    [Header("Avatar Database")]
    public AvatarDefinition[] availableAvatars;

    /// <summary>
    /// True only after a land request returned a land object; until that request completes it
    /// reports false even for a player who owns land.
    /// </summary>
    public bool HasLand()
    {
        return myLand != null;
    }

    public LandData GetMyLandData()
    {
        return myLand;
    }

    public RentalData GetMyRentalData()
    {
        return myRental;
    }

    #region Unity

    /// <summary>
    /// Reads the saved token first and decides at the end between resuming the session and showing
    /// the login form. Each button is null-checked so a scene can leave any of them unassigned.
    /// </summary>
    private void Start()
    {
        // Empty default means no saved session; only a successful manual login writes this key.
        authToken = PlayerPrefs.GetString("CityAuthToken", "");

        if (loginButton != null)
            loginButton.onClick.AddListener(Login);

        if (registerButton != null)
            registerButton.onClick.AddListener(Register);

        if (showRegisterButton != null)
            showRegisterButton.onClick.AddListener(ShowRegister);

        if (showLoginButton != null)
            showLoginButton.onClick.AddListener(ShowLogin);

        if (profileBackButton != null)
            profileBackButton.onClick.AddListener(CloseProfile);

        if (profileEditButton != null)
            profileEditButton.onClick.AddListener(OpenEditProfile);

        if (editProfileBackButton != null)
            editProfileBackButton.onClick.AddListener(CloseEditProfile);

        if (editProfileSaveButton != null)
            editProfileSaveButton.onClick.AddListener(SaveProfile);
        
        if (loggedInProfileButton != null)
            loggedInProfileButton.onClick.AddListener(OpenProfileFromMenu);

        if (loggedInEditProfileButton != null)
            loggedInEditProfileButton.onClick.AddListener(OpenEditProfile);

        if (loggedInLogoutButton != null)
            loggedInLogoutButton.onClick.AddListener(Logout);
        
        if (loggedInAuthLogoutButton != null)
            loggedInAuthLogoutButton.onClick.AddListener(Logout);

        if (loggedInAuthCloseButton != null)
            loggedInAuthCloseButton.onClick.AddListener(CloseLoggedInAuthPanel);
        
        if (openAuthButton != null)
            openAuthButton.onClick.AddListener(OpenAuthMenu);
        
        // Removing before adding keeps OnGenderChanged attached at most once from code; every
        // dropdown change then rebuilds the avatar list.
        if (genderInput != null)
        {
            genderInput.onValueChanged.RemoveListener(OnGenderChanged);
            genderInput.onValueChanged.AddListener(OnGenderChanged);

            Debug.Log("GENDER DROPDOWN LISTENER REGISTERED");
        }
        else
        {
            Debug.LogError("GENDER INPUT IS NOT ASSIGNED!");
        }

        // Logs the option list because GetSelectedGender relies on indexes 1 and 2 being male and
        // female; a reordered dropdown shows up in this output.
        if (genderInput != null)
        {
            Debug.Log("GENDER OPTIONS COUNT: " + genderInput.options.Count);

            for (int i = 0; i < genderInput.options.Count; i++)
            {
                Debug.Log(
                    "GENDER OPTION " + i + " = " +
                    genderInput.options[i].text
                );
            }
        }

        // A saved token is accepted only after the me endpoint confirms it in AutoLoginCoroutine;
        // no panel changes here until that reply arrives.
        if (!string.IsNullOrEmpty(authToken))
        {
            Debug.Log("AUTO LOGIN: Token found. Checking session...");
            StartCoroutine(AutoLoginCoroutine());
        }
        else
        {
            Debug.Log("AUTO LOGIN: No saved token.");
            ShowLogin();
        }
    }

    #endregion

    #region UI

    /// <summary>
    /// Activates the login panel and hides every other account panel, including both logged-in
    /// panels, without touching the token. Used on first launch, after a cleared session and by
    /// OpenAuthMenu when nobody is logged in.
    /// </summary>
    public void ShowLogin()
    {
        if (loginPanel != null)
            loginPanel.SetActive(true);

        if (registerPanel != null)
            registerPanel.SetActive(false);

        if (profilePanel != null)
            profilePanel.SetActive(false);

        if (editProfilePanel != null)
            editProfilePanel.SetActive(false);

        if (loggedInPanel != null)
            loggedInPanel.SetActive(false);

        if (loggedInAuthPanel != null)
            loggedInAuthPanel.SetActive(false);

        ClearMessages();
        Debug.Log("SHOW LOGIN | Token exists: " + !string.IsNullOrEmpty(authToken));
    }

    /// <summary>
    /// Swaps login for register only; profile and logged-in panels keep whatever state they already
    /// had.
    /// </summary>
    public void ShowRegister()
    {
        if (loginPanel != null)
            loginPanel.SetActive(false);

        if (registerPanel != null)
            registerPanel.SetActive(true);

        ClearMessages();
    }

    #endregion

    #region Register

    /// <summary>
    /// Checks the fields in the order email, username, display name, password, and stops at the
    /// first failure with one message. Text fields are trimmed but the password is taken as typed,
    /// so spaces count toward its length. Example: a 5-character password is rejected and a
    /// 6-character one passes.
    /// </summary>
    public void Register()
    {
        string email =
            registerEmailInput != null
            ? registerEmailInput.text.Trim()
            : "";

        string username =
            registerUsernameInput != null
            ? registerUsernameInput.text.Trim()
            : "";

        string displayName =
            registerDisplayNameInput != null
            ? registerDisplayNameInput.text.Trim()
            : "";

        string password =
            registerPasswordInput != null
            ? registerPasswordInput.text
            : "";

        if (string.IsNullOrEmpty(email))
        {
            ShowRegisterMessage("Email khod ravared konid / Type your Email.");
            return;
        }

        if (string.IsNullOrEmpty(username))
        {
            ShowRegisterMessage("Username khod ra vared konid / Type your Username.");
            return;
        }

        if (string.IsNullOrEmpty(displayName))
        {
            ShowRegisterMessage("Display Name khod ra vared konid / Type your Display Name.");
            return;
        }

        if (string.IsNullOrEmpty(password))
        {
            ShowRegisterMessage("Password khod ra vared konid / Type your Password.");
            return;
        }

        if (password.Length < 6)
        {
            ShowRegisterMessage("Password must be more than 6 characters / Password Bayad Bishtar Az 6 Karakter Bashad.");
            return;
        }

        RegisterRequest request = new RegisterRequest()
        {
            email = email,
            password = password,
            username = username,
            display_name = displayName
        };

        // JsonUtility writes each public field under its declared name, so the field names are the
        // JSON keys sent; renaming one changes the request body.
        string json = JsonUtility.ToJson(request);

        StartCoroutine(RegisterRequestCoroutine(json));
    }

    /// <summary>
    /// Posts the registration body and, when the reply parses with success true, prefills the login
    /// form and switches to it after 1.5 seconds. The new account is not logged in automatically;
    /// the player still has to press login.
    /// </summary>
    private IEnumerator RegisterRequestCoroutine(string json)
    {
        ShowRegisterMessage("Creating Your Account...");

        string url = apiBaseUrl + "register";
        
        // Any saved session is dropped before sending, so even a failed registration leaves the
        // player logged out and the next launch shows the login form.
        authToken = "";

        PlayerPrefs.DeleteKey("CityAuthToken");
        PlayerPrefs.Save();
        UnityWebRequest request = new UnityWebRequest(url, "POST");

        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);

        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Accept", "application/json");

        // The coroutine resumes here on a later frame once the request finishes or fails; result
        // then separates transport or HTTP errors from a 2xx reply.
        yield return request.SendWebRequest();

        string responseText = "";

        if (request.downloadHandler != null)
        {
            responseText = request.downloadHandler.text;
        }

        // A 2xx status is not enough: the body's own success flag still decides, and a body
        // without that key parses as false and falls to the failure message.
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("REGISTER RESPONSE: " + responseText);

            RegisterResponse response = null;

            try
            {
                // JsonUtility throws on malformed JSON; catching it leaves response null so the
                // generic failure text is shown instead of the coroutine stopping.
                response = JsonUtility.FromJson<RegisterResponse>(responseText);
            }
            catch (Exception e)
            {
                Debug.LogError("REGISTER JSON ERROR: " + e.Message);
            }

            if (response != null && response.success)
            {
                ShowRegisterMessage("Created account going to Login...");

                // Prefills the login email from the server's copy of the user rather than the
                // typed address; a reply without a user leaves the field as it was.
                if (loginEmailInput != null && response.user != null)
                {
                    loginEmailInput.text = response.user.email;
                }

                if (loginPasswordInput != null)
                {
                    loginPasswordInput.text = "";
                }

                yield return new WaitForSeconds(1.5f);

                ShowLogin();
            }
            else
            {
                // A server-supplied message replaces this default whenever it is present.
                string message = "Not Created.";

                if (response != null && !string.IsNullOrEmpty(response.message))
                {
                    message = response.message;
                }

                ShowRegisterMessage(message);
            }
        }
        else
        {
            Debug.LogError(
                "REGISTER ERROR: " + request.error +
                "\nHTTP CODE: " + request.responseCode +
                "\nRESPONSE: " + responseText);

            ShowRegisterMessage("error to server :\n" + request.error);
        }

        // Disposed by hand because the request is not in a using block; no branch above leaves the
        // coroutine early, so every path reaches this call.
        request.Dispose();
    }

    #endregion

    #region Login

    /// <summary>
    /// Only checks that both fields are non-empty; the email is trimmed and the password is sent
    /// exactly as typed.
    /// </summary>
    public void Login()
    {
        string email =
            loginEmailInput != null
            ? loginEmailInput.text.Trim()
            : "";

        string password =
            loginPasswordInput != null
            ? loginPasswordInput.text
            : "";

        if (string.IsNullOrEmpty(email))
        {
            ShowLoginMessage("Type Your Email.");
            return;
        }

        if (string.IsNullOrEmpty(password))
        {
            ShowLoginMessage("Type Your Password.");
            return;
        }

        LoginRequest request = new LoginRequest()
        {
            email = email,
            password = password
        };

        string json = JsonUtility.ToJson(request);

        StartCoroutine(LoginRequestCoroutine(json));
    }
    /// <summary>
    /// Counts as logged in only when the reply parses, has success true and carries a non-empty
    /// token. That path stores the token and user fields in PlayerPrefs, restores the avatar id,
    /// shows the profile (which caches currentUser), starts the land request and optionally loads
    /// the city scene.
    /// </summary>
    private IEnumerator LoginRequestCoroutine(string json)
    {
        ShowLoginMessage("Login ...");

        string url = apiBaseUrl + "login";

        UnityWebRequest request = new UnityWebRequest(url, "POST");

        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);

        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        string responseText = "";

        if (request.downloadHandler != null)
        {
            responseText = request.downloadHandler.text;
        }

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("LOGIN RESPONSE: " + responseText);

            LoginResponse response = null;

            try
            {
                response = JsonUtility.FromJson<LoginResponse>(responseText);
            }
            catch (Exception e)
            {
                Debug.LogError("LOGIN JSON ERROR: " + e.Message);
            }

            // A reply with success true but no token still goes to the failure message, and
            // authToken keeps whatever value it had before.
            if (response != null && response.success && !string.IsNullOrEmpty(response.token))
            {
                authToken = response.token;
                Debug.Log("CHAT TEST TOKEN LENGTH: " + authToken.Length);
                PlayerPrefs.SetString("CityAuthToken", authToken);

                // User keys are written only when the reply includes a user; otherwise keys from
                // an earlier session stay, and GetUserID and the name getters return them.
                if (response.user != null)
                {
                    PlayerPrefs.SetInt("CityUserID", response.user.id);
                    PlayerPrefs.SetString("CityUserEmail", response.user.email ?? "");
                    PlayerPrefs.SetString("CityUsername", response.user.username ?? "");
                    PlayerPrefs.SetString("CityDisplayName", response.user.display_name ?? "");
                }

                PlayerPrefs.Save();
                // A server avatar id replaces the locally remembered one; without it the last
                // locally selected avatar stays in SelectedAvatarID for later lookups by
                // GetCurrentAvatarId.
                if (response.user != null && !string.IsNullOrEmpty(response.user.avatar_id))
                {
                    PlayerPrefs.SetString("SelectedAvatarID", response.user.avatar_id);

                    Debug.Log("🔥 LOGIN AVATAR RESTORED = " + response.user.avatar_id);
                }
                else
                {
                    string localAvatar =
                        PlayerPrefs.GetString(
                            "SelectedAvatarID",
                            ""
                        );

                    if (!string.IsNullOrEmpty(localAvatar))
                    {
                        Debug.Log(
                            "🔥 USING LAST LOCAL AVATAR = " +
                            localAvatar
                        );
                    }
                }
                Debug.Log("=================================");
                Debug.Log("CITY LOGIN SUCCESS");
                Debug.Log("TOKEN SAVED");
                Debug.Log("USER ID: " + GetUserID());
                Debug.Log("=================================");

                string displayName = "";

                if (response.user != null)
                {
                    displayName = response.user.display_name;
                }

                ShowLoginMessage("Welcome, " + displayName + "!");

                // ShowProfile is what sets currentUser on this path; with a null user it logs and
                // returns, leaving currentUser unchanged and the login panel visible.
                ShowProfile(response.user);
                
                // GetMyLand runs as its own coroutine and is not waited for, so the scene load
                // below can begin before myLand is filled.
                GetMyLand();

                if (!string.IsNullOrEmpty(citySceneName))
                {
                    // One-second pause lets the welcome text show before the scene switch.
                    yield return new WaitForSeconds(1f);

                    SceneManager.LoadScene(citySceneName);
                }
            }
            else
            {
                string message = "Not Enter To Your Account.";

                if (response != null && !string.IsNullOrEmpty(response.message))
                {
                    message = response.message;
                }

                ShowLoginMessage(message);
            }
        }
        else
        {
            Debug.LogError(
                "LOGIN ERROR: " + request.error +
                "\nHTTP CODE: " + request.responseCode +
                "\nRESPONSE: " + responseText);

            ShowLoginMessage("Error To Connect To Server:\n" + request.error);
        }

        request.Dispose();
    }
    
    /// <summary>
    /// Clears the token, the cached user and the five session keys in PlayerPrefs but keeps
    /// SelectedAvatarID, so the next login on this device can fall back to that avatar.
    /// </summary>
    public void Logout()
    {
        authToken = "";
        currentUser = null;

        PlayerPrefs.DeleteKey("CityAuthToken");
        PlayerPrefs.DeleteKey("CityUserID");
        PlayerPrefs.DeleteKey("CityUserEmail");
        PlayerPrefs.DeleteKey("CityUsername");
        PlayerPrefs.DeleteKey("CityDisplayName");
        PlayerPrefs.Save();

        Debug.Log("CITY LOGOUT");

        if (loggedInPanel != null)
            loggedInPanel.SetActive(false);

        if (loggedInAuthPanel != null)
            loggedInAuthPanel.SetActive(false);

        if (profilePanel != null)
            profilePanel.SetActive(false);

        if (editProfilePanel != null)
            editProfilePanel.SetActive(false);

        // GameObject.Find matches by name and returns only active objects, so an AccountPanel that
        // is already hidden is simply skipped.
        GameObject accountPanel =
            GameObject.Find("AccountPanel");

        if (accountPanel != null)
            accountPanel.SetActive(false);

        if (loginPanel != null)
            loginPanel.SetActive(true);

        if (registerPanel != null)
            registerPanel.SetActive(false);

        ClearMessages();

        Debug.Log("USER LOGGED OUT - LOGIN PANEL OPENED");
    }

    public string GetAuthToken()
    {
        return authToken;
    }

    /// <summary>
    /// Tests only that a token is held, not that the server still accepts it; right after Start a
    /// saved token counts as logged in before auto-login has confirmed it.
    /// </summary>
    public bool IsLoggedIn()
    {
        return !string.IsNullOrEmpty(authToken);
    }

    /// <summary>
    /// This and the three getters below read PlayerPrefs instead of currentUser; with nothing
    /// stored they return 0 or an empty string. Login and auto-login write these keys, Logout and
    /// ClearAuthSession delete them.
    /// </summary>
    public int GetUserID()
    {
        return PlayerPrefs.GetInt("CityUserID", 0);
    }

    public string GetUsername()
    {
        return PlayerPrefs.GetString("CityUsername", "");
    }

    public string GetDisplayName()
    {
        return PlayerPrefs.GetString("CityDisplayName", "");
    }

    public string GetEmail()
    {
        return PlayerPrefs.GetString("CityUserEmail", "");
    }

    /// <summary>
    /// Writes to the label when one is assigned and always logs, so messages still reach the
    /// console in scenes without the label.
    /// </summary>
    private void ShowLoginMessage(string message)
    {
        if (loginMessageText != null)
        {
            loginMessageText.text = message;
        }

        Debug.Log("LOGIN: " + message);
    }

    private void ShowRegisterMessage(string message)
    {
        if (registerMessageText != null)
        {
            registerMessageText.text = message;
        }

        Debug.Log("REGISTER: " + message);
    }
    #endregion
    
    /// <summary>
    /// The edit-profile message is not cleared here; OpenEditProfile resets that label itself.
    /// </summary>
    private void ClearMessages()
    {
        if (loginMessageText != null)
            loginMessageText.text = "";

        if (registerMessageText != null)
            registerMessageText.text = "";
    }
    
    #region Profile

    /// <summary>
    /// Fetches the me endpoint only to log the reply; it updates neither currentUser nor any panel.
    /// </summary>
    public void GetMyProfile()
    {
        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogError("NO AUTH TOKEN");
            return;
        }

        StartCoroutine(GetMyProfileCoroutine());
    }

    private IEnumerator GetMyProfileCoroutine()
    {
        string url = apiBaseUrl + "me";

        UnityWebRequest request = UnityWebRequest.Get(url);

        // The header never carries an empty token, because GetMyProfile refuses to start the
        // coroutine without one.
        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        string responseText = "";

        if (request.downloadHandler != null)
        {
            responseText = request.downloadHandler.text;
        }

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("=================================");
            Debug.Log("MY PROFILE RESPONSE:");
            Debug.Log(responseText);
            Debug.Log("=================================");
        }
        else
        {
            Debug.LogError(
                "MY PROFILE ERROR: " + request.error +
                "\nHTTP CODE: " + request.responseCode +
                "\nRESPONSE: " + responseText
            );
        }

        request.Dispose();
    }
    #endregion
    
    #region My Land

    /// <summary>
    /// Needs a token; login and auto-login both call it. The result reaches myLand and myRental
    /// only when the coroutine finishes, and callers read it through HasLand and the two getters.
    /// </summary>
    public void GetMyLand()
    {
        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogError("MY LAND: NO AUTH TOKEN");
            return;
        }

        StartCoroutine(GetMyLandCoroutine());
    }

    private IEnumerator GetMyLandCoroutine()
    {
        string url = apiBaseUrl + "my-land";

        Debug.Log("=================================");
        Debug.Log("MY LAND REQUEST");
        Debug.Log("URL: " + url);
        Debug.Log("=================================");

        UnityWebRequest request = UnityWebRequest.Get(url);

        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        string responseText = "";

        if (request.downloadHandler != null)
        {
            responseText = request.downloadHandler.text;
        }

        Debug.Log("MY LAND HTTP CODE: " + request.responseCode);
        Debug.Log("MY LAND RESPONSE:");
        Debug.Log(responseText);

        if (request.result == UnityWebRequest.Result.Success)
        {
            MyLandResponse response = null;

            try
            {
                response = JsonUtility.FromJson<MyLandResponse>(responseText);
            }
            catch (Exception e)
            {
                Debug.LogError("MY LAND JSON ERROR: " + e.Message);
            }

            if (response != null && response.success)
            {
                // has_land false is still a successful reply: myLand is cleared and the rental is
                // kept. The early yield break skips the Dispose at the bottom, which is why the
                // request is disposed just before it.
                if (!response.has_land)
                {
                    myLand = null;
                    myRental = response.rental;

                    Debug.Log("=================================");
                    Debug.Log("MY LAND: NO ASSIGNED LAND");
                    Debug.Log("MESSAGE: " + response.message);

                    if (response.rental != null)
                    {
                        Debug.Log("RENTAL STATUS: " + response.rental.status);
                    }

                    Debug.Log("=================================");
                    request.Dispose();
                    yield break;
                }

                // Even with has_land true the body may lack a land object, which leaves myLand
                // null and HasLand false.
                myLand = response.land;
                myRental = response.rental;

                Debug.Log("=================================");
                Debug.Log("MY LAND SUCCESS");
                Debug.Log("=================================");

                if (myLand != null)
                {
                    Debug.Log("LAND ID: " + myLand.land_id);
                    Debug.Log("BLOCK ID: " + myLand.block_id);
                    Debug.Log("LAND STATUS: " + myLand.status);
                    Debug.Log("LAND POSITION: " +
                        myLand.pos_x + ", " +
                        myLand.pos_y + ", " +
                        myLand.pos_z
                    );
                    Debug.Log("LAND SIZE LIMIT: " + myLand.size_limit);
                }

                if (myRental != null)
                {
                    Debug.Log("RENTAL ID: " + myRental.id);
                    Debug.Log("RENTAL STATUS: " + myRental.status);
                    Debug.Log("RENTAL MONTHS: " + myRental.months);
                    Debug.Log("RENTAL START: " + myRental.start_date);
                    Debug.Log("RENTAL END: " + myRental.end_date);
                }

                Debug.Log("=================================");
            }
            else
            {
                // An unparsable body or success false leaves myLand and myRental as an earlier
                // request left them.
                Debug.LogError("MY LAND: INVALID RESPONSE");
            }
        }
        else
        {
            Debug.LogError(
                "MY LAND ERROR: " + request.error +
                "\nHTTP CODE: " + request.responseCode +
                "\nRESPONSE: " + responseText
            );
        }

        request.Dispose();
    }

    #endregion
    
    #region Profile UI

    /// <summary>
    /// Fills each label through GetSafeValue so blank fields read Not Set, then hides the login,
    /// register, edit and auth panels and shows both the profile and the logged-in menu. It is also
    /// where currentUser gets cached for editing and for OpenAuthMenu.
    /// </summary>
    public void ShowProfile(UserData user)
    {
        if (user == null)
        {
            Debug.LogError("PROFILE USER DATA IS NULL");
            return;
        }

        currentUser = user;

        if (profileDisplayNameText != null)
            profileDisplayNameText.text = GetSafeValue(user.display_name);

        if (profileUsernameText != null)
            profileUsernameText.text = GetSafeValue(user.username);

        if (profileEmailText != null)
            profileEmailText.text = GetSafeValue(user.email);

        if (profileGenderText != null)
            profileGenderText.text = GetSafeValue(user.gender);

        if (profileAgeText != null)
            profileAgeText.text = GetSafeValue(user.age);

        if (profileCountryText != null)
            profileCountryText.text = GetSafeValue(user.country);

        if (profileCityText != null)
            profileCityText.text = GetSafeValue(user.city);

        if (profileBioText != null)
            profileBioText.text = GetSafeValue(user.bio);

        // حتماً فرم‌ها باید بسته شوند
        if (loginPanel != null)
            loginPanel.SetActive(false);

        if (registerPanel != null)
            registerPanel.SetActive(false);

        if (editProfilePanel != null)
            editProfilePanel.SetActive(false);

        if (loggedInAuthPanel != null)
            loggedInAuthPanel.SetActive(false);

        if (profilePanel != null)
            profilePanel.SetActive(true);

        if (loggedInPanel != null)
            loggedInPanel.SetActive(true);

        if (loggedInUsernameText != null)
        {
            // The display name falls back to the username when empty; a user with both empty shows
            // a blank label.
            string nameShow =
                !string.IsNullOrEmpty(user.display_name)
                ? user.display_name
                : user.username;

            loggedInUsernameText.text = nameShow;
        }

        if (loggedInStatusText != null)
        {
            loggedInStatusText.text = "● Online";
        }

        Debug.Log("PROFILE DISPLAYED: " + user.username);
    }
    /// <summary>
    /// Null and empty both map to Not Set; a whitespace-only string passes through unchanged.
    /// </summary>
    private string GetSafeValue(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "Not Set";
        }

        return value;
    }

    /// <summary>
    /// Returns to the login panel even while logged in; the logged-in menu panel is left as it was.
    /// </summary>
    public void CloseProfile()
    {
        if (profilePanel != null)
            profilePanel.SetActive(false);

        if (loginPanel != null)
            loginPanel.SetActive(true);
    }

    /// <summary>
    /// Copies currentUser into the edit form, restores the avatar selection, rebuilds the avatar
    /// cards for the current gender and swaps the profile panel for the edit panel. Without a
    /// cached user it only logs an error.
    /// </summary>
    public void OpenEditProfile()
    {
        if (currentUser == null)
        {
            Debug.LogError("CURRENT USER IS NULL");
            return;
        }

        // Setting the dropdown value fires onValueChanged whenever the value differs from the
        // current one, which runs OnGenderChanged and clears selectedAvatarId; that is why the
        // avatar id is restored only after this block.
        if (genderInput != null)
        {
            string genderValue =
                currentUser.gender != null
                ? currentUser.gender
                : "";

            // ToLower makes the match case-insensitive, so Female selects index 2. Any other
            // value, including empty, selects index 0, which GetSelectedGender reads back as no
            // gender.
            if (genderValue.ToLower() == "male")
            {
                genderInput.value = 1;
            }
            else if (genderValue.ToLower() == "female")
            {
                genderInput.value = 2;
            }
            else
            {
                genderInput.value = 0;
            }

            genderInput.RefreshShownValue();
        }

        if (ageInput != null)
            ageInput.text = currentUser.age != null ? currentUser.age : "";

        if (countryInput != null)
            countryInput.text = currentUser.country != null ? currentUser.country : "";

        if (cityInput != null)
            cityInput.text = currentUser.city != null ? currentUser.city : "";

        if (bioInput != null)
            bioInput.text = currentUser.bio != null ? currentUser.bio : "";

        if (instagramInput != null)
            instagramInput.text = currentUser.instagram != null ? currentUser.instagram : "";

        if (telegramInput != null)
            telegramInput.text = currentUser.telegram != null ? currentUser.telegram : "";

        if (whatsappInput != null)
            whatsappInput.text = currentUser.whatsapp != null ? currentUser.whatsapp : "";

        if (websiteInput != null)
            websiteInput.text = currentUser.website != null ? currentUser.website : "";

        // Has to stay after the gender block, or the listener's reset would wipe the stored
        // avatar.
        selectedAvatarId =
            currentUser.avatar_id != null
            ? currentUser.avatar_id
            : "";

        if (selectedAvatarText != null)
        {
            if (string.IsNullOrEmpty(selectedAvatarId))
            {
                selectedAvatarText.text = "No Avatar Selected";
            }
            else
            {
                selectedAvatarText.text = "Selected Avatar: " + selectedAvatarId;
            }
        }

        // Rebuilds the cards for the restored gender; at index 0 the list is emptied and the
        // selection panel hidden.
        RefreshAvatarList();

        if (profilePanel != null)
            profilePanel.SetActive(false);

        if (editProfilePanel != null)
            editProfilePanel.SetActive(true);

        if (editProfileMessageText != null)
            editProfileMessageText.text = "";
    }
    
    
    /// <summary>
    /// A gender change drops the current avatar choice, since the cards of the other gender
    /// disappear, then rebuilds the list. It also fires when OpenEditProfile sets the value in
    /// code.
    /// </summary>
    private void OnGenderChanged(int value)
    {
        Debug.Log("=================================");
        Debug.Log("GENDER CHANGED EVENT FIRED");
        Debug.Log("DROPDOWN VALUE: " + value);

        // The range check means a value outside the options list only skips the text log instead
        // of throwing.
        if (genderInput != null && value >= 0 && value < genderInput.options.Count)
        {
            Debug.Log("DROPDOWN TEXT: " + genderInput.options[value].text);
        }

        Debug.Log("SELECTED GENDER: " + GetSelectedGender());
        Debug.Log("=================================");

        selectedAvatarId = "";

        if (selectedAvatarText != null)
        {
            selectedAvatarText.text = "Select Your Avatar";
        }

        Debug.Log("🔥 ABOUT TO REFRESH AVATAR LIST");

RefreshAvatarList();

Debug.Log("🔥 REFRESH FINISHED");
    }

    public void CloseEditProfile()
    {
        if (editProfilePanel != null)
            editProfilePanel.SetActive(false);

        if (profilePanel != null)
            profilePanel.SetActive(true);
    }

    /// <summary>
    /// Only logs and starts the coroutine; the token check happens inside the coroutine so the edit
    /// form can show a message.
    /// </summary>
    public void SaveProfile()
    {
        Debug.Log("SAVE PROFILE BUTTON CLICKED");
        Debug.Log("🔥 SAVING AVATAR ID = " + selectedAvatarId);

        Debug.Log(
            "🔥 AUTH TOKEN LENGTH = " +
            (authToken != null ? authToken.Length.ToString() : "NULL")
        );

        StartCoroutine(SaveProfileCoroutine());
    }

    /// <summary>
    /// Sends gender, age, country, city, bio, avatar id and the four link fields in one POST;
    /// display name, username and email are not part of this request. A 2xx status alone counts as
    /// saved, and the reply body is only logged.
    /// </summary>
    private IEnumerator SaveProfileCoroutine()
    {
        Debug.Log("🔥🔥 SAVE PROFILE COROUTINE STARTED");

        // A missing token stops the save with a message asking the player to log in again, before
        // any request is built.
        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogError("AUTH TOKEN IS EMPTY");

            if (editProfileMessageText != null)
            {
                editProfileMessageText.text = "Please Login Again.";
            }

            yield break;
        }

        if (editProfileMessageText != null)
        {
            editProfileMessageText.text = "Saving...";
        }

        // Age defaults to 0, and TryParse also yields 0 for text such as abc, while 25 becomes 25;
        // an empty field sends 0 as well.
        int ageValue = 0;

        if (ageInput != null && !string.IsNullOrEmpty(ageInput.text))
        {
            int.TryParse(ageInput.text, out ageValue);
        }

        // selectedAvatarId may be empty, in which case avatar_id goes out as an empty string.
        ProfileUpdateRequest request = new ProfileUpdateRequest()
        {
            gender = GetSelectedGender(),

            age = ageValue,

            country = countryInput != null ? countryInput.text : "",
            city = cityInput != null ? cityInput.text : "",
            bio = bioInput != null ? bioInput.text : "",
            avatar_id = selectedAvatarId,

            instagram = instagramInput != null ? instagramInput.text : "",
            telegram = telegramInput != null ? telegramInput.text : "",
            whatsapp = whatsappInput != null ? whatsappInput.text : "",
            website = websiteInput != null ? websiteInput.text : ""
        };

        string json = JsonUtility.ToJson(request);

        Debug.Log("=================================");
        Debug.Log("PROFILE UPDATE JSON:");
        Debug.Log(json);
        Debug.Log("=================================");

        string url = apiBaseUrl + "profile/update";

        Debug.Log("PROFILE UPDATE URL: " + url);

        // The using block disposes the request after its body ends, including after the wait
        // further down.
        using (UnityWebRequest www = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);

            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();

            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Accept", "application/json");
            www.SetRequestHeader("Authorization", "Bearer " + authToken);

            yield return www.SendWebRequest();

            Debug.Log("PROFILE UPDATE HTTP CODE: " + www.responseCode);

            string responseText =
                www.downloadHandler != null
                ? www.downloadHandler.text
                : "";

            Debug.Log("PROFILE UPDATE RESPONSE:");
            Debug.Log(responseText);

            if (www.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("PROFILE SAVED SUCCESSFULLY");

                if (editProfileMessageText != null)
                {
                    editProfileMessageText.text = "Profile Saved Successfully!";
                }

                // Mirrors the sent values into currentUser so the profile redraw shows them
                // without a new fetch; age keeps the raw typed text here, not the parsed number.
                if (currentUser != null)
                {
                    currentUser.gender = GetSelectedGender();
                    currentUser.age = ageInput != null ? ageInput.text : "";
                    currentUser.country = countryInput != null ? countryInput.text : "";
                    currentUser.city = cityInput != null ? cityInput.text : "";
                    currentUser.bio = bioInput != null ? bioInput.text : "";
                    currentUser.avatar_id = selectedAvatarId;
                    // The player's avatar is refreshed and SelectedAvatarID written only when a
                    // PlayerAvatarManager is found in the scene; with none, the saved choice stays
                    // whatever SelectAvatar last wrote.
                    PlayerAvatarManager player =
FindObjectOfType<PlayerAvatarManager>();

if (player != null)
{
    player.RefreshAvatar();
    if (!string.IsNullOrEmpty(selectedAvatarId))
    {
        PlayerPrefs.SetString(
            "SelectedAvatarID",
            selectedAvatarId
        );

        PlayerPrefs.Save();

        Debug.Log(
            "💾 AVATAR SAVED AFTER PROFILE UPDATE = " +
            selectedAvatarId
        );
    }

    Debug.Log("🔥 PLAYER AVATAR REFRESHED AFTER SAVE");
}
                    currentUser.instagram = instagramInput != null ? instagramInput.text : "";
                    currentUser.telegram = telegramInput != null ? telegramInput.text : "";
                    currentUser.whatsapp = whatsappInput != null ? whatsappInput.text : "";
                    currentUser.website = websiteInput != null ? websiteInput.text : "";
                }

                // Short pause shows the success message before the edit panel closes and the
                // profile is redrawn from currentUser.
                yield return new WaitForSeconds(0.8f);

                CloseEditProfile();
                ShowProfile(currentUser);
            }
            else
            {
                Debug.LogError("PROFILE UPDATE ERROR: " + www.error);
                Debug.LogError("PROFILE UPDATE HTTP CODE: " + www.responseCode);
                Debug.LogError("PROFILE UPDATE RESPONSE: " + responseText);

                if (editProfileMessageText != null)
                {
                    editProfileMessageText.text =
                        "Save Failed: " + www.responseCode;
                }
            }
        }
    }
    /// <summary>
    /// Shows the logged-in menu with the name and online label and hides the login, register,
    /// profile and edit panels. Auto-login calls it right after ShowProfile, so the profile panel
    /// opened there is closed again and only the menu remains.
    /// </summary>
    private void ShowLoggedInMenu(UserData user)
    {
        if (user == null)
            return;

        if (loggedInPanel != null)
            loggedInPanel.SetActive(true);

        if (loggedInUsernameText != null)
        {
            string nameShow =
                !string.IsNullOrEmpty(user.display_name)
                ? user.display_name
                : user.username;

            loggedInUsernameText.text = nameShow;
        }

        if (loggedInStatusText != null)
        {
            loggedInStatusText.text = "● Online";
        }

        if (loginPanel != null)
            loginPanel.SetActive(false);

        if (registerPanel != null)
            registerPanel.SetActive(false);

        if (profilePanel != null)
            profilePanel.SetActive(false);

        if (editProfilePanel != null)
            editProfilePanel.SetActive(false);
    }
    /// <summary>
    /// Ignores the click while no user is cached.
    /// </summary>
    private void OpenProfileFromMenu()
    {
        if (currentUser != null)
        {
            ShowProfile(currentUser);
        }
    }
    
    /// <summary>
    /// Opens the already-logged-in panel with the user's name and a fixed info text; it hides no
    /// other panel.
    /// </summary>
    private void ShowLoggedInAuthPanel()
    {
        if (currentUser == null)
            return;

        if (loggedInAuthPanel != null)
            loggedInAuthPanel.SetActive(true);

        if (loggedInAuthUsernameText != null)
        {
            string nameShow =
                !string.IsNullOrEmpty(currentUser.display_name)
                ? currentUser.display_name
                : currentUser.username;

            loggedInAuthUsernameText.text = nameShow;
        }

        if (loggedInAuthStatusText != null)
        {
            loggedInAuthStatusText.text = "● Online";
        }

        if (loggedInAuthInfoText != null)
        {
            loggedInAuthInfoText.text =
                "You are already logged in.\n" +
                "To logout, use the button below.";
        }
    }

    private void CloseLoggedInAuthPanel()
    {
        if (loggedInAuthPanel != null)
            loggedInAuthPanel.SetActive(false);
    }
    
    /// <summary>
    /// Needs both a cached user and a token; a saved token whose auto-login has not finished yet
    /// still leads to the login form.
    /// </summary>
    public void OpenAuthMenu()
    {
        if (currentUser != null && !string.IsNullOrEmpty(authToken))
        {
            ShowLoggedInAuthPanel();
        }
        else
        {
            ShowLogin();
        }
    }

    /// <summary>
    /// Test helper that logs the chat users reply; it changes no state.
    /// </summary>
    public void TestChatUsers()
    {
        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogError("CHAT TEST: NO AUTH TOKEN");
            return;
        }

        StartCoroutine(TestChatUsersCoroutine());
    }

    private IEnumerator TestChatUsersCoroutine()
    {
        string url = apiBaseUrl + "chat/users";

        UnityWebRequest request = UnityWebRequest.Get(url);
        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("CHAT USERS RESPONSE:");
            Debug.Log(request.downloadHandler.text);
        }
        else
        {
            Debug.LogError("CHAT USERS ERROR: " + request.responseCode + " - " + request.error);
            Debug.LogError("CHAT USERS RESPONSE: " + request.downloadHandler.text);
        }

        request.Dispose();
    }

    public void TestCreateConversation()
    {
        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogError("CHAT TEST: NO AUTH TOKEN");
            return;
        }

        // Always uses 1 as the other user's id.
        StartCoroutine(TestCreateConversationCoroutine(1));
    }

    /// <summary>
    /// Same JSON POST pattern as login, with the bearer header added.
    /// </summary>
    private IEnumerator TestCreateConversationCoroutine(int otherUserId)
    {
        string url = apiBaseUrl + "chat/conversation";
        string json = JsonUtility.ToJson(new ConversationRequest()
        {
            user_id = otherUserId
        });

        UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);

        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("CONVERSATION RESPONSE:");
            Debug.Log(request.downloadHandler.text);
        }
        else
        {
            Debug.LogError("CONVERSATION ERROR: " + request.responseCode + " - " + request.error);
            Debug.LogError("CONVERSATION RESPONSE: " + request.downloadHandler.text);
        }

        request.Dispose();
    }
    /// <summary>
    /// Request body for profile/update; age is an int here while UserData keeps age as a string,
    /// and SaveProfileCoroutine converts between the two.
    /// </summary>
    [Serializable]
    private class ProfileUpdateRequest
    {
        public string gender;
        public int age;
        public string country;
        public string city;
        public string bio;
        public string avatar_id;

        public string instagram;
        public string telegram;
        public string whatsapp;
        public string website;
    }
    [Serializable]
    private class LoginRequest
    {
        public string email;
        public string password;
    }

    [Serializable]
    private class RegisterRequest
    {
        public string email;
        public string password;
        public string username;
        public string display_name;
    }

    /// <summary>
    /// Also parses the me reply in AutoLoginCoroutine, where only success and user are read.
    /// </summary>
    [Serializable]
    private class LoginResponse
    {
        public bool success;
        public string message;
        public string token;
        public string expires_at;
        public UserData user;
    }

    [Serializable]
    private class RegisterResponse
    {
        public bool success;
        public string message;
        public UserData user;
    }

    /// <summary>
    /// Field names are the JSON keys; JsonUtility leaves absent keys at null or 0, which the
    /// profile view shows as Not Set and the edit form as empty inputs.
    /// </summary>
    [Serializable]
    public class UserData
    {
        public int id;
        public string email;
        public string username;
        public string display_name;
        public string gender;
        public string age;
        public string country;
        public string city;
        public string avatar_id;
        public string avatar_url;
        public string bio;

        public string instagram;
        public string telegram;
        public string whatsapp;
        public string website;

        public string status;
        public string last_seen;
        public string created_at;
        public string updated_at;
    }
    
    /// <summary>
    /// Land and block ids are kept as strings, while the position and size limit are floats.
    /// </summary>
    [Serializable]
    public class LandData
    {
        public string land_id;
        public string block_id;
        public string status;
        public int user_id;

        public float pos_x;
        public float pos_y;
        public float pos_z;

        public float size_limit;
    }

    [Serializable]
    public class RentalData
    {
        public int id;
        public int months;
        public string status;
        public string start_date;
        public string end_date;
    }

    /// <summary>
    /// success marks a usable reply and has_land says whether land exists; success true with
    /// has_land false is a normal result that still may carry a rental.
    /// </summary>
    [Serializable]
    private class MyLandResponse
    {
        public bool success;
        public bool has_land;
        public string message;

        public LandData land;
        public RentalData rental;
    }
    
    [Serializable]
    private class ConversationRequest
    {
        public int user_id;
    }
    
    /// <summary>
    /// Checks the saved token against the me endpoint. On success it caches the user, restores the
    /// avatar from the server or the local save, rewrites the PlayerPrefs user keys, shows the UI
    /// and fetches land. An unusable body or a 401 clears the session and shows login; other
    /// failures such as no connection keep the token and change no panel, so the next launch tries
    /// again.
    /// </summary>
    private IEnumerator AutoLoginCoroutine()
    {
        string url = apiBaseUrl + "me";

        UnityWebRequest request = UnityWebRequest.Get(url);
        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;

            Debug.Log("AUTO LOGIN RESPONSE:");
            Debug.Log(responseText);

            try
            {
                // Parsing and the UI calls share one try, so an exception from ShowProfile or
                // ShowLoggedInMenu also clears the session.
                LoginResponse response = JsonUtility.FromJson<LoginResponse>(responseText);

                if (response != null && response.success && response.user != null)
                {
                    currentUser = response.user;
                    // The server's avatar id wins and is written locally; otherwise the local
                    // SelectedAvatarID fills selectedAvatarId while currentUser.avatar_id stays
                    // empty.
                    if (currentUser != null &&
                        !string.IsNullOrEmpty(
                            currentUser.avatar_id
                        ))
                    {
                        selectedAvatarId =
                            currentUser.avatar_id;

                        PlayerPrefs.SetString(
                            "SelectedAvatarID",
                            selectedAvatarId
                        );

                        PlayerPrefs.Save();

                        Debug.Log(
                            "🔥 AVATAR RESTORED FROM SERVER = " +
                            selectedAvatarId
                        );
                    }
                    else
                    {
                        string savedAvatar =
                            PlayerPrefs.GetString(
                                "SelectedAvatarID",
                                ""
                            );

                        if (!string.IsNullOrEmpty(savedAvatar))
                        {
                            selectedAvatarId =
                                savedAvatar;

                            Debug.Log(
                                "🔥 AVATAR RESTORED FROM LOCAL SAVE = " +
                                selectedAvatarId
                            );
                        }
                    }

                    PlayerPrefs.SetInt("CityUserID", response.user.id);
                    PlayerPrefs.SetString("CityUserEmail", response.user.email ?? "");
                    PlayerPrefs.SetString("CityUsername", response.user.username ?? "");
                    PlayerPrefs.SetString("CityDisplayName", response.user.display_name ?? "");
                    PlayerPrefs.Save();
                    Debug.Log("AUTO LOGIN SUCCESS: " + response.user.username);

                    // ShowProfile caches currentUser and opens the profile, then ShowLoggedInMenu
                    // hides the profile and leaves the menu in front.
                    ShowProfile(response.user);
                    ShowLoggedInMenu(response.user);
                    GetMyLand();
                }
                else
                {
                    Debug.LogWarning("AUTO LOGIN FAILED: Invalid user data.");
                    ClearAuthSession();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("AUTO LOGIN JSON ERROR: " + e.Message);
                ClearAuthSession();
            }
        }
        else
        {
            Debug.LogWarning(
                "AUTO LOGIN REQUEST FAILED: " +
                request.responseCode + " - " +
                request.error);

            // Only 401 is treated as a dead token; a 403 or 500 keeps it.
            if (request.responseCode == 401)
            {
                Debug.Log("AUTO LOGIN: Token expired or invalid.");
                ClearAuthSession();
            }
        }

        request.Dispose();
    }
    /// <summary>
    /// Deletes the same keys as Logout and ends with ShowLogin; SelectedAvatarID survives here too.
    /// </summary>
    private void ClearAuthSession()
    {
        authToken = "";
        currentUser = null;

        PlayerPrefs.DeleteKey("CityAuthToken");
        PlayerPrefs.DeleteKey("CityUserID");
        PlayerPrefs.DeleteKey("CityUserEmail");
        PlayerPrefs.DeleteKey("CityUsername");
        PlayerPrefs.DeleteKey("CityDisplayName");
        PlayerPrefs.Save();

        Debug.Log("AUTH SESSION CLEARED - LOGIN REQUIRED");

        ShowLogin();
    }
    
    /// <summary>
    /// Rebuilds the avatar cards under avatarContainer for the dropdown's gender. All existing
    /// children are destroyed first; with no gender selected the selection panel is hidden and
    /// nothing is added. Each definition whose trimmed, lower-cased gender equals the selected one
    /// gets one card wired to SelectAvatar.
    /// </summary>
    private void RefreshAvatarList()
{
    if (avatarContainer == null)
    {
        Debug.LogError("AVATAR CONTAINER IS NOT ASSIGNED!");
        return;
    }

    if (avatarButtonPrefab == null)
    {
        Debug.LogError("AVATAR BUTTON PREFAB IS NOT ASSIGNED!");
        return;
    }

    string selectedGender = GetSelectedGender();

    Debug.Log("REFRESH AVATAR LIST | Gender = " + selectedGender);

    // پاک کردن تمام آواتارهای قبلی
    for (int i = avatarContainer.childCount - 1; i >= 0; i--)
    {
        // Destroy takes effect at the end of the frame, so old cards still exist beside the new
        // ones until then.
        Destroy(avatarContainer.GetChild(i).gameObject);
    }

    // اگر هنوز جنسیت انتخاب نشده بود
    if (string.IsNullOrEmpty(selectedGender))
    {
        if (avatarSelectionPanel != null)
            avatarSelectionPanel.SetActive(false);

        return;
    }

    if (avatarSelectionPanel != null)
        avatarSelectionPanel.SetActive(true);

    if (availableAvatars == null)
    {
        Debug.LogWarning("AVAILABLE AVATARS ARRAY IS NULL!");
        return;
    }

    foreach (AvatarDefinition avatar in availableAvatars)
    {
        if (avatar == null)
            continue;

        if (string.IsNullOrEmpty(avatar.gender))
            continue;

        // Example: a definition with gender " Female " matches when dropdown index 2 yields
        // female, while a value such as F never matches.
        if (avatar.gender.Trim().ToLower() != selectedGender)
            continue;

        Debug.Log(
            "CREATING AVATAR CARD: " +
            avatar.id +
            " | Gender: " +
            avatar.gender
        );

        GameObject go = Instantiate(
            avatarButtonPrefab,
            avatarContainer
        );

        AvatarButtonUI button = go.GetComponent<AvatarButtonUI>();

        if (button != null)
        {
            // SelectAvatar is passed as the card's callback, so a click stores that card's id.
            button.Setup(
                avatar.id,
                avatar.prefab,
                SelectAvatar
            );
            CreateAvatarPreview(button, avatar);
        }
        else
        {
            Debug.LogError(
                "AVATAR BUTTON UI COMPONENT NOT FOUND ON PREFAB!"
            );
        }
    }
    }
    /// <summary>
    /// Stores the clicked id in memory and at once in SelectedAvatarID, so the choice survives even
    /// if the profile is never saved; empty ids are ignored.
    /// </summary>
    private void SelectAvatar(string avatarId)
{
    if (string.IsNullOrEmpty(avatarId))
    {
        Debug.LogWarning("SELECT AVATAR: Avatar ID is empty!");
        return;
    }

    selectedAvatarId = avatarId;

    // ذخیره لوکال برای بعد از رفتن به سیتی
PlayerPrefs.SetString(
    "SelectedAvatarID",
    selectedAvatarId
);

PlayerPrefs.Save();

Debug.Log(
    "🔥 SELECTED AVATAR = " +
    selectedAvatarId
);
Debug.Log(
    "💾 LAST AVATAR SAVED = " +
    selectedAvatarId
);

    if (selectedAvatarText != null)
    {
        selectedAvatarText.text =
            "Selected Avatar: " + selectedAvatarId;
    }
}
    /// <summary>
    /// Asks avatarPreviewRenderer for a texture of the avatar's prefab and puts it on the card; a
    /// missing card, definition, renderer or prefab just leaves the card without a preview.
    /// </summary>
    private void CreateAvatarPreview(
        AvatarButtonUI avatarButton,
        AvatarDefinition avatar)
    {
        if (avatarButton == null)
        {
            return;
        }

        if (avatar == null)
        {
            return;
        }

        if (avatarPreviewRenderer == null)
        {
            Debug.LogWarning(
                "AVATAR PREVIEW RENDERER IS NOT ASSIGNED!"
            );

            return;
        }

        if (avatar.prefab == null)
        {
            Debug.LogWarning(
                "AVATAR PREFAB IS NOT ASSIGNED: " +
                avatar.id
            );

            return;
        }

        Texture preview =
            avatarPreviewRenderer.RenderAvatar(avatar.prefab);

        // A null texture leaves the card as the prefab built it.
        if (preview != null)
        {
            avatarButton.SetPreview(preview);

            Debug.Log(
                "AVATAR PREVIEW SET: " +
                avatar.id
            );
        }
    }
    /// <summary>
    /// Gives the lower-case strings that RefreshAvatarList compares against; an unassigned dropdown
    /// or any index besides 1 and 2 yields an empty string, meaning no gender.
    /// </summary>
    private string GetSelectedGender()
    {
        if (genderInput == null)
        {
            return "";
        }

        // 0 = Select
        // 1 = Male
        // 2 = Female

        if (genderInput.value == 1)
            return "male";

        if (genderInput.value == 2)
            return "female";

        return "";
    }
    /// <summary>
    /// Picks the avatar in priority order: the cached user's avatar_id, then selectedAvatarId, then
    /// SelectedAvatarID from PlayerPrefs, which it also copies into selectedAvatarId. Example: with
    /// the user's avatar empty, nothing selected and the saved key set, it returns the saved id;
    /// with all three empty it returns an empty string.
    /// </summary>
    public string GetCurrentAvatarId()
{
    if (currentUser != null &&
        !string.IsNullOrEmpty(
            currentUser.avatar_id
        ))
    {
        return currentUser.avatar_id;
    }

    if (!string.IsNullOrEmpty(
        selectedAvatarId))
    {
        return selectedAvatarId;
    }

    string savedAvatar =
        PlayerPrefs.GetString(
            "SelectedAvatarID",
            ""
        );

    if (!string.IsNullOrEmpty(
        savedAvatar))
    {
        Debug.Log(
            "🔥 LAST SAVED AVATAR FOUND = " +
            savedAvatar
        );

        selectedAvatarId =
            savedAvatar;

        return savedAvatar;
    }

    return "";
}
    #endregion
}
