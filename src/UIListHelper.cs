/*
 * Keeps a grid of instantiated prefab items in step with an array of content. UpdateItems reuses
 * existing items by index, creates missing ones under the grid with a drag component pointed at
 * draggablePanel, and destroys surplus items from the end. Each kept or created item is passed to
 * UpdatingItem handlers with its content so they can fill it in. When the count changes, the grid
 * is repositioned or flagged to reposition while inactive, the panel is reset and CountChanged is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIListHelper : MonoBehaviour
{
	public GameObject itemPrefab;
	public UIGrid grid;
	public UIDraggablePanel draggablePanel;
	public string namePrefix;

	private List<GameObject> _items = new List<GameObject>();

	public event EventHandler<UpdateItemArgs> UpdatingItem;
	public event EventHandler CountChanged;

	public List<GameObject> Items 
	{
		get { return _items;}
	}

	public void UpdateItems<T>(T[] contentItems) where T: class
	{
		bool changed = false;
		if (contentItems != null && contentItems.Length > 0)
		{

			bool isNew;
			for(int i = 0; i < contentItems.Length; i++)
			{
				isNew = false;

				// Indexes past the current list need a new item. For example, with 3 items and 5
				// contents, indexes 3 and 4 are created and named namePrefix_3 and namePrefix_4,
				// while 0 to 2 are reused.
				if (i >= _items.Count)
				{
					changed = true;
			        GameObject newItem = GameObject.Instantiate(itemPrefab);
			        newItem.name = namePrefix + "_" + i;
			        newItem.transform.parent = grid.transform;
			        newItem.transform.localPosition = Vector3.zero;
			        newItem.transform.localScale = newItem.transform.lossyScale;
					UIDragPanelContents newItemDragContents = newItem.GetComponent<UIDragPanelContents>();
					if (newItemDragContents == null)
						newItemDragContents = newItem.AddComponent<UIDragPanelContents>();
					
					newItemDragContents.draggablePanel = draggablePanel;

					_items.Add(newItem);
			             
		            isNew = true;
				}
				// Handlers run for every index, reused or new, and IsNew tells them which.
				OnUpdateItem(_items[i], i, contentItems[i], isNew);
			}

			while (contentItems.Length < _items.Count)
			{
				changed = true;
				Destroy(_items[_items.Count - 1].gameObject);
				_items.RemoveAt(_items.Count - 1);
			}
		}
		else if (_items.Count > 0)
		{
			// A null or empty array removes all items, last first.
			changed = true;
			while(_items.Count > 0)
			{
				Destroy(_items[_items.Count - 1].gameObject);
				_items.RemoveAt(_items.Count - 1);
			}
		}
		
		if (changed)
		{
			if (grid.gameObject.activeSelf)
			{
				grid.Reposition();
			}
			else
			{
				grid.repositionNow = true;
			}
			if (draggablePanel != null)
				draggablePanel.ResetPosition();
			
			if (CountChanged != null)
				CountChanged(this, EventArgs.Empty);
		}
	}

	void Awake ()
	{
		if (draggablePanel == null)
			draggablePanel = GetComponent<UIDraggablePanel>();

		if (grid == null)
			grid = GetComponentInChildren<UIGrid>();
	}


	void OnUpdateItem(GameObject go, int index, object content, bool isNew)
	{
		if (UpdatingItem != null)
			UpdatingItem(this, new UpdateItemArgs(go, index, content, isNew));
	}

    public class UpdateItemArgs: EventArgs 
    {
        public UpdateItemArgs(GameObject item, int index, object content, bool isNew) 
        {
            Item = item;
            Index = index;
            Content = content;
            IsNew = isNew;
        }
        
        public GameObject Item {get; private set;}
        public int Index {get; private set;}
        public object Content {get; private set;}
        public bool IsNew {get; private set;}
    }
}
