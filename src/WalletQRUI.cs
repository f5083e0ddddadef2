/*
 * Shows a wallet connection panel with a QR code image and a status line. Awake wires up the close
 * button and hides the panel, and OpenQR shows the panel with a title and a first status message.
 * SetQRFromURL rejects an empty link and otherwise starts GenerateQR. GenerateQR escapes the link,
 * requests a 512 by 512 QR image of it from a public QR service and shows the result in qrImage.
 * SetStatus writes each message both to the status label and to the log.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class WalletQRUI : MonoBehaviour
{
    [Header("QR Panel")]
    public GameObject qrPanel;

    [Header("QR Image")]
    public RawImage qrImage;

    [Header("Texts")]
    public TMP_Text titleText;
    public TMP_Text statusText;

    [Header("Close Button")]
    public Button closeButton;

    private Texture2D qrTexture;

    void Awake()
    {
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(CloseQR);
        }

        if (qrPanel != null)
        {
            qrPanel.SetActive(false);
        }
    }

    public void OpenQR()
    {
        Debug.Log("🔲 WALLET QR OPEN");

        if (qrPanel != null)
        {
            qrPanel.SetActive(true);
        }

        if (titleText != null)
        {
            titleText.text = "Connect Wallet";
        }

        SetStatus("Creating secure wallet session...");
    }

    public void CloseQR()
    {
        Debug.Log("❌ WALLET QR CLOSED");

        if (qrPanel != null)
        {
            qrPanel.SetActive(false);
        }
    }

    public void SetStatus(string message)
    {
        if (statusText != null)
        {
            statusText.text = message;
        }

        Debug.Log("QR STATUS: " + message);
    }

    public void SetQRFromURL(string qrUrl)
    {
        if (string.IsNullOrEmpty(qrUrl))
        {
            Debug.LogError("❌ QR URL is empty!");
            SetStatus("QR generation failed.");
            return;
        }

        Debug.Log("🔳 REAL QR URL:");
        Debug.Log(qrUrl);

        SetStatus("Loading secure QR code...");

        StartCoroutine(GenerateQR(qrUrl));
    }

    /// <summary>
    /// Escaping is needed because the link is embedded as the data query parameter. An unescaped
    /// &amp; or ? inside the link would break into separate parameters of the service URL.
    /// </summary>
    IEnumerator GenerateQR(string qrUrl)
    {
        // مهم: قبل از ارسال به API لینک کامل باید escape شود
        string escapedURL = UnityWebRequest.EscapeURL(qrUrl);

        string apiURL =
            "https://api.qrserver.com/v1/create-qr-code/" +
            "?size=512x512" +
            "&data=" + escapedURL;

        Debug.Log("🌐 QR IMAGE URL:");
        Debug.Log(apiURL);

        using (UnityWebRequest request =
               UnityWebRequestTexture.GetTexture(apiURL))
        {
            // The timeout is in seconds; after 20 the request fails and the error branch below
            // runs.
            request.timeout = 20;

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("❌ QR DOWNLOAD FAILED");
                Debug.LogError(request.error);

                SetStatus("Could not load QR code.");
                yield break;
            }

            // A new texture is created for each call; the previous one is destroyed below.
            Texture2D tex =
                DownloadHandlerTexture.GetContent(request);

            if (tex == null)
            {
                Debug.LogError("❌ QR TEXTURE IS NULL");
                SetStatus("QR generation failed.");
                yield break;
            }

            // Textures are not freed when the C# reference is dropped, so without this Destroy
            // each call would leave one more texture in memory.
            if (qrTexture != null)
            {
                Destroy(qrTexture);
            }

            qrTexture = tex;

            if (qrImage != null)
            {
                qrImage.texture = tex;
                // A white tint shows the texture's own colors, because RawImage multiplies the
                // texture by its color.
                qrImage.color = Color.white;

                Debug.Log("✅ REAL QR DISPLAYED");
                SetStatus("Scan this QR code with your phone.");
            }
            else
            {
                Debug.LogError("❌ QR RawImage is not assigned!");
            }
        }
    }
}
