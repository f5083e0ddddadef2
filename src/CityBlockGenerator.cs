/*
 * Lays out a rows-by-columns grid of copies of one prefab under this object when the scene starts,
 * and destroys any blocks already parented here. Each block is offset from startPosition by its
 * column on x and its row on z, and is named CityBlock_row_col.
 */
using UnityEngine;

public class CityBlockGenerator : MonoBehaviour
{
    [Header("Grid Size")]
    public int columns = 10;
    public int rows = 10;

    [Header("Block Spacing")]
    public float xStep = 240.0353f;
    public float zStep = 50.7f;

    [Header("First Block Position")]
    public Vector3 startPosition = new Vector3(-799.8353f, 0f, -737.4f);

    [Header("City Block Prefab")]
    public GameObject plot02Prefab;

    private void Start()
    {
        GenerateCity();
    }

    public void GenerateCity()
    {
        ClearCity();

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < columns; col++)
            {
                // For row 3, col 2 with the defaults, x = -799.8353 + 2 × 240.0353 = -319.7647 and
                // z = -737.4 + 3 × 50.7 = -585.3, while y is the same for every block.
                Vector3 spawnPosition = new Vector3(
                    startPosition.x + (col * xStep),
                    startPosition.y,
                    startPosition.z + (row * zStep)
                );

                GameObject newBlock = Instantiate(plot02Prefab, spawnPosition, Quaternion.identity);
                newBlock.name = "CityBlock_" + row + "_" + col;
                newBlock.transform.SetParent(transform);
            }
        }

        Debug.Log("City generated: " + (columns * rows) + " City Blocks");
    }

    private void ClearCity()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}
