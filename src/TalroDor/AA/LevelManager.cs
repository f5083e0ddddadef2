using UnityEngine;

namespace TalroDor.AA
{
    /// <summary>
    /// Scene singleton that MonobehaviourHelper finds by type.
    /// </summary>
    public class LevelManager : MonoBehaviour
    {
    }
}
