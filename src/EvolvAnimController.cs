/*
 * Plays the evolution animation for two cards: on Start it shows cardItem1 and cardItem2 in its
 * info cards unless they already hold a card, and OnEndAnimation destroys the object and raises
 * EventEndAnimation, which EvolutionController uses to run the evolution.
 */
using UnityEngine;
using System;
using com.fenbenix.td.model;

public class EvolvAnimController : BaseMediator
{
	public Card cardItem1;
	public Card cardItem2;
	
	public InfoCardController infoCardSlot1;
	public InfoCardController infoCardSlot2;
	
	public event EventHandler EventEndAnimation;
	
	override public void Start()
	{
		base.Start();
		
		infoCardSlot1.hideOnStart = false;
		infoCardSlot2.hideOnStart = false;
		if(infoCardSlot1.CurrentCard == null) infoCardSlot1.Show(cardItem1, InfoCardController.InfoCardModes.ControlMode);
		if(infoCardSlot2.CurrentCard == null) infoCardSlot2.Show(cardItem2, InfoCardController.InfoCardModes.ControlMode);
	}
	
	public void OnEndAnimation()
	{
		Destroy(this.gameObject);
		
		if(EventEndAnimation != null) 
		{
			EventEndAnimation(this, EventArgs.Empty);
		}
	}
}
