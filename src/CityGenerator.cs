/*
 * Fills the scene with a grid of plot copies when play starts, first destroying every child of
 * this object so that calling GenerateCity again rebuilds the city instead of stacking a second
 * one. Streets of blocks run along Z and blocks run along X, each block holding rowsPerBlock by
 * colsPerBlock plots spaced by the prefab's scale plus a gap. Each plot gets its street, block and
 * a running number through Plot.Setup, and is grouped under one zone object per four streets.
 */
using UnityEngine;

public class CityGenerator : MonoBehaviour
{
    [Header("Plot")]
    public GameObject plotPrefab;

    [Header("City Size")]
    public int streetCount = 28;
    public int blocksPerStreet = 9;

    [Header("Plots Per Block")]
    public int rowsPerBlock = 2;
    public int colsPerBlock = 8;

    [Header("Space Between Plots")]
    public float plotGapX = 6f;
    public float plotGapZ = 6f;

    [Header("Space Between Blocks / Main Street")]
    public float streetWidth = 7f;

    [Header("City Start Position")]
    public float startX = -906f;
    public float startZ = -676f;

    private void Start()
    {
        GenerateCity();
    }

    public void GenerateCity()
    {
        ClearOldCity();

        int plotCounter = 1;

        // The prefab's local scale is taken as the plot footprint, so with the default 6 unit gaps
        // a scale of 10 gives a step of 16 units.
        float plotWidth = plotPrefab.transform.localScale.x;
        float plotDepth = plotPrefab.transform.localScale.z;

        float stepX = plotWidth + plotGapX;
        float stepZ = plotDepth + plotGapZ;

        // Seven zones of four rows each cover exactly 28 rows; rows past 28 fail the bounds check
        // and go under the generator itself, so ClearOldCity removes them too.
        GameObject[] mainZones = new GameObject[7];

        for (int z = 0; z < 7; z++)
        {
            GameObject zoneObj = new GameObject("Zone_" + (z + 1));
            zoneObj.transform.SetParent(transform);
            mainZones[z] = zoneObj;
        }

        for (int row = 0; row < streetCount; row++)
        {
            // Each street advances by a whole block depth plus one street width: with 2 rows,
            // stepZ 16 and width 7 that is 39, so street 3 starts at -676 + 3 * 39 = -559.
            float zPos = startZ + row * (rowsPerBlock * stepZ + streetWidth);

            // X restarts at the city edge for every street and is advanced block by block below.
            float xPos = startX;

            for (int block = 0; block < blocksPerStreet; block++)
            {
                for (int r = 0; r < rowsPerBlock; r++)
                {
                    for (int col = 0; col < colsPerBlock; col++)
                    {
                        Vector3 pos = new Vector3(
                            xPos + col * stepX,
                            0f,
                            zPos + r * stepZ
                        );

                        GameObject plot = Instantiate(
                            plotPrefab,
                            pos,
                            Quaternion.identity
                        );

                        Plot plotScript = plot.GetComponent<Plot>();

                        if (plotScript != null)
                        {
                            plotScript.Setup(
                                row + 1,
                                block + 1,
                                plotCounter
                            );
                        }

                        // Integer division puts four consecutive streets in each zone: streets 0
                        // to 3 go to Zone_1, street 27 to Zone_7.
                        int mainZoneIndex = row / 4;

                        if (mainZoneIndex >= 0 && mainZoneIndex < mainZones.Length)
                        {
                            plot.transform.SetParent(mainZones[mainZoneIndex].transform);
                        }
                        else
                        {
                            plot.transform.SetParent(transform);
                        }

                        // Counts across all streets and blocks, so plot numbers are unique
                        // city-wide; the defaults give 28 * 9 * 2 * 8 = 4032 plots.
                        plotCounter++;
                    }
                }

                // Blocks in a street are separated by one street width, as rows are.
                xPos += colsPerBlock * stepX + streetWidth;
            }
        }

        Debug.Log("CITY GENERATED | Total Plots: " + (plotCounter - 1));
    }

    private void ClearOldCity()
    {
        // Walks the children backwards by index; Destroy is deferred to the end of the frame, so
        // the old children stay in the hierarchy while the new city is built beside them.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}
