/*
 * Places a level marker in the map scene and builds it. On Awake, or on the first GetLevelPoint
 * call, it instantiates levelPointPrefab as a child, copies its own settings into the
 * LevelPointControl and creates one way dot per entry in wayDotsPositions. Scene-view gizmos draw
 * the prefab's collider and its "Place" child. When the object is selected, the collider outline
 * is also drawn at each child of a first child named "RandomContainer". GetRandomPoints turns
 * those children into keyed positions for LevelSelectMap.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LevelPointPlace : MonoBehaviour
{
    public string levelKey;
    public bool survival;
    public string eventName;
    public GameObject levelPointPrefab;
    public GameObject dotPrefab;
    public GameObject randomContainer;
    public LevelSelectMap map;    
    public Vector3[] wayDotsPositions;
    private LevelPointControl _point;
    public bool useNewLevelAnim = true;        

    /// <summary>
    /// If map is unset, it is looked up in the parents. Without a prefab a 40×60 placeholder scaled
    /// by lossyScale is drawn. With one, the collider box is drawn offset by its scaled center with
    /// z flattened, plus a filled 20×10 mark at "Place". Any exception is swallowed, so a prefab
    /// without a BoxCollider only skips the drawing.
    /// </summary>
    private void OnDrawGizmos()
    {
        try
        {
            if(map == null)
            {
                map = NGUITools.FindInParents<LevelSelectMap>(gameObject);
            }
            
            Vector3 p = transform.position;
            
            Vector3 scale = transform.lossyScale;            
            Gizmos.color = Color.white;
            
            if(levelPointPrefab == null)
            {
                Gizmos.DrawWireCube(p, new Vector3(40f * scale.x, 60f * scale.y, 0f));
            }
            else
            {
                BoxCollider col = levelPointPrefab.GetComponent<BoxCollider>();
                Vector3 offcet = col.center;
                offcet.x *= scale.x;
                offcet.y *= scale.y;
                offcet.z = 0f;
                Gizmos.DrawWireCube(p + offcet, new Vector3(col.size.x * scale.x, col.size.y * scale.y, 0f));
                
                Transform place = levelPointPrefab.transform.FindChild("Place");
                if (place != null)
                {
                    Gizmos.DrawCube(p + new Vector3(place.localPosition.x * scale.x, place.localPosition.y * scale.y, 0f), new Vector3(20f * scale.x, 10f * scale.y, 0f));
                }               
            }
        }
        catch
        {           
        }
    }
    private void OnDrawGizmosSelected()
    {
        try
        {            
            
            // Only the x scale is used, for both axes.
            float scale = transform.lossyScale.x;
            Transform container = transform.GetChild(0);
            if (container != null && container.name == "RandomContainer")
            {                                                
                BoxCollider col = levelPointPrefab.GetComponent<BoxCollider>();                
                Vector3 s = new Vector3(col.size.x * scale, col.size.y * scale, 0f);
                Vector3 offcet = col.center;
                offcet.x *= scale;
                offcet.y *= scale;
                offcet.z = 0f;
                Gizmos.color = Color.blue;
                foreach (Transform item in container)
                {                                        
                    Gizmos.DrawWireCube(item.position + offcet, s);
                }
            }           
        }
        catch
        {
        }
    }
    private void Awake()
    {
        if (_point == null)
        {
            CreateLevelPoint();
        }
    }
    /// <summary>
    /// Each key is levelKey, "_" and the child's name, e.g. "L5" and child "A" give "L5_A". If the
    /// first child is not named "RandomContainer", the array is empty.
    /// </summary>
    public LevelSelectMap.RandomLevelPos[] GetRandomPoints()
    {
        List<LevelSelectMap.RandomLevelPos> list = new List<LevelSelectMap.RandomLevelPos>();
        Transform container = transform.GetChild(0);
        if (container != null && container.name == "RandomContainer")
        {
            foreach (Transform item in container)
            {
                list.Add(new LevelSelectMap.RandomLevelPos(levelKey + "_" + item.name, item));
            }
        }
        return list.ToArray();
    }
    /// <summary>
    /// The marker is created lazily, so callers may ask for it before Awake has run.
    /// </summary>
    public LevelPointControl GetLevelPoint()
    {
        if(_point == null)
        {
            CreateLevelPoint();
        }
        return _point;
    }
    /// <summary>
    /// Without a prefab _point stays null, and GetLevelPoint returns null.
    /// </summary>
    private void CreateLevelPoint()
    {
        if (levelPointPrefab != null)
        {            
            _point = ((GameObject)Instantiate(levelPointPrefab)).GetComponent<LevelPointControl>();
            _point.name = levelKey;
            _point.randomContainer = randomContainer;
            _point.transform.parent = transform;
            _point.transform.position = transform.position;
            _point.transform.localScale = Vector3.one;
            _point.levelKey = levelKey;
            _point.survival = survival;
            _point.eventName = eventName;
            _point.useNewLevelAnim = useNewLevelAnim;
            // Assigning Dots runs UpdateVisibleDots, so the dots take the button's current
            // visibility at once.
            _point.Dots = CreateWay();            
            _point.map = map;
        }
    }
    /// <summary>
    /// Dots are parented to this place rather than to the marker, with z forced to 0.
    /// </summary>
    private UISprite[] CreateWay()
    {        
        List<UISprite> list = new List<UISprite>();
        if (wayDotsPositions != null && wayDotsPositions.Length > 0)
        {
            UISprite dot;                        
            Vector3 p;
            foreach (Vector3 position in wayDotsPositions)
            {                
                dot = ((GameObject)Instantiate(dotPrefab)).GetComponent<UISprite>();
                dot.transform.parent = transform;
                p = position;
                p.z = 0f;
                dot.transform.localPosition = p;
                dot.transform.localScale = dot.transform.lossyScale;
                list.Add(dot);
            }
        }
        return list.ToArray();
    }
}
