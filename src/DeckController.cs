/*
 * Mediator for the top card panel. Start, and any frame where isArrange is false, run Arrange,
 * which sets the flag and repeats Awake; Awake reaches base.Awake only in play mode.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Класс отвечающий за отображение верхней панели с картами.
/// </summary>
public class DeckController : Mediator
{
	public float CardWidth = 57f;
	public float CardHeight = 68f;
	
	public int CardsNum;
	
	public GameObject CardPrefab;
	
	public bool isArrange;
	private UISlicedSprite _border;
	
	protected List<DeckItemController> _deckCards;
	
	
	
	public override void Awake()
	{
		if (Application.isPlaying)
		{
			base.Awake();
		}
	}

	public override void Start()
	{
		Arrange();
	}
	
	public override void Update()
	{
		if (!isArrange)
		{
			Arrange();
		}
	}
	
	private void Arrange()
	{
		isArrange = true;
		Awake();
	}
}
