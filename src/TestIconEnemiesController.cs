/*
 * When a target is assigned, Start hands it a fixed list of twelve icon names; with no target
 * assigned, nothing happens.
 */
using UnityEngine;

public class TestIconEnemiesController : MonoBehaviour {
    public IconEnemiesController target;
    void Start()
    {
        if (target != null)
        {
            target.Icons = new[]
            {
                "Boss",
                "Carrier",
                "Fast",
                "Immune",
                "Large",
                "Medium",
                "Small",
                "Mage",
                "Medium_Fly",
                "Stealth",
                "Swarm",
                "Swarm_Fly"
            };
        }
    }
}
