/*
 * Each frame writes the ammo count of the selected weapon into this object's TextMeshPro text:
 * weapon 1 shows shotgun shells, weapon 2 shows grenades, and any other value clears the text.
 */
using UnityEngine;
using TMPro;

public class AmmoCounter : MonoBehaviour
{
    public IntVariable CurrentWeapon;
    public FloatVariable ShotgunShells;
    public FloatVariable GranadeAmount;

    private TextMeshProUGUI text;

    private void Awake() 
    {
        text = GetComponent<TextMeshProUGUI>();    
    }

    void Update()
    {
        if(CurrentWeapon.Value == 1)
        {
            // F0 rounds the float to a whole number, so 4.6 shows as 5.
            text.text = ShotgunShells.Value.ToString("F0");
        }
        else if(CurrentWeapon.Value == 2)
        {
            text.text = GranadeAmount.Value.ToString("F0");
        }
        else
        {
            text.text = "";
        }
    }
}
