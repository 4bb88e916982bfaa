using UnityEngine;

public static class Utility {
    /// <summary>
    /// Angle in degrees of the vector from "from" to "to", e.g. straight up gives 90.
    /// </summary>
    public static float CalculateAngle(Transform from, Transform to) {
        Vector3 direction = to.position - from.position;
        return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }
}
