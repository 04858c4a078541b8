/*
 * Event data for a dialog's outcome, carrying the boolean result, the related Card and the dialog
 * state, all set once in the constructor and read-only afterwards.
 */
using System;

using com.fenbenix.td.model;

namespace com.fenbenix.td.gui
{
    public class DialogResultEventArgs : EventArgs
    {
        public DialogResultEventArgs(bool result, Card card, DialogStates state)
        {
            Result = result;
            Card = card;
            State = state;
        }

        public bool Result { get; private set; }
        public Card Card { get; private set; }
        public DialogStates State { get; private set; }
    }
}
