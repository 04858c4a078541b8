/*
 * Destroys its whole GameObject, not just this component, when OnEndAnimation is called.
 */
using UnityEngine;

public class PriceIncreseController : MonoBehaviour
{
    public UILabel PriceLabel;

    public void OnEndAnimation()
    {
        Destroy(this.gameObject);
    }
}
