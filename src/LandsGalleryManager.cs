/*
 * Fills a scroll list with one prefab instance for each fixed land id, labelled like "Land #101";
 * the prefab needs a UI Text in its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class LandsGalleryManager : MonoBehaviour
{
    public Transform contentParent;
    public GameObject landItemPrefab;

    void Start()
    {
        string[] lands = { "101", "205", "537" };

        foreach (var l in lands)
        {
            var go = Instantiate(landItemPrefab, contentParent);

            var text = go.GetComponentInChildren<Text>();
            text.text = "Land #" + l;
        }
    }
}
