/*
 * Moves the player through a TeleportManager to a place typed into input fields and reports the
 * outcome on an optional label. TeleportByWorldPosition reads raw X and Z. MovePoint prefers a
 * zone and plot looked up through the scene's CityZoneLoader and falls back to the X and Z fields.
 * Every destination keeps the player's current height.
 */
using UnityEngine;
using TMPro;

public class CityTeleportUI : MonoBehaviour
{
    [Header("Player")]
    public Transform player;

    [Header("World Position")]
    public TMP_InputField worldXInput;
    public TMP_InputField worldZInput;

    [Header("Zone Plot")]
    public TMP_InputField zoneInput;
    public TMP_InputField plotInput;

    [Header("Teleport")]
    public TeleportManager teleportManager;

    [Header("Message")]
    public TMP_Text messageText;

    public void TeleportByWorldPosition()
    {
        Debug.Log("World Teleport Clicked");

        float worldX;
        float worldZ;

        // Parsing uses the current culture; X is checked before Z, so only the first bad field is
        // reported.
        if (!float.TryParse(worldXInput.text, out worldX))
        {
            ShowMessage("X error");
            return;
        }

        if (!float.TryParse(worldZInput.text, out worldZ))
        {
            ShowMessage("Z error");
            return;
        }

        Vector3 destination = new Vector3(
            worldX,
            player.position.y,
            worldZ
        );

        teleportManager.TeleportToPosition(destination);

        ShowMessage(
            "Moved to X:" + worldX +
            " Z:" + worldZ
        );
    }

    public void MovePoint()
    {
        Debug.Log("Move Point Clicked");

        int zoneNumber;
        int plotNumber;

        // A zone number that parses wins; a plot that parses and is found is used, otherwise the
        // zone's own position, e.g. zone 3 with an empty plot field goes to zone 3.
        if (zoneInput != null &&
            int.TryParse(zoneInput.text, out zoneNumber))
        {
            CityZoneLoader cityZoneLoader =
                FindObjectOfType<CityZoneLoader>();

            // Without a loader the method stops here and never tries the X and Z fallback.
            if (cityZoneLoader == null)
            {
                ShowMessage("CityZoneLoader not found");
                return;
            }

            if (plotInput != null &&
                int.TryParse(plotInput.text, out plotNumber))
            {
                Transform plot =
                    cityZoneLoader.GetPlotByZone(
                        zoneNumber,
                        plotNumber
                    );

                if (plot != null)
                {
                    Vector3 dest =
                        plot.position;

                    dest.y = player.position.y;

                    teleportManager.TeleportToPosition(dest);

                    ShowMessage("Moved To Plot");

                    return;
                }
            }

            Vector3 zoneDest =
                cityZoneLoader.GetZonePosition(
                    zoneNumber
                );

            zoneDest.y = player.position.y;

            teleportManager.TeleportToPosition(zoneDest);

            ShowMessage("Moved To Zone");

            return;
        }

        // BACKUP MOVE
        float x;
        float z;

        // Reached only when the zone field is unassigned or not an integer.
        if (float.TryParse(worldXInput.text, out x) &&
            float.TryParse(worldZInput.text, out z))
        {
            Vector3 dest = new Vector3(
                x,
                player.position.y,
                z
            );

            teleportManager.TeleportToPosition(dest);

            ShowMessage("Moved By X Z");

            return;
        }

        ShowMessage("No destination");
    }

    /// <summary>
    /// Always logs, and updates the label only when one is assigned.
    /// </summary>
    private void ShowMessage(string msg)
    {
        Debug.Log(msg);

        if (messageText != null)
            messageText.text = msg;
    }
}
