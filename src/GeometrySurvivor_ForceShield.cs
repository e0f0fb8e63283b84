/*
 * Keeps a shield visual on and brings it back after a delay. IsUp is just the Visual object's
 * active state, and while it is on, Update holds Timer at TimeAfterShieldGoesDown for the current
 * level. Once IsUp is false, Timer counts down and the shield returns when it reaches zero.
 */
using UnityEngine;

public class GeometrySurvivor_ForceShield : ShipUpgrades
{
    public GameObject Visual;
    public float[] TimeAfterShieldGoesDown = new float[1];
    private float Timer;
    public bool IsUp
    {
        get
        {
            return Visual.activeSelf;
        }
        set
        {
            Visual.SetActive(value);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
      
    }


    public override void Initialize()
    {
        base.Initialize();

        IsUp = true;
    }
    
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        
    }
    // Update is called once per frame
    void Update()
    {
        if (!IsUp)
        {
            Timer -= Time.deltaTime;

            if (Timer <= 0f)
            {
                IsUp = true;
            }
        }
        else
        {
            Timer = TimeAfterShieldGoesDown[UpgradeLevel];
        }
    }
}
