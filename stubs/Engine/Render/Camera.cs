// Stand-in for the Unity engine: Camera, with a plain orthographic mapping between the screen and the world.
namespace UnityEngine
{
    /// <summary>
    /// A camera. Whatever its projection settings, points map as a plain orthographic view along the camera's forward
    /// axis: the screen is Screen.width x Screen.height pixels, its centre shows the camera's position, screen x and y
    /// run along the camera's right and up axes, one world unit is Screen.height / (2 * orthographicSize) pixels, and
    /// rays start in the camera's plane and run along its forward axis (+z when it is not rotated). Screen z is the
    /// distance along that axis from the camera.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private bool _orthographic;
        private float _orthographicSize = 5f;
        private float _fieldOfView = 60f;

        private Camera()
        {
        }

        /// <summary>The first enabled camera tagged "MainCamera", or else the first enabled camera; null when there is none.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject root in EngineHost.Roots())
                    foreach (Camera camera in root.GetComponentsInChildren<Camera>(false))
                    {
                        if (!camera.enabled)
                            continue;
                        if (camera.CompareTag("MainCamera"))
                            return camera;
                        if (first == null)
                            first = camera;
                    }
                return first;
            }
        }

        public bool orthographic
        {
            get { return _orthographic; }
            set { _orthographic = value; }
        }

        /// <summary>Half the height of the view in world units; it sets the scale of every mapping.</summary>
        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        /// <summary>Kept for the game to read back; the mapping does not use it.</summary>
        public float fieldOfView
        {
            get { return _fieldOfView; }
            set { _fieldOfView = value; }
        }

        private float PixelsPerUnit
        {
            get { return Screen.height / (2f * _orthographicSize); }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float ppu = PixelsPerUnit;
            return new Vector3(local.x * ppu + Screen.width / 2f, local.y * ppu + Screen.height / 2f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float ppu = PixelsPerUnit;
            Vector3 local = new Vector3((position.x - Screen.width / 2f) / ppu, (position.y - Screen.height / 2f) / ppu, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>The screen point as a fraction of the screen: (0, 0) bottom left, (1, 1) top right.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return ScreenToViewportPoint(WorldToScreenPoint(position));
        }

        /// <summary>The ray from the screen point in the camera's plane, along its forward axis; the point's z is ignored.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
            return new Ray(origin, transform.rotation * new Vector3(0f, 0f, 1f));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            return ScreenPointToRay(ViewportToScreenPoint(position));
        }
    }
}
