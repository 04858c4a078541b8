/*
 * Carries a deck card UI button, the card event it raised and, with the three-argument
 * constructor, the GameObject it was dropped on, as read-only data for event handlers.
 */
using System;
using UnityEngine;

public class DeckCardEventArgs : EventArgs {

    public DeckCardEventArgs(SessionDeckCardUIButton sourceCard, DeckCardEvents evt) {
        SourceCard = sourceCard;
        CardEvent = evt;
    }

    public DeckCardEventArgs(SessionDeckCardUIButton sourceCard, DeckCardEvents evt, GameObject dropDestination) {
        SourceCard = sourceCard;
        CardEvent = evt;
        DropDestinationObject = dropDestination;
    }

    public SessionDeckCardUIButton SourceCard { get; private set; }

    public DeckCardEvents CardEvent { get; private set; }

    /// <summary>
    /// Stays null when the two-argument constructor is used.
    /// </summary>
    public GameObject DropDestinationObject { get; private set; }
}
