using UnityEngine;

/// <summary>
/// A float kept in an asset so several scripts can share it.
/// </summary>
public class FloatVariable : ScriptableObject {
    public float Value;

    public void SetValue(float value) {
        Value = value;
    }

    public void SetValue(FloatVariable value) {
        Value = value.Value;
    }

    public void ApplyChange(float amount) {
        Value += amount;
    }

    public static implicit operator float(FloatVariable variable) {
        return variable.Value;
    }
}
