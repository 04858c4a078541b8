/*
 * Attaches a GameEntitySL reference to a GameObject through the GameEntity property.
 */
using UnityEngine;

public class EncyclopediaItemData : MonoBehaviour
{
    GameEntitySL gameEntitySL;

    public GameEntitySL GameEntity
    {
        get { return gameEntitySL; }
        set { gameEntitySL = value; }
    }
}
