/*
 * Runs a step-by-step GLB test at start: it downloads modelURL, saves the bytes as building.glb
 * under Application.persistentDataPath, imports that file with GLTFUtility's Importer and places
 * the result at the origin at ten times scale. Every stage reports through SetStatus, which logs
 * the text and also shows it on statusText when one is assigned. One-second waits between stages
 * keep each message readable, and a failed download ends the coroutine early.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Siccity.GLTFUtility;
using System.IO;
using TMPro;

public class GLBTestUI : MonoBehaviour
{
    public TMP_Text statusText;

    public string modelURL =
        "https://assets.example/city-assets/buildings/BLD-00002/model.glb";
    void Start()
    {
        SetStatus("شروع تست GLB...");

        StartCoroutine(TestGLB());
    }
    IEnumerator TestGLB()
    {
        SetStatus("در حال اتصال به سرور...");

        UnityWebRequest request =
            UnityWebRequest.Get(modelURL);

        yield return request.SendWebRequest();

        if (request.result !=
            UnityWebRequest.Result.Success)
        {
            SetStatus(
                "❌ DOWNLOAD ERROR\n\n" +
                request.error
            );

            request.Dispose();
            yield break;
        }
        
        SetStatus("✅ GLB Download OK");

        yield return new WaitForSeconds(1f);
        // The bytes are read before Dispose, since the download handler is released along with the
        // request.
        byte[] data = request.downloadHandler.data;
        request.Dispose();

        SetStatus(
            "✅ GLB Download OK\n\n" +
            "📦 GLB Size: " +
            data.Length +
            " bytes"
        );
        yield return new WaitForSeconds(1f);
        SetStatus(
            "✅ DOWNLOAD COMPLETE\n\n" +
            "Size: " + data.Length + " bytes\n\n" +
            "⏳ آماده Import"
        );
        yield return new WaitForSeconds(1f);
        string filePath =
            Application.persistentDataPath +
            "/building.glb";

        File.WriteAllBytes(filePath, data);

        SetStatus(
            "📁 فایل ذخیره شد\n\n" +
            filePath +
            "\n\n⏳ شروع Import..."
        );
        yield return new WaitForSeconds(1f);

        // Only the import sits in try/catch because C# allows no yield return inside a try block
        // that has a catch; any exception becomes an IMPORT ERROR status plus a logged exception.
        try
        {
            GameObject importedModel =
                Importer.LoadFromFile(
                    filePath,
                    Format.AUTO
                );

            if (importedModel != null)
            {
                importedModel.name =
                    "BLD-00002_Shopping_Center";

                importedModel.transform.position =
                    new Vector3(0, 0, 0);

                // Scale 10 applies to the whole imported hierarchy and enlarges the building
                // tenfold on each axis.
                importedModel.transform.localScale =
                    Vector3.one * 10f;

                SetStatus(
                    "🎉 BUILDING CREATED!\n\n" +
                    "BLD-00002 Shopping Center"
                );
            }
            else
            {
                SetStatus(
                    "❌ IMPORT FAILED\n\n" +
                    "Importer returned NULL"
                );
            }
        }
        catch (System.Exception e)
        {
            SetStatus(
                "❌ IMPORT ERROR\n\n" +
                e.Message
            );

            Debug.LogException(e);
        }
    }
    void SetStatus(string text)
    {
        Debug.Log(text);

        if (statusText != null)
        {
            statusText.text = text;
        }
    }
}
