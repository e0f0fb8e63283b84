/*
 * Manages the Penetragon upgrade, which spawns free-moving blades (Penetragon_Autonomous) under
 * the ship's projectile holder. Each blade steers itself. Below max level an upgrade only enlarges
 * the first blade. Reaching max level adds a second blade at the current size. Mutate and Disable
 * are passed on to whichever blades exist.
 */
using NaughtyAttributes;
using UnityEngine;

public class Penetragon : ShipUpgrades
{
    [Header("Penetragon Specs")]
    [SerializeField] private float _baseSize = 1f;
    
    [Header("Upgrading Percentages")]
    [SerializeField] private float _increaseSizePercentage = .05f;
    [SerializeField] private GameObject _autonomousPenetragonPrefab;

    [Header("Audio")]
    [SerializeField] private AudioClip _appearing;

    [Header("For Debugging")]
    [SerializeField] private float _currentSize;
    [SerializeField] private GameObject _autonomousPenetragonRef_evo;
    [SerializeField] private GameObject _autonomousPenetragonRef_main;

    public override void Initialize()
    {
        base.Initialize();
        _currentSize = _baseSize;
        _autonomousPenetragonRef_main = Instantiate(_autonomousPenetragonPrefab, transform.position, Quaternion.identity);
        // Grows from zero to the base size.
        _autonomousPenetragonRef_main.GetComponent<Penetragon_Autonomous>().ChangeSize(0, _currentSize);
        _autonomousPenetragonRef_main.transform.parent = PlayerShipRef.ProjectileHolder;
        AudioManager.Instance.PlaySfx(_appearing);
    }

    public override void Mutate()
    {
        base.Mutate();
        _autonomousPenetragonRef_main.GetComponent<Penetragon_Autonomous>().ActivateMutationExtension();
        if (_autonomousPenetragonRef_evo != null)
        {
            _autonomousPenetragonRef_evo.GetComponent<Penetragon_Autonomous>().ActivateMutationExtension();
        }
    }

    

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        // At the final level the main blade keeps its size and a second blade is spawned, mutated
        // if the upgrade already is.
        if(newLevel == MaxUpgrades)
        {
            _autonomousPenetragonRef_evo = Instantiate(_autonomousPenetragonPrefab, transform.position, Quaternion.identity);
            _autonomousPenetragonRef_evo.GetComponent<Penetragon_Autonomous>().ChangeSize(0, _currentSize);
            if (IsMutated)
            {
                _autonomousPenetragonRef_evo.GetComponent<Penetragon_Autonomous>().ActivateMutationExtension();
            }
            _autonomousPenetragonRef_evo.transform.parent = PlayerShipRef.ProjectileHolder;
        }
        else
        {
            var prevSize = _currentSize;
            // For example, base 1, 5% and level 3 give 1 × (1 + 0.05 × 2) = 1.1; the blade tweens
            // there from its previous size.
            _currentSize = _baseSize * (1 + _increaseSizePercentage * (newLevel - 1));
            _autonomousPenetragonRef_main.GetComponent<Penetragon_Autonomous>().ChangeSize(prevSize, _currentSize);
        }
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        // Shown as a percentage, so 0.05 becomes 5.
        return new float[]{_increaseSizePercentage * 100};
    }

    public override void Disable()
    {
        _autonomousPenetragonRef_main.GetComponent<Penetragon_Autonomous>().Disable();
        if (_autonomousPenetragonRef_evo != null)
        {
            _autonomousPenetragonRef_evo.GetComponent<Penetragon_Autonomous>().Disable();
        }
        // Turns off this component after telling the blades to wind down.
        enabled = false;
    }
}
