/*
 * Shows buffered reward cards one at a time on an info card while its panel is active. Each card
 * is removed from both the local list and the profile's buffer once it is collected or sold.
 * Activation hooks the info card's events and locks panel changes on the manager. When the list
 * empties, it unlocks them and goes back, and deactivation then runs the action set through
 * SetContinueAction once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;

public class SessionRewardPanelController : MonoBehaviour
{
	public UIPanelController panel;
	public InfoCardController infoCard;

    private Action _continueAction;
    private InfoCardController.InfoCardModes _infoMode;
    private List<Card> _cards;
	private Boolean _showMsgBox;
	/// <summary>
	/// Holds the last message and caption pair, so consecutive cards from the same source open the
	/// message box only once.
	/// </summary>
	private KeyValuePair<String, String> _lastMsg = new KeyValuePair<String, String>(String.Empty, String.Empty);

    private void Awake()
    {
        _infoMode = InfoCardController.InfoCardModes.RewardMode;

        panel.EventStartActivating += HandlePanelEventStartActivating;
        panel.EventActivated += HandlePanelEventActivated;
        panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
        panel.EventDeactivated += HandlePanelEventDeactivated;
    }

    private void HandlePanelEventDeactivated(object sender, EventArgs e)
    {
        if (_continueAction != null)
            _continueAction();

        // Cleared so the action runs once per SetContinueAction call.
        _continueAction = null;
    }

    private void HandlePanelEventStartDeactivating(object sender, EventArgs e)
    {
        infoCard.Hide();
        infoCard.EventCollect -= Next;
        infoCard.EventTraidResult -= HandleInfoCardEventTraidResult;
    }

    private void HandlePanelEventStartActivating(object sender, EventArgs e)
    {
		// Message boxes are shown only when no GameManager exists, that is, outside a game
		// session.
		this._showMsgBox = !GameManager.Exists;
        panel.Manager.canChangePanel = false;

        infoCard.Hide();
        // Removing before adding keeps a single subscription when the panel is activated more than
        // once.
        infoCard.EventCollect -= Next;
        infoCard.EventCollect += Next;
        infoCard.EventTraidResult -= HandleInfoCardEventTraidResult;
        infoCard.EventTraidResult += HandleInfoCardEventTraidResult;
    }

    private void HandleInfoCardEventTraidResult(object sender, ResultEventArgs e)
    {
        // Only the "SoldCard" result is handled. The sold card leaves the list and the buffer, and
        // the next card is shown or the panel closes.
        if (e.ClikedButton == "SoldCard")
        {
            Card card = e.Content as Card;
            if (card != null)
            {
                _cards.Remove(card);
                ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id);
            }

            if (_cards.Count > 0)
			{
				this.TryShowMsgBox(_cards[0]);
				infoCard.Show(_cards[0], _infoMode);
			}
            else
            {
                panel.Manager.canChangePanel = true;
                panel.Back();
            }
        }
    }

    public void SetContinueAction(Action continueAction)
    {
        _continueAction = continueAction;
    }
	
	/// <summary>
	/// Returns true only when a box was actually shown for a source that differs from the last one.
	/// </summary>
	private Boolean TryShowMsgBox(Card card)
	{
		if (this._showMsgBox)
		{
			KeyValuePair<String, String> msg = MessageBoxManager.GetMsgAndCaptionBySource(card.Source);

			if (!(this._lastMsg.Equals(msg)))
			{
				this._lastMsg = msg;
				MessageBoxManager.Instance.Show(Localization.instance.Get(_lastMsg.Key), Localization.instance.Get(_lastMsg.Value), null, Localization.instance.Get("#OK"), null, null, true);

				return true;
			}
		}
		return false;
	}
    
    private void HandlePanelEventActivated(object sender, EventArgs e)
    {
        // GameManager.Exists selects which buffered simple cards apply, so cards are filtered by
        // whether a session is running.
        if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(GameManager.Exists))
        {
            _cards = ProfileManager.Instance.Profile.GetBufferSimpleCards(GameManager.Exists).ToList();
			Card card = _cards[0];
			if(StatisticManager.Exists)
				StatisticManager.Instance.ConditionalSendTutorialCard(card.Params.CardSL.key.ToString(), StatisticManager.CardPhase.Display);
			this.TryShowMsgBox(card);
			infoCard.Show(card, _infoMode);
        }
        else
        {
            panel.Manager.canChangePanel = true;
            panel.Back();
        }
    }

    /// <summary>
    /// Called when the current card is collected. It reports it as taken, drops it from the list
    /// and the buffer, then shows the next card or unlocks the panel and goes back when none are
    /// left.
    /// </summary>
    private void Next(object sender, EventArgs e)
    {
		if(StatisticManager.Exists)
			StatisticManager.Instance.ConditionalSendTutorialCard(infoCard.CurrentCard.Params.CardSL.key.ToString(), StatisticManager.CardPhase.Taken);

        _cards.Remove(infoCard.CurrentCard);
        ProfileManager.Instance.Profile.BufferCollection.Remove(infoCard.CurrentCard.Id);

        if (_cards.Count > 0)
		{
			Card card = _cards[0];
			if(StatisticManager.Exists)
				StatisticManager.Instance.ConditionalSendTutorialCard(card.Params.CardSL.key.ToString(), StatisticManager.CardPhase.Display);
			this.TryShowMsgBox(card);
			infoCard.Show(card, _infoMode);
		}
        else
        {
            panel.Manager.canChangePanel = true;
            panel.Back();
        }
    }
}
