// Stand-in for the Unity engine: Gizmos, the editor's debug drawing, which draws nothing here.
namespace UnityEngine
{
    public static class Gizmos
    {
        private static Color _color = Color.white;

        /// <summary>The colour later gizmos would be drawn in.</summary>
        public static Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
