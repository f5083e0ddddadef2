/*
 * Renders an avatar prefab into a new square RenderTexture for use as a thumbnail. RenderAvatar
 * replaces whatever sits under previewRoot with a fresh instance and measures its combined
 * renderer bounds. It then places the camera in front at a distance scaled from the largest side,
 * aims the light and renders one frame by hand. It returns null and logs an error when the prefab,
 * camera or root is missing, when there are no renderers, or when the model is almost zero-sized.
 */
using UnityEngine;

public class AvatarPreviewRenderer : MonoBehaviour
{
    [Header("Preview Camera")]
    public Camera previewCamera;

    [Header("Preview Root")]
    public Transform previewRoot;

    [Header("Preview Light")]
    public Light previewLight;

    [Header("Texture Settings")]
    public int textureSize = 256;

    [Header("Camera Settings")]
    public float cameraDistance = 3f;

    public Texture RenderAvatar(
        GameObject avatarPrefab)
    {
        if (avatarPrefab == null)
        {
            Debug.LogError(
                "AVATAR PREVIEW: Avatar Prefab is NULL!"
            );

            return null;
        }

        if (previewCamera == null)
        {
            Debug.LogError(
                "AVATAR PREVIEW: Preview Camera is NOT assigned!"
            );

            return null;
        }

        if (previewRoot == null)
        {
            Debug.LogError(
                "AVATAR PREVIEW: Preview Root is NOT assigned!"
            );

            return null;
        }

        // =========================
        // Clear old preview
        // =========================

        for (int i =
                previewRoot.childCount - 1;
             i >= 0;
             i--)
        {
            // Walking the children backwards keeps the indices valid as each is removed.
            // DestroyImmediate removes them at once, so the old preview is gone before the new
            // avatar is measured and rendered.
            DestroyImmediate(
                previewRoot
                .GetChild(i)
                .gameObject
            );
        }

        // =========================
        // Spawn avatar
        // =========================

        GameObject avatar =
            Instantiate(
                avatarPrefab,
                previewRoot
            );

        // Resetting the local transform puts the model at previewRoot's origin, however the prefab
        // was saved.
        avatar.transform.localPosition =
            Vector3.zero;

        avatar.transform.localRotation =
            Quaternion.identity;

        avatar.transform.localScale =
            Vector3.one;

        // =========================
        // Calculate Bounds
        // =========================

        Renderer[] renderers =
            avatar.GetComponentsInChildren<Renderer>(true);

        if (renderers == null
            || renderers.Length == 0)
        {
            Debug.LogError(
                "AVATAR PREVIEW: NO RENDERER FOUND ON " +
                avatarPrefab.name
            );

            return null;
        }

        // Starting from the first renderer's bounds, not an empty Bounds, keeps the world origin
        // out of the box; Encapsulate then grows it to cover each other renderer.
        Bounds totalBounds =
            renderers[0].bounds;

        for (int i = 1;
             i < renderers.Length;
             i++)
        {
            totalBounds.Encapsulate(
                renderers[i].bounds
            );
        }

        // =========================
        // Calculate Center + Distance
        // =========================

        Vector3 avatarCenter =
            totalBounds.center;

        float avatarHeight =
            totalBounds.size.y;

        float avatarWidth =
            totalBounds.size.x;

        float avatarDepth =
            totalBounds.size.z;

        // biggest dimension
        float maxDimension =
            Mathf.Max(
                avatarHeight,
                avatarWidth,
                avatarDepth
            );

        // safety
        if (maxDimension < 0.01f)
        {
            // Below 0.01 units on every side, the fit distance would put the camera almost inside
            // the model, so the model is rejected.
            Debug.LogError(
                "AVATAR PREVIEW: Avatar has almost ZERO size: "
                + avatarPrefab.name
            );

            return null;
        }

        // smart camera distance
        float cameraFitDistance =
            maxDimension * cameraDistance;

        // =========================
        // Camera Setup
        // =========================

        previewCamera.transform.position =
            avatarCenter +
            new Vector3(
                0,
                avatarHeight * 0.05f,
                cameraFitDistance
            );

        // The camera sits on the +Z side of the bounds center, raised by 5% of the height. For a 2
        // x 0.6 x 0.4 avatar with cameraDistance 3, that is 6 units out and 0.1 up, and LookAt
        // then tilts it slightly down.
        previewCamera.transform.LookAt(
            avatarCenter
        );

        previewCamera.fieldOfView =
            35f;

        previewCamera.nearClipPlane =
            0.01f;

        // The far plane is at least 100 units; a fit distance of 6 keeps 100, while 20 gives 200.
        previewCamera.farClipPlane =
            Mathf.Max(
                100f,
                cameraFitDistance * 10f
            );

        // =========================
        // Light Setup
        // =========================

        if (previewLight != null)
        {
            // The light offset is fixed in X and Z but scales with height, so it stays above tall
            // models.
            previewLight.transform.position =
                avatarCenter +
                new Vector3(
                    -1.5f,
                    avatarHeight * 1.2f,
                    -2f
                );

            previewLight.transform.LookAt(
                avatarCenter
            );

            previewLight.intensity =
                2f;

            previewLight.range =
                20f;
        }

        // =========================
        // Create RenderTexture
        // =========================

        RenderTexture previewTexture =
            new RenderTexture(
                textureSize,
                textureSize,
                24,
                RenderTextureFormat.ARGB32
            );

        previewTexture.name =
            "AvatarPreview_" +
            avatarPrefab.name;

        // Create allocates the texture before the camera draws into it.
        previewTexture.Create();

        // =========================
        // Render Preview
        // =========================

        bool oldState =
            previewCamera.enabled;

        // The camera is switched on only for this manual Render, then gets its earlier enabled
        // state back and no target, so the texture keeps just this one frame.
        previewCamera.enabled = true;

        previewCamera.targetTexture =
            previewTexture;

        previewCamera.Render();

        previewCamera.targetTexture = null;

        previewCamera.enabled = oldState;

        Debug.Log(
            "AVATAR PREVIEW CREATED: " +
            avatarPrefab.name
        );

        Debug.Log(
            "AVATAR SIZE: " +
            avatarHeight
        );

        return previewTexture;
    }
}
