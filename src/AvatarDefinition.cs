/*
 * Serializable data for one avatar choice: id, gender, prefab, whether it walks, and the player's
 * position, rotation and scale, with scale defaulting to one.
 */
using UnityEngine;

[System.Serializable]
public class AvatarDefinition
{

    [Header("Basic")]
    public string id;

    public string gender;

    public GameObject prefab;

    [Header("Animation")]
    public bool hasWalkingAnimation;

	[Header("Player Transform")]
	public Vector3 playerPosition =
	    Vector3.zero;

	public Vector3 playerRotation =
	    Vector3.zero;

	public Vector3 playerScale =
	    Vector3.one;

}
