// Stand-in for the Unity engine: RectTransformUtility, conversions between screen points and UI rectangles.
namespace UnityEngine
{
    /// <summary>Maps screen points onto UI rectangles. With a camera, a screen point is the camera's ray through it (see
    /// Camera); without one, or on a canvas drawn straight on the screen (Canvas.renderMode ScreenSpaceOverlay), screen
    /// pixels are world units of the plane z = 0 and the ray runs along +z. The ray meets the rectangle's plane on either
    /// side of its start.</summary>
    public static class RectTransformUtility
    {
        /// <summary>Where a point of the UI shows on the screen. The UI is drawn straight on the screen, its world units
        /// being screen pixels (as Helper.MoveGuiToWorld places it), so the canvas camera passed in changes nothing.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }

        /// <summary>The point of the rectangle's plane under the screen point; false when the ray runs along the plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(0f, 0f, 0f);
            Canvas canvas = rect.GetComponentInParent<Canvas>();
            if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                cam = null;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), new Vector3(0f, 0f, 1f));
            Vector3 normal = rect.rotation * new Vector3(0f, 0f, 1f);
            float along = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
                return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / along;
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        /// <summary>The screen point in the rectangle's own space (its pivot is (0, 0)).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(0f, 0f);
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
                return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        /// <summary>Whether the screen point falls inside the rectangle, edges included.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local))
                return false;
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}
