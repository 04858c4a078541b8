using System;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
  /// <summary>
  /// The arena part of the profile: its own card collection and drop counters. The two decks are
  /// not stored: they have fixed slots over CardCollection, filled from it for each level by
  /// Profile.ValidateArenaDeckForLevel, and are built anew whenever CardCollection is replaced.
  /// </summary>
  public class Arena : DynamicObservableObject<Arena>
  {
    private const int TowerSlots = 5;
    private const int MagicSlots = 2;

    private UpdatableDictionary<string, Card> _cardCollection;
    private UpdatableDictionary<string, CardDropCounter> _cardDropCounters = new UpdatableDictionary<string, CardDropCounter>("Name");
    private Deck _towerDeck;
    private Deck _magicDeck;

    public Arena()
    {
      SetCollection(new UpdatableDictionary<string, Card>("Id"));
    }

    [UpdateProperty]
    public UpdatableDictionary<string, Card> CardCollection
    {
      get { return _cardCollection; }
      set
      {
        if (_cardCollection != value)
        {
          SetCollection(value);
          OnNotifyChange("CardCollection");
        }
      }
    }

    [UpdateProperty]
    public UpdatableDictionary<string, CardDropCounter> CardDropCounters
    {
      get { return _cardDropCounters; }
      set
      {
        if (_cardDropCounters != value)
        {
          _cardDropCounters = value;
          OnNotifyChange("CardDropCounters");
        }
      }
    }

    public Deck TowerDeck
    {
      get { return _towerDeck; }
    }

    public Deck MagicDeck
    {
      get { return _magicDeck; }
    }

    private void SetCollection(UpdatableDictionary<string, Card> collection)
    {
      _cardCollection = collection;
      _towerDeck = CreateDeck(collection, TowerSlots);
      _magicDeck = CreateDeck(collection, MagicSlots);
    }

    private static Deck CreateDeck(UpdatableDictionary<string, Card> collection, int slots)
    {
      Deck deck = new Deck(collection);
      for (int i = 0; i < slots; i++)
      {
        deck.Add(i, new DeckSlot(collection) { Index = i, CardId = String.Empty });
      }
      return deck;
    }
  }
}
