/*
 * Swaps the attached Image's sprite when the shared weapon index changes: 0 is basic, 1 is shotgun
 * and 2 is grenade launcher. Other values keep the current sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentWeapon : MonoBehaviour{

    public IntVariable currentWeapon;
    public Sprite BasicWeapon;
    public Sprite Shotgun;
    public Sprite GranadeLauncher;
    /// <summary>
    /// The last index shown. Start copies the current value, so the Image keeps its initial sprite
    /// until the index first changes.
    /// </summary>
    int weaponLastTime;
    Image image;

    void Start() {
        weaponLastTime = currentWeapon.Value;
        image = GetComponent<Image>();
    }

    void FixedUpdate(){
        if (currentWeapon.Value != weaponLastTime){
            if (currentWeapon.Value == 0){

                image.sprite = BasicWeapon;

            }
            if (currentWeapon.Value == 1){

                image.sprite = Shotgun;

            }
            if (currentWeapon.Value == 2){

                image.sprite = GranadeLauncher;

            }
            weaponLastTime = currentWeapon.Value;
        }
    }
}
