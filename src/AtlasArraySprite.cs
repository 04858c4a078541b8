/*
 * Lets a UISprite take a sprite name that may live in a different atlas. The spriteName setter
 * searches the sprite's current atlas first and then each other atlas of _atlasArray, switching
 * the sprite's atlas when it finds a match elsewhere. isHaveSprite runs the same search without
 * changing anything. The sprite is cached in Awake and fetched lazily by ownerSprite.
 */
using UnityEngine;

public class AtlasArraySprite : MonoBehaviour
{
    /// <summary>
    /// Fallback atlases; null entries and the sprite's current atlas are skipped during the search.
    /// </summary>
    public UIAtlas[] _atlasArray;
    private UISprite _ownerSprite;
    public UISprite ownerSprite
    {
        get
        {
            if(_ownerSprite == null)
            {
                _ownerSprite = GetComponent<UISprite>();
            }
            return _ownerSprite;
        }
    }

    void Awake()
    {
        _ownerSprite = this.gameObject.GetComponent<UISprite>();
    }

    public UIAtlas spriteAtlas
    {
        // Returns null while no sprite is cached; the setter has no such check.
        get { return ( null != _ownerSprite ) ? _ownerSprite.atlas : null; }
        set { _ownerSprite.atlas = value; }
    }

    public string spriteName
    {
        get
        {
            return _ownerSprite.spriteName;
        }
        set
        {
            // Each atlas is tried with the exact name, then the lowercased name, and the found
            // sprite supplies the stored name so its casing matches the atlas. The first atlas
            // with a match wins; with no match, the sprite is left unchanged.
            if( null != ownerSprite && null != ownerSprite.atlas )
            {
                UIAtlas.Sprite s = _ownerSprite.atlas.GetSprite( value );

                if (s == null)
               {
                    s = _ownerSprite.atlas.GetSprite( value.ToLower() );
               }

               if ( s != null )
                {
                    _ownerSprite.spriteName = s.name;
               }
               else
                {
                    UIAtlas ownerAtlas = _ownerSprite.atlas;

                    foreach( UIAtlas atlasIter in _atlasArray )
                    {
                        if( null != atlasIter && !atlasIter.Equals( ownerAtlas ) )
                        {
                            UIAtlas.Sprite ss = atlasIter.GetSprite( value );

                            if (ss == null)
                            {
                                ss = atlasIter.GetSprite(value.ToLower());
                            }


                            if( ss != null )
                            {
                                _ownerSprite.atlas      = atlasIter;
                                _ownerSprite.spriteName = ss.name;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike the setter, this matches exact names only, with no lowercase retry.
    /// </summary>
    public bool isHaveSprite( string name )
    {
        if( null != ownerSprite && null != ownerSprite.atlas )
        {
            UIAtlas.Sprite s = ownerSprite.atlas.GetSprite( name );

            if( s != null )
            {
                return true;
            }
            else
            {
                UIAtlas ownerAtlas = _ownerSprite.atlas;

                foreach( UIAtlas atlasIter in _atlasArray )
                {
                    if( null != atlasIter && !atlasIter.Equals( ownerAtlas ) )
                    {
                        UIAtlas.Sprite ss = atlasIter.GetSprite( name );
                        if( ss != null )
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }
}
