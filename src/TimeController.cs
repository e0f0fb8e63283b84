/*
 * Sets Time.timeScale every frame to the product of four modifiers, so any one at 0 freezes time,
 * and ResetToOne restores normal speed. For example, modifiers of 0.5 and 0.8 give a timescale of
 * 0.4.
 */
using UnityEngine;

public class TimeController : SingletonMonoBehaviour<TimeController>
{
    [SerializeField] public float UpgradeMenuModifier = 1f;
    [SerializeField] public float PauseMenuModifier = 1f;
    [SerializeField] public float TimeCrawlerSubShipModifier = 1f;
    [SerializeField] public float MutationScreenModifier = 1f;

    // Update is called once per frame
    void Update()
    {
        Time.timeScale = UpgradeMenuModifier * PauseMenuModifier * TimeCrawlerSubShipModifier * MutationScreenModifier;
    }

    public void ResetToOne()
    {
        UpgradeMenuModifier = 1f;
        PauseMenuModifier = 1f;
        TimeCrawlerSubShipModifier = 1f;
        MutationScreenModifier = 1f;
    }
}
