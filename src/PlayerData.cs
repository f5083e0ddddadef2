/*
 * Static fields holding a string array and one string as shared state; both stay null until
 * assigned.
 */
using UnityEngine;

public static class PlayerData
{
    public static string [] NFTs;
    public static string SelectedToken;
}
