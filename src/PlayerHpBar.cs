using UnityEngine;
using UnityEngine.UI;

public class PlayerHpBar : MonoBehaviour
{
    [SerializeField]
    private FloatVariable playerHP;
    [SerializeField]
    private FloatVariable playerHPmax;
    
    private Slider HPSlider;
    // Start is called before the first frame update
    void Start()
    {
        HPSlider = GetComponent<Slider>();
    }

    // Update is called once per frame
    void Update()
    {
        // The slider shows a 0..1 fraction; 25 of 100 gives 0.25.
        HPSlider.value = playerHP.Value / playerHPmax.Value; // update HP slider value using player's HP values (divided because values must be under 1)
    }
}
