/*
 * Spawns the player's chosen avatar prefab under avatarRoot. The avatar id comes from
 * CityAuthManager's current id, or else from a PlayerPrefs key, and Start polls for up to about
 * ten seconds until either gives one. LoadAvatarById looks the id up in the auth manager's
 * availableAvatars. ReplaceAvatar then destroys the previous instance, creates the new one with
 * the definition's local transform, turns off its colliders and hides a named default child. The
 * result is exposed as CurrentAvatarObject and CurrentAvatarId, which PlayerWASDController reads.
 */
using System.Collections;
using UnityEngine;

public class PlayerAvatarManager : MonoBehaviour
{
    [Header("Avatar")]
    public Transform avatarRoot;

    [Header("References")]
    public CityAuthManager cityAuthManager;

    [Header("Avatar Settings")]
    public bool hideDefaultAvatar = true;

    private GameObject currentAvatar;

    /// <summary>
    /// PlayerPrefs key holding the last avatar id; it is used whenever the auth manager has no id.
    /// </summary>
    private const string SAVED_AVATAR_KEY = "SelectedAvatarID";
    public GameObject CurrentAvatarObject
    {
        get { return currentAvatar; }
    }
    /// <summary>
    /// Only ReplaceAvatar sets this, so it stays null until an avatar definition has been found.
    /// </summary>
    public string CurrentAvatarId { get; private set; }
    void Start()
    {
        StartCoroutine(WaitForUserAndLoadAvatar());
    }

    IEnumerator WaitForUserAndLoadAvatar()
    {
        Debug.Log("🔥 PLAYER AVATAR: Waiting for CityAuthManager...");

        // The timer advances by a fixed 0.5 per loop rather than by measured time, so the loop
        // ends after 20 polls.
        float timeout = 10f;
        float timer = 0f;

        while (timer < timeout)
        {
            if (cityAuthManager == null)
            {
                // The search is repeated on each poll, so an auth manager that appears later is
                // still picked up.
                cityAuthManager = FindObjectOfType<CityAuthManager>();
            }

            if (cityAuthManager != null)
            {
                string authAvatarId = cityAuthManager.GetCurrentAvatarId();

                if (!string.IsNullOrEmpty(authAvatarId))
                {
                    Debug.Log("🔥 PLAYER AVATAR FROM CITY AUTH = " + authAvatarId);

                    // The auth id wins over the saved one and overwrites it. LoadSelectedAvatar
                    // then reads the auth id again and loads it.
                    SaveAvatarId(authAvatarId);
                    LoadSelectedAvatar();
                    yield break;
                }

                string savedAvatarId = PlayerPrefs.GetString(
                    SAVED_AVATAR_KEY,
                    ""
                );

                if (!string.IsNullOrEmpty(savedAvatarId))
                {
                    Debug.Log("🔥 PLAYER AVATAR FROM SAVED DATA = " + savedAvatarId);

                    // The saved id is loaded as it is, without being saved again.
                    LoadAvatarById(savedAvatarId);
                    yield break;
                }
            }

            timer += 0.5f;
            yield return new WaitForSeconds(0.5f);
        }

        // After the timeout nothing retries; RefreshAvatar or SetSelectedAvatar must be called to
        // load an avatar.
        Debug.LogWarning("PLAYER AVATAR: No avatar found after waiting.");
    }

    public void LoadSelectedAvatar()
    {
        if (avatarRoot == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: AvatarRoot NOT ASSIGNED!");
            return;
        }

        if (cityAuthManager == null)
        {
            cityAuthManager = FindObjectOfType<CityAuthManager>();
        }

        if (cityAuthManager == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: CityAuthManager NOT FOUND!");
            return;
        }

        // Uses the same order as Start: the auth id first, then the saved id.
        string avatarId = cityAuthManager.GetCurrentAvatarId();

        if (string.IsNullOrEmpty(avatarId))
        {
            avatarId = PlayerPrefs.GetString(SAVED_AVATAR_KEY, "");
            Debug.Log("🔥 USING SAVED AVATAR = " + avatarId);
        }

        if (string.IsNullOrEmpty(avatarId))
        {
            Debug.LogWarning("PLAYER AVATAR: No avatar selected.");
            return;
        }

        SaveAvatarId(avatarId);
        LoadAvatarById(avatarId);
    }

