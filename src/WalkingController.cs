using UnityEngine;

/// <summary>
/// Moves an enemy by a per-frame displacement, stopping at "Ground" colliders. Like the player's
/// controller but without slopes.
/// </summary>
public class WalkingController : RaycastController {
    public PlayerStandingController.CollisionInfo Collisions;

    public void Move(Vector2 velocity, bool standingOnPlatform = false) {
        UpdateRaycastOrigins();
        Collisions.Reset();
        Collisions.velocityOld = velocity;

        int mask = LayerMask.GetMask("Ground");

        if (velocity.x != 0) {
            float directionX = Mathf.Sign(velocity.x);
            float rayLength = Mathf.Abs(velocity.x) + skinWidth;

            for (int i = 0; i < HorizontalRayCount; i++) {
                Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.BottomLeft : raycastOrigins.BottomRight;
                rayOrigin += Vector2.up * (HorizontalRaySpacing * i);
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, mask);

                // A ray that starts inside a collider reports distance 0 and is skipped.
                if (hit && hit.distance != 0) {
                    velocity.x = (hit.distance - skinWidth) * directionX;
                    rayLength = hit.distance;

                    Collisions.left = directionX == -1;
                    Collisions.right = directionX == 1;
                }
            }
        }

        if (velocity.y != 0) {
            float directionY = Mathf.Sign(velocity.y);
            float rayLength = Mathf.Abs(velocity.y) + skinWidth;

            for (int i = 0; i < VerticalRayCount; i++) {
                Vector2 rayOrigin = (directionY == -1) ? raycastOrigins.BottomLeft : raycastOrigins.TopLeft;
                rayOrigin += Vector2.right * (VerticalRaySpacing * i + velocity.x);
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, mask);

                if (hit) {
                    velocity.y = (hit.distance - skinWidth) * directionY;
                    rayLength = hit.distance;

                    Collisions.above = directionY == 1;
                    Collisions.below = directionY == -1;
                }
            }
        }

        transform.Translate(velocity);

        if (standingOnPlatform) {
            Collisions.below = true;
        }
    }
}
