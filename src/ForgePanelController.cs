/*
 * Hosts the forge panel with Fuse, RarityUpgrade and Evolution tabs and routes a requested card to
 * the matching tab controller. Show methods fill the tab at once when the panel is current;
 * otherwise they store the card and tab name and open the panel, and the start-activating handler
 * applies and then clears that request. Without a pending request, activation and deactivation go
 * to the controller of the current tab, with Evolution as the fallback for any other tab name. A
 * static Instance, set in Awake and cleared on destroy, lets other screens reach it.
 */
using UnityEngine;
using System;

using com.fenbenix.td.model;

public class ForgePanelController : MonoBehaviour
{
	public static ForgePanelController Instance {get; private set;}
	
	public FuseController fuseController;
	public UITabControl tabControl;
	public EvolutionController evolController;
	public RarityUpgradeController rarityUpgradeController;
	
	private UIPanelController _panel;
	
	/// <summary>
	/// Pending card and tab name, consumed once by Handle_panelEventStartActivating; any name other
	/// than Fuse or RarityUpgrade selects Evolution.
	/// </summary>
	private Card _card;
	private string _showPanelName;
	
	private void Awake()
	{
		Instance = this;
		
		_panel = GetComponent<UIPanelController>();
		_panel.EventStartActivating += Handle_panelEventStartActivating;
		_panel.EventDeactivated += Handle_panelEventDeactivated;
	}

	private void Handle_panelEventDeactivated (object sender, EventArgs e)
	{
		if(tabControl.panelManager.CurrentPanel == null) return;
		
		if(tabControl.panelManager.CurrentPanel.name == "Fuse")
		{
			fuseController.HandlePanelEventDeactivated(null, null);
		}
		else if(tabControl.panelManager.CurrentPanel.name == "RarityUpgrade")
		{
			rarityUpgradeController.HandlePanelEventDeactivated(null, null);
		} 
		else
		{
			evolController.HandlePanelEventDeactivated(null, null);
		}
	}

	private void Handle_panelEventStartActivating (object sender, EventArgs e)
	{
		if(!string.IsNullOrEmpty(_showPanelName))
		{
			if(_showPanelName == "Fuse")
			{
				fuseController.FillCardSlot(_card);
				
				// When the wanted tab is already current, its activation handler is called
				// directly instead of switching tabs.
				if(tabControl.panelManager.CurrentPanel == null || tabControl.panelManager.CurrentPanel.name != "Fuse")
				{
					tabControl.panelManager.StartSetCurrentPanel("Fuse");
				}
				else
				{
					fuseController.HandlePanelEventActivating(null, null);
				}
			}
			else if(_showPanelName == "RarityUpgrade")
			{
				rarityUpgradeController.FillCardSlot(_card);
				
				if(tabControl.panelManager.CurrentPanel == null || tabControl.panelManager.CurrentPanel.name != _showPanelName)
				{
					tabControl.panelManager.StartSetCurrentPanel(_showPanelName);
				}
				else
				{
					rarityUpgradeController.HandlePanelEventActivating(null, null);
				}
			}
			else
			{
				evolController.FillCardSlot(_card);

				if(tabControl.panelManager.CurrentPanel == null || tabControl.panelManager.CurrentPanel.name != "Evolution")
				{
					tabControl.panelManager.StartSetCurrentPanel("Evolution");
				}
				else
				{
					evolController.HandlePanelEventActivating(null, null);
				}
			}
			
			_card = null;
			_showPanelName = null;
		}
		else if(tabControl.panelManager.CurrentPanel == null)
		{
			tabControl.panelManager.StartSetCurrentPanel("Fuse");
		}
		else if(tabControl.panelManager.CurrentPanel.name == "Fuse")
		{
			fuseController.HandlePanelEventActivating(null, null);
		}
		else if(tabControl.panelManager.CurrentPanel.name == "RarityUpgrade")
		{
			rarityUpgradeController.HandlePanelEventActivating(null, null);
		}
		else
		{
			evolController.HandlePanelEventActivating(null, null);
		}
	}
	
	
	/// <summary>
	/// Save methods only record the request; it is applied at the next panel activation, as when
	/// the loot mini-game returns to ForgePanel.
	/// </summary>
	public void SaveFuseCard(Card card)
	{
		_card = card;
		_showPanelName = "Fuse";
	}
	
	public void SaveEvolCard(Card card)
	{
		_card = card;
		_showPanelName = "Evolution";
	}
	
	/// <summary>
	/// Fills the tab right away when the panel is already current; otherwise defers through the
	/// pending fields and opens the panel.
	/// </summary>
	public void ShowFuse(Card card)
	{
		if(!_panel.IsCurrent)
		{
			_card = card;
			_showPanelName = "Fuse";
			_panel.StartSetCurrent();
		}
		else
		{
			fuseController.FillCardSlot(card);
			
			if(tabControl.panelManager.CurrentPanel == null || tabControl.panelManager.CurrentPanel.name != "Fuse")
			{
				tabControl.panelManager.StartSetCurrentPanel("Fuse");
			}
		}
	}
	
	public void ShowRarityUpgrade(Card card)
	{
		if(!_panel.IsCurrent)
		{
			_card = card;
			_showPanelName = "RarityUpgrade";
			_panel.StartSetCurrent();
		}
		else
		{
			rarityUpgradeController.FillCardSlot(card);
			
			if(tabControl.panelManager.CurrentPanel == null || tabControl.panelManager.CurrentPanel.name != "RarityUpgrade")
			{
				tabControl.panelManager.StartSetCurrentPanel("RarityUpgrade");
			}
		}
	}
	
	public void ShowEvol(Card card)
	{	
		if(!_panel.IsCurrent) 
		{
			_card = card;
			_showPanelName = "Evolution";
			_panel.StartSetCurrent();
		}
		else
		{
			evolController.FillCardSlot(card);
			
			if(tabControl.panelManager.CurrentPanel == null || tabControl.panelManager.CurrentPanel.name != "Evolution")
			{
				tabControl.panelManager.StartSetCurrentPanel("Evolution");
			}
		}
	}
	
	private void OnDestroy()
	{
		Instance = null;
	}
}
