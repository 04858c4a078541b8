/*
 * Wraps one friend entry in an invite list: InitCandidat creates the card from the prefab under
 * this object, fills it from the candidate, records the candidate and relayouts the parent grid.
 */
using UnityEngine;

public class InviteFriendItemController : MonoBehaviour
{
	public GameObject FriendItemPrefab;

	public UICheckbox checkBox;

	public com.fenbenix.td.transaction.PlayerScorePosition CurrentPlayer;

	/// <summary>
	/// Starts with an empty record so that CurrentPlayer is not null before InitCandidat runs.
	/// </summary>
	private void Awake()
	{
		CurrentPlayer = new com.fenbenix.td.transaction.PlayerScorePosition();
	}

	public void InitCandidat(com.fenbenix.td.transaction.PlayerScorePosition candidat)
	{
		GameObject obj = Object.Instantiate(FriendItemPrefab) as GameObject;
		FriendsDeckCard component = obj.GetComponent<FriendsDeckCard>();
		component.transform.parent = base.transform;
		component.transform.localScale = new Vector3(1f, 1f, 1f);
		component.transform.localPosition = new Vector3(0f, 0f, 0f);
		component.ShowPrize(false);
		component.InitCard(candidat);
		component.ShowInviteFriendName();
		CurrentPlayer = candidat;
		if ((bool)component.GetComponent<UIPanel>())
		{
			UnityEngine.Object.Destroy(component.GetComponent<UIPanel>());
		}
		// Requires this object's parent to carry a UIGrid component.
		base.transform.parent.GetComponent<UIGrid>().Reposition();
	}
}
