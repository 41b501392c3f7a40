using UnityEngine;

namespace RuneheimCore
{
    public static class RhServer
    {
        /// <summary>Added to the core's object at start.</summary>
        public class Syncer : MonoBehaviour
        {
        }
    }
}