    void LoadAvatarById(string avatarId)
    {
        if (avatarRoot == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: AvatarRoot NOT ASSIGNED!");
            return;
        }

        if (cityAuthManager == null)
        {
            cityAuthManager = FindObjectOfType<CityAuthManager>();
        }

        if (cityAuthManager == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: CityAuthManager NOT FOUND!");
            return;
        }

        Debug.Log("🔥 PLAYER AVATAR ID = " + avatarId);

        AvatarDefinition selectedAvatar = null;

        // A linear search where null entries are skipped and, if two definitions share an id, the
        // first one wins.
        foreach (AvatarDefinition a in cityAuthManager.availableAvatars)
        {
            if (a == null)
                continue;

            if (a.id == avatarId)
            {
                selectedAvatar = a;
                break;
            }
        }

        if (selectedAvatar == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: Avatar NOT FOUND = " + avatarId);
            return;
        }

        if (selectedAvatar.prefab == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: Prefab is NULL = " + avatarId);
            return;
        }

        ReplaceAvatar(selectedAvatar);
    }

    void ReplaceAvatar(AvatarDefinition avatar)
    {
        if (avatar == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: AvatarDefinition is NULL!");
            return;
        }

        GameObject avatarPrefab = avatar.prefab;
        string avatarId = avatar.id;

        CurrentAvatarId = avatarId;

        SaveAvatarId(avatarId);

        Debug.Log(
            "🔥 PLAYER AVATAR ID READY FOR MULTIPLAYER = "
            + CurrentAvatarId
        );

        if (avatarPrefab == null)
        {
            Debug.LogError("PLAYER AVATAR ERROR: Prefab is NULL = " + avatarId);
            return;
        }

        // Destroy takes effect at the end of the frame, but the reference is cleared at once so
        // that only the new instance is tracked.
        if (currentAvatar != null)
        {
            Destroy(currentAvatar);
            currentAvatar = null;
        }

        // Passing false keeps the prefab's local transform under avatarRoot; the lines below then
        // replace it with the definition's values.
        currentAvatar = Instantiate(
            avatarPrefab,
            avatarRoot,
            false
        );

        currentAvatar.name = "PlayerAvatar_" + avatarId;

        currentAvatar.transform.localPosition = avatar.playerPosition;
        currentAvatar.transform.localRotation = Quaternion.Euler(
            avatar.playerRotation
        );
        currentAvatar.transform.localScale = avatar.playerScale;

        // Passing true also collects colliders on inactive children, so those are disabled as
        // well.
        Collider[] avatarColliders =
            currentAvatar.GetComponentsInChildren<Collider>(true);

        foreach (Collider col in avatarColliders)
        {
            col.enabled = false;
        }

        Debug.Log(
            "🔥 AVATAR COLLIDERS DISABLED = "
            + avatarColliders.Length
        );

        Debug.Log("🔥 PLAYER AVATAR CREATED = " + currentAvatar.name);
        Debug.Log("🔥 AVATAR SCALE = " + avatar.playerScale);
        Debug.Log("🔥 AVATAR ROTATION = " + avatar.playerRotation);

        // Transform.Find matches a direct child of this object by name. The child is only ever
        // hidden here and never shown again when the avatar is replaced.
        Transform defaultAvatar = transform.Find("CITY ROBAT 1");

        if (defaultAvatar != null && hideDefaultAvatar)
        {
            defaultAvatar.gameObject.SetActive(false);

            Debug.Log(
                "🔥 DEFAULT AVATAR HIDDEN = CITY ROBAT 1"
            );
        }
    }

    void SaveAvatarId(string avatarId)
    {
        // Empty ids are ignored, so a blank value never erases the saved avatar.
        if (string.IsNullOrEmpty(avatarId))
        {
            return;
        }

        PlayerPrefs.SetString(SAVED_AVATAR_KEY, avatarId);
        PlayerPrefs.Save();

        Debug.Log("💾 LAST AVATAR SAVED = " + avatarId);
    }

    public void SetSelectedAvatar(string avatarId)
    {
        if (string.IsNullOrEmpty(avatarId))
        {
            Debug.LogWarning("PLAYER AVATAR: Cannot save empty avatar ID.");
            return;
        }

        Debug.Log("🔥 NEW AVATAR SELECTED = " + avatarId);

        // The id is saved before the lookup, so an id missing from availableAvatars is still
        // stored and will be tried again from PlayerPrefs on the next start.
        SaveAvatarId(avatarId);
        LoadAvatarById(avatarId);
    }

    public void RefreshAvatar()
    {
        Debug.Log("🔥 REFRESH PLAYER AVATAR");
        LoadSelectedAvatar();
    }
}
