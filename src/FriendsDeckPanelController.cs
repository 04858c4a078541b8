/*
 * Builds and lays out the horizontal strip of FriendsDeckCard objects from a list of leaderboard
 * entries. Each entry gets a card instantiated from deckCardPrefab under the child UIGrid, and the
 * local player's entry is marked Mine. UpdateDeck centres the grid and sizes the background and
 * edge anchors to the card count. The class works with the parent FriendsPanelController: it
 * resets that controller's scroll index and arrows after a rebuild and compares against its
 * LastSortedFriends to detect changes. MineUnchanged keeps a snapshot of the player's own entry so
 * callers can tell whether it changed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.transaction;

public class FriendsDeckPanelController : MonoBehaviour
{
    public int CardsNum;
    private FriendsDeckCard _selectedCard;
    public FriendsDeckCard MineFriendCard;
    public Transform background;
    public Transform leftAnchor;
    public Transform rightAnchor;
    public GameObject deckCardPrefab;
    public UIButtonWithImageController inviteBtn;
    private UIGrid _cardsGrid;
    /// <summary>
    /// List order is the logical card order; PastePlayer inserts so that the list stays sorted by
    /// position.
    /// </summary>
    public List<FriendsDeckCard> _deckCards;
    
    private PlayerScorePosition Mine = new PlayerScorePosition();
    private PlayerScorePosition lastSavedMine = new PlayerScorePosition();
    private FriendsPanelController fpc;
    public float CardWidth = 76f;
    public float CardHeight = 90f;

    public void Awake()
    {
        _cardsGrid = GetComponentInChildren<UIGrid>();
    }
    
    public PlayerScorePosition GetMine()
    {
        return new PlayerScorePosition(ProfileManager.Instance.Profile);
    }


    public void InitWithList(PlayerScorePosition[] players)
    {

        fpc = transform.parent.GetComponent<FriendsPanelController>();
        // When the panel is not current, the mini tween's target is snapped back to its start
        // position before the rebuild.
        if (!fpc.pan.IsCurrent && fpc.miniTween.vector3Tweens[0].target.transform.position != fpc.miniTween.vector3Tweens[0].from) {
            fpc.miniTween.vector3Tweens[0].target.transform.position = fpc.miniTween.vector3Tweens[0].from;
        }

        _deckCards.Clear();
        if (_deckCards == null) {
            _deckCards = new List<FriendsDeckCard>();
        }
        foreach (var item in players) {
            GameObject go = Instantiate(deckCardPrefab,Vector3.zero,Quaternion.identity) as GameObject;
            FriendsDeckCard fd = go.GetComponentInChildren<FriendsDeckCard>();
            fd.transform.parent = _cardsGrid.transform;
            // Cards are placed one cell apart in insertion order, at z -1; UpdateDeck then shifts
            // the whole grid to centre them.
            fd.transform.localPosition = new Vector3(_deckCards.Count * _cardsGrid.cellWidth, 0, -1);
            fd.transform.localScale = new Vector3(1,1,1);
            
            // Only the entry whose id equals the profile id gets the Mine state; the others are
            // set up from their rank alone.
            if (item.id == ProfileManager.Instance.Profile.Id) {
                fd.InitCard(item, StateEnumFriends.Mine);
            } else {
                fd.InitCard(item);
            }
            _deckCards.Add(fd);
        }
        
        fpc.firstInGrid = 0;
        fpc.UpdateArrows();
        UpdateDeck();
    }


    private int CountZeroFreinds()
    {
        int result = 0;
        foreach (var item in ProfileManager.Instance.Profile.GetFriendLeaderboard()) {
            if (item.score == 0)
                result++;
        }

        return result;
    }

    public void UpdateDeck()
    {
        // Centres the row. With 4 cards and a 76-wide cell, the grid moves to -4*76/2 + 38 = -114,
        // putting the cells at -114, -38, 38 and 114.
        _cardsGrid.transform.localPosition = new Vector3(((-1) * _deckCards.Count * _cardsGrid.cellWidth)/2 + _cardsGrid.cellWidth/2, 5, 0);
        _cardsGrid.Reposition();
        // The background is the row width plus 84 (388 for the 4-card example) by 108, and the
        // anchors sit at its edges, ±194.
        background.localScale = new Vector3(_deckCards.Count * _cardsGrid.cellWidth + 84, 108, 0);
        rightAnchor.localPosition = new Vector3(background.localScale.x / 2, 0f, 0f);
        leftAnchor.localPosition = new Vector3((-1f) * rightAnchor.localPosition.x, 0f, 0f); 
    }
    
    public bool FriendsUnchanged(Dictionary<int, PlayerScorePosition> friends)
    {
        List<string> tids = new List<string>();
        List<int> tscore = new List<int>();
        // The counts must match first. Then every incoming id and every incoming score must appear
        // among the stored entries; ids and scores are checked as two separate lists, not as
        // pairs.
        if (transform.parent.GetComponent<FriendsPanelController>().LastSortedFriends.Length != friends.Count) {
            return false;
        }
        foreach (PlayerScorePosition ob in transform.parent.GetComponent<FriendsPanelController>().LastSortedFriends) {
            tids.Add(ob.id);
            tscore.Add(ob.score);
        }
        foreach (PlayerScorePosition player in friends.Values) {
            if (!tids.Contains(player.id) || !tscore.Contains(player.score)) {
                return false;
            }
        }
        return true;
    }
    
    public bool MineUnchanged()
    {
        // Rebuilds the own entry from the profile on each call. Any difference in avatar URL, id,
        // name or score replaces the snapshot and reports a change, so the next identical call
        // returns true.
        Mine = GetMine();
        if (null == lastSavedMine) {
            lastSavedMine = Mine;
            return false;
        }
        
        if ( lastSavedMine.GetAvatarURL() != Mine.GetAvatarURL() ||
             lastSavedMine.id != Mine.id || lastSavedMine.GetName() != Mine.GetName() || lastSavedMine.score != Mine.score) {
            lastSavedMine = Mine;
            return false;
        }
        return true;
    }
    
    public void ClearDeck()
    {
        List<GameObject> ob = new List<GameObject>();
        // Children are gathered first so the hierarchy is not changed while it is being
        // enumerated. Each is moved out of the grid before Destroy, since Destroy takes effect
        // only at the end of the frame and the grid would otherwise still list them.
        foreach(Transform t in _cardsGrid.transform){
            ob.Add(t.gameObject);
        }
        foreach (GameObject go in ob) {
            go.transform.parent = gameObject.transform;
            Destroy(go);
        }
        _deckCards.Clear();
    }

    public void PastePlayer(PlayerScorePosition player2Paste)
    {
        GameObject go = Instantiate(deckCardPrefab,Vector3.zero,Quaternion.identity) as GameObject;
        FriendsDeckCard fd = go.GetComponentInChildren<FriendsDeckCard>();
        fd.transform.parent = _cardsGrid.transform;
        fd.transform.localPosition = new Vector3(_deckCards.Count * _cardsGrid.cellWidth, 0, 0);
        fd.transform.localScale = new Vector3(1,1,1);
        int i = 0;

        fd.InitCard(player2Paste);
 
        // The insert index is the number of cards ranked lower, which keeps the list sorted:
        // pasting position 3 among positions 1, 2, 5 gives index 2. The transform itself is still
        // placed after the last slot.
        foreach(FriendsDeckCard newCard in _deckCards) {
            if(newCard.cardPlayer.position < player2Paste.position)
                i++;
        }
        _deckCards.Insert(i, fd);
    }
}
