/*
 * On click, opens the shared PlotUI panel with this plot's data, if a PlotUI exists.
 */
using UnityEngine;

public class PlotClick : MonoBehaviour
{
    public PlotData data;

    void OnMouseDown()
    {
        if (PlotUI.Instance != null)
        {
            PlotUI.Instance.Show(data);
        }
    }
}
