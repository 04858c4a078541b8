/*
 * Keeps a row of dot objects made from a prefab and marks one of them as current. ResetupDot grows
 * or shrinks the row to the requested count and re-positions it. SetActiveDot checks the dot at
 * the given index and unchecks the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class DotScrollList : MonoBehaviour
{
    public GameObject prefab;

    private List<GameObject> listDot = new List<GameObject>();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ResetupDot(int countDot)
    {
        // Nothing is rebuilt or moved when the count already matches.
        if (listDot.Count != countDot)
        {

            while (listDot.Count > countDot)
            {
                // Trims from the end, so the remaining dots keep their names and order.
                Destroy(listDot[listDot.Count - 1]);
                listDot.Remove(listDot[listDot.Count - 1]);
            }

            while (listDot.Count < countDot)
            {
                GameObject dotGO = Instantiate(prefab) as GameObject;
                // Named after its index in the list.
                dotGO.name = string.Format("{0}", listDot.Count);
                dotGO.transform.parent = this.transform;
                dotGO.transform.localScale = new Vector3(1, 1, 1);
                UIButtonMessage btnMsg = dotGO.GetComponent<UIButtonMessage>();
                if (btnMsg != null)
                {
                    // Each dot's button message calls SwitchList on this object with the clicked
                    // dot.
                    btnMsg.target = this.gameObject;
                    btnMsg.functionName = "SwitchList";
                }

                listDot.Add(dotGO);
            }


            // Dots sit 21 units apart, starting half the row length times 21 to the left. For
            // example, 4 dots give x = -42, -21, 0 and 21.
            float newPos = -(listDot.Count / 2.0f) * 21.0f;

            for (int i = 0; i < listDot.Count; i++)
            {
                GameObject obj = listDot[i];
                obj.transform.localPosition = new Vector3(newPos + i * 21, 0, 0);
            }
        }
    }



    public void SetActiveDot(int index)
    {
        for (int i = 0; i < listDot.Count; i++)
        {
            GameObject obj = listDot[i];
            // Each dot needs a UICheckbox. An index outside the list leaves every dot unchecked.
            UICheckbox chk = obj.GetComponent<UICheckbox>();
            if (index == i)
            {
                chk.isChecked = true;
            }
            else
            {
                chk.isChecked = false;
            }
        }
    }

    public void SwitchList(GameObject go)
    {

    }

}
