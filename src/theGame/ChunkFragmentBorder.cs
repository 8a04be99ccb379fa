using UnityEngine;

namespace theGame
{
    /// <summary>
    /// One sprite piece of a chunk outline; ChunkBorder clones it for each outline point.
    /// </summary>
    public class ChunkFragmentBorder : MonoBehaviour
    {
        public SpriteRenderer Image;
    }
}
