/*
 * Spreads two containers symmetrically by 39 units per card beyond three: five cards put them at
 * -78 and 78.
 */
using UnityEngine;

public class SessionHintPanelController : MonoBehaviour
{
    public GameObject leftContainer;
    public GameObject rightContainer;

    public void Reposition(int allCardsInDeckNum)
    {
        float dx = (allCardsInDeckNum - 3) * 39;
        leftContainer.transform.localPosition = new Vector3(-dx, 0, 0);
        rightContainer.transform.localPosition = new Vector3(dx, 0, 0);
    }
}
