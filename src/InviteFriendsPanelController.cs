/*
 * Holds the invite-friends panel's state as a Mediator subclass: inspector links to the item
 * prefab, grid, left/right and invite buttons and status label, plus private arrays of item
 * controllers, players and results.
 */
using System;
using System.Collections;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;

public class InviteFriendsPanelController : Mediator
{
	private UISlicedSprite tint;

	public EventHandler<ResultEventArgs> ReturnResultDelegate;

	public GameObject InviteFriendItemPrefab;

	public GameObject GridGO;

	public UIButtonController rightBtn;

	public UIButtonController leftBtn;

	public UIButton InviteBtn;

	public UILabel statusLabel;

	private GameStates _stateBeforeSettings;

	private UIButtonMessage _bgButton;

	private InviteFriendItemController[] inviteFrItContrList;

	private Player[] players;

	private ArrayList resultArray;
}
