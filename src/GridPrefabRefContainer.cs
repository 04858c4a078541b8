/*
 * Repositions and rescales the grid's decor and strip sprites to fixed values in Awake, only when
 * Platforms.LessThen768 is true; otherwise the prefab's layout stays unchanged.
 */
using UnityEngine;

public class GridPrefabRefContainer : MonoBehaviour
{
    public UISprite decor1;
    public UISprite decor2;
    public UISprite strip1;
    public UISprite strip2;
    public UISprite stripBg;

    private void Awake()
    {
        if (Platforms.LessThen768)
        {
            Position4iPhone();
        }
    }

    private void Position4iPhone()
    {

        this.decor1.transform.localPosition = new Vector3(-2.5f, -378f, 0f);
        this.decor2.transform.localPosition = new Vector3(2.5f, -378f, 0f);
        this.strip1.transform.localScale = this.strip2.transform.localScale = new Vector3(392f, 1f, 1f);
        this.stripBg.transform.localScale = new Vector3(385f, 4f, 1f);


    }
}
