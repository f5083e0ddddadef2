/*
 * Stores the street, block, plot and zone numbers of one plot and logs them when it is clicked;
 * Setup works out the zone from the street number.
 */
using UnityEngine;

public class Plot : MonoBehaviour
{
    public int streetNumber;
    public int blockNumber;
    public int plotNumber;
    public int zoneNumber;

    /// <summary>
    /// OnMouseDown fires only if this object has a collider.
    /// </summary>
    private void OnMouseDown()
    {
        Debug.Log(
            "Street: " + streetNumber +
            " Block: " + blockNumber +
            " Plot: " + plotNumber +
            " Zone: " + zoneNumber
        );
    }

    public void Setup(
        int street,
        int block,
        int plot
    )
    {
        streetNumber = street;
        blockNumber = block;
        plotNumber = plot;

        // Groups streets in fours: streets 1–4 give zone 1 and 5–8 give zone 2. C# division
        // truncates, so street 0 gives (−1/4)+1 = 1.
        zoneNumber = ((street - 1) / 4) + 1;
    }
}
