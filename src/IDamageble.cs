using UnityEngine;

public interface IDamageble {
    void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = default(Vector3));
    float GetHealth();
}
