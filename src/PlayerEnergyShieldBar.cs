using UnityEngine;
using UnityEngine.UI;

public class PlayerEnergyShieldBar : MonoBehaviour
{
    [SerializeField]
    private FloatVariable playerES;
    [SerializeField]
    private FloatVariable playerESMax;
    public GameObject EnergyShieldImage;

    private Slider ESSlider;
    // Start is called before the first frame update
    void Start()
    {
        ESSlider = GetComponent<Slider>();
    }

    // Update is called once per frame
    void Update()
    {
        // The slider shows a 0..1 fraction; 30 of 60 gives 0.5. A maximum of zero gives an
        // infinite or NaN value.
        ESSlider.value = playerES.Value / playerESMax.Value; // update ES slider value using player's energy shield values (divided because values must be under 1)

        // The shield image is hidden while the player is in ball form.
        if (PlayerBase.IsBall) { EnergyShieldImage.SetActive(false); }
        else { EnergyShieldImage.SetActive(true); }
    }
}
