/*
 * One entry in an avatar selection list. Setup stores the avatar id and a callback, shows the id
 * as the label and wires the button so that a click passes the id to the callback. SetPreview
 * fills the image with a texture supplied by the caller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class AvatarButtonUI : MonoBehaviour
{
    [Header("UI")]
    public RawImage previewImage;
    public TMP_Text avatarNameText;
    public Button button;

    private string avatarId;

    private Action<string> onSelected;

    // =========================
    // Setup
    // =========================

    public void Setup(
        string id,
        GameObject avatarPrefab,
        Action<string> callback)
    {
        avatarId =
            id;

        onSelected =
            callback;

        if (avatarNameText != null)
        {
            avatarNameText.text =
                id;

            // Turning off raycasts on the label lets pointer events pass through it to the button.
            avatarNameText.raycastTarget =
                false;
        }

        if (button == null)
        {
            Debug.LogError(
                "AVATAR BUTTON ERROR: Button NOT assigned on " +
                gameObject.name
            );

            // Without a button, the id and callback are still stored, but no click can ever reach
            // them.
            return;
        }

        button.gameObject.SetActive(
            true
        );

        button.enabled =
            true;

        button.interactable =
            true;

        // Clearing old listeners first means calling Setup again on a reused entry leaves one
        // click handler, not several.
        button.onClick.RemoveAllListeners();

        button.onClick.AddListener(
            OnAvatarClicked
        );

        Debug.Log(
            "AVATAR BUTTON READY: " +
            avatarId
        );
    }

    // =========================
    // Click
    // =========================

    void OnAvatarClicked()
    {
        Debug.Log(
            "🔥 AVATAR CLICKED: " +
            avatarId
        );

        // Nothing happens if Setup was given a null callback.
        onSelected?.Invoke(
            avatarId
        );
    }

    // =========================
    // Preview
    // =========================

    public void SetPreview(
        Texture previewTexture)
    {
        if (previewImage == null)
            return;

        previewImage.texture =
            previewTexture;
    }
}
