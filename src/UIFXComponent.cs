/*
 * Plays pooled UI particle effects around a widget when it is enabled or clicked, when it is
 * hovered, and when OnAction is called. Each event looks up the effect list configured in fxs,
 * takes instances from Library's UI effect pool, parents them under an FXContainer child, offsets
 * them toward a pivot of the widget and records them per event. Non-looping effects are released
 * after their particle duration, and anything still recorded is released when the component is
 * disabled or destroyed. Library.Instance must exist before any event fires.
 */
using com.fenbenix.td.core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIFXComponent : Mediator
{
   /// <summary>
   /// First UIWidget found on this object or its children during Awake; when it is null, every
   /// pivot offset stays at zero.
   /// </summary>
   [HideInInspector] public UIWidget parentGUI { get; protected set; }
   public UIFXS[] fxs;
   /// <summary>
   /// Local offset given to a newly created FXContainer; an existing child named FXContainer keeps
   /// its own position.
   /// </summary>
   public Vector3 position = new Vector3(0, 0, 50);

   protected Transform _fxContainer;
   /// <summary>
   /// Effects spawned for each event that are still live; OnDestroy empties it and AutoDestroyFx
   /// trims it.
   /// </summary>
   protected Dictionary<UIFXEvents, List<GameObjectReusable>> _fxDictionary;

   /// <summary>
   /// Reuses a child found by name or creates one at position with unit scale.
   /// </summary>
   public override void Awake()
   {
      base.Awake();
      _fxDictionary = new Dictionary<UIFXEvents, List<GameObjectReusable>>();
      _fxContainer = SearchForGameObject(info.transform, "FXContainer");
      if (null == _fxContainer)
      {
         _fxContainer = new GameObject("FXContainer").transform;
         _fxContainer.parent = info.transform;
         _fxContainer.localPosition = Vector3.zero + position;
         _fxContainer.localScale = Vector2.one;
      }

      parentGUI = GetComponentInChildren<UIWidget>();
   }
   void OnEnable()
   {
      SpawnFXWithEvent(UIFXEvents.OnEnable);
   }

   /// <summary>
   /// Releases every tracked effect through the same cleanup as OnDestroy, so no effect stays
   /// attached while the widget is disabled.
   /// </summary>
   void OnDisable()
   {
      OnDestroy();
   }

   void OnDestroy()
   {
      if (_fxDictionary != null && _fxDictionary.Count > 0)
      {
         foreach (var elements in _fxDictionary.Values)
         {
            for (int i = 0; i < elements.Count; i++)
            {
               elements[i].Release(false);
            }
            elements.Clear();
         }
      }
   }

   void OnClick()
   {
      SpawnFXWithEvent(UIFXEvents.OnClick);
   }
   void OnHover()
   {
      SpawnFXWithEvent(UIFXEvents.OnHover);
   }
   public void OnAction()
   {
      SpawnFXWithEvent(UIFXEvents.OnAction);
   }

   /// <summary>
   /// Returns the array of the first fxs entry whose trigger matches, or null when none does.
   /// </summary>
   public UIFXObject[] GetFXForEvent(UIFXEvents eventName)
   {
      for (int i = 0; i < fxs.Length; i++)
      {
         if (fxs[i].fxTrigger == eventName)
         {
            return fxs[i].fxArray;
         }
      }

      return null;
   }

   /// <summary>
   /// For each configured entry a prefab reference takes precedence over fxName; an entry that
   /// yields no instance is skipped.
   /// </summary>
   protected void SpawnFXWithEvent(UIFXEvents eventName)
   {
      UIFXObject[] fxPrefabs = GetFXForEvent(eventName);

      if (fxPrefabs != null && fxPrefabs.Length > 0)
      {
         for (int currFXIndx = 0; currFXIndx < fxPrefabs.Length; currFXIndx++)
         {
            GameObjectReusable spawnedFX = null;
            if (null != fxPrefabs[currFXIndx].fxPrefab)
            {
               spawnedFX = Library.Instance.GetUIFXObjectByPrefab(fxPrefabs[currFXIndx].fxPrefab);
            }
            else
            {
               spawnedFX = Library.Instance.GetUIFXObjectByName(fxPrefabs[currFXIndx].fxName);
            }

            if (null != spawnedFX)
            {
               spawnedFX.cachedTransform.transform.parent = _fxContainer;
               spawnedFX.cachedTransform.localPosition = Vector3.zero + pivotOffset(fxPrefabs[currFXIndx]);
               spawnedFX.cachedTransform.localScale = Vector2.one;

               if (!fxPrefabs[currFXIndx].onTop)
               {
                  spawnedFX.cachedGameObject.layer = info.gameObject.layer;
               }
               else
               {
                  // onTop puts the effect on the LoadScreen layer; otherwise it uses this object's
                  // layer.
                  spawnedFX.cachedGameObject.layer = LayerMask.NameToLayer(Constants.LOADSCREEN_LAYER);
               }

               if (fxPrefabs[currFXIndx].aboveObject)
               {
                  // Sets the whole container's z to -5, which also moves effects spawned earlier
                  // and stays in place for later ones.
                  _fxContainer.localPosition = new Vector3(_fxContainer.localPosition.x, _fxContainer.localPosition.y, -5);
               }

               // The new list is stored only when the event has no list yet.
               List<GameObjectReusable> list = new List<GameObjectReusable>();

               list.Add(spawnedFX);
               if (_fxDictionary.ContainsKey(eventName) == false)
               {
                  _fxDictionary.Add(eventName, list);
               }
               else
               {
                  // Appends to the stored list, so every effect spawned for an event stays
                  // tracked and is released by OnDisable or OnDestroy.
                  _fxDictionary[eventName].Add(spawnedFX);
               }

               spawnedFX.cachedGameObject.SetActive(true);

               // A non-looping effect is released after its duration plus start delay, so a 2 s
               // duration with a 0.5 s delay releases it 2.5 s later; looping effects stay until
               // OnDisable or OnDestroy.
               if (null != spawnedFX.ParticleSystem && !spawnedFX.ParticleSystem.GetComponent<ParticleSystem>().loop)
               {
                  StartCoroutine(AutoDestroyFx(eventName, spawnedFX, spawnedFX.ParticleSystem.GetComponent<ParticleSystem>().duration + spawnedFX.ParticleSystem.GetComponent<ParticleSystem>().startDelay));
               }
            }
         }
      }
   }
   /// <summary>
   /// Removes the effect from its event list before releasing it, so the disable or destroy cleanup
   /// does not release it again.
   /// </summary>
   IEnumerator AutoDestroyFx(UIFXEvents fxEvent, GameObjectReusable fxPrefab, float delay)
   {
      yield return new WaitForSeconds(delay);

      List<GameObjectReusable> listFxPrefab = new List<GameObjectReusable>();
      if (_fxDictionary.TryGetValue(fxEvent, out listFxPrefab))
      {
         listFxPrefab.Remove(fxPrefab);
      }

      fxPrefab.Release(false);
   }
   /// <summary>
   /// Offsets by half the widget's size, multiplied by its local scale, toward the pivot's side.
   /// For example, relativeSize (200, 100), scale (1, 1) and TopRight give (100, 50, 0). Any pivot
   /// not handled below gives zero.
   /// </summary>
   Vector3 pivotOffset(UIFXObject uifxObj)
   {
      Vector3 offset = Vector3.zero;

      if (null != parentGUI)
      {
         if (uifxObj.pivot == UIWidget.Pivot.Top)
         {
            offset.y = parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
         }
         else if (uifxObj.pivot == UIWidget.Pivot.Bottom)
         {
            offset.y = -parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
         }
         else if (uifxObj.pivot == UIWidget.Pivot.TopRight)
         {
            offset.x = parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
            offset.y = parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
         }
         else if (uifxObj.pivot == UIWidget.Pivot.Right)
         {
            offset.x = parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
         }
         else if (uifxObj.pivot == UIWidget.Pivot.BottomRight)
         {
            offset.x = parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
            offset.y = -parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
         }
         else if (uifxObj.pivot == UIWidget.Pivot.Left)
         {
            offset.x = -parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
         }
         else if (uifxObj.pivot == UIWidget.Pivot.BottomLeft)
         {
            offset.x = -parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
            offset.y = -parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
         }
         else if (uifxObj.pivot == UIWidget.Pivot.TopLeft)
         {
            offset.x = -parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
            offset.y = parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
         }
      }
      return offset;
   }
}
