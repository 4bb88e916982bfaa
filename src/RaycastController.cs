using UnityEngine;

/// <summary>
/// Keeps the corner points and spacing for rays cast from just inside a BoxCollider2D.
/// </summary>
public class RaycastController : MonoBehaviour {
    public const float skinWidth = .015f;
    public int HorizontalRayCount = 4;
    public int VerticalRayCount = 4;

    [HideInInspector] public float HorizontalRaySpacing, VerticalRaySpacing;
    [HideInInspector] public BoxCollider2D MyBoxCollider;
    public RaycastOrigins raycastOrigins;

    protected void Awake() {
        MyBoxCollider = GetComponent<BoxCollider2D>();
        CalculateRaySpacing();
    }

    public void UpdateRaycastOrigins() {
        Bounds bounds = MyBoxCollider.bounds;
        bounds.Expand(skinWidth * -2);

        raycastOrigins.BottomLeft = new Vector2(bounds.min.x, bounds.min.y);
        raycastOrigins.BottomRight = new Vector2(bounds.max.x, bounds.min.y);
        raycastOrigins.TopLeft = new Vector2(bounds.min.x, bounds.max.y);
        raycastOrigins.TopRight = new Vector2(bounds.max.x, bounds.max.y);
    }

    /// <summary>
    /// At least two rays per side, spread evenly from corner to corner.
    /// </summary>
    public void CalculateRaySpacing() {
        Bounds bounds = MyBoxCollider.bounds;
        bounds.Expand(skinWidth * -2);

        HorizontalRayCount = Mathf.Clamp(HorizontalRayCount, 2, int.MaxValue);
        VerticalRayCount = Mathf.Clamp(VerticalRayCount, 2, int.MaxValue);

        HorizontalRaySpacing = bounds.size.y / (HorizontalRayCount - 1);
        VerticalRaySpacing = bounds.size.x / (VerticalRayCount - 1);
    }

    public struct RaycastOrigins {
        public Vector2 TopLeft, TopRight, BottomLeft, BottomRight;
    }
}
