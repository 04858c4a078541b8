/*
 * Searches a transform and its descendants depth-first for a name, checking the node itself first
 * and returning the first match or null.
 */
using UnityEngine;

public static class Extensions
{
    public static Transform Search ( this Transform target, string name )
    {
        if ( target.name == name )
        {
            return target;
        }
        for ( int i = 0 ; i < target.childCount ; ++i )
        {
            Transform result = Search ( target.GetChild ( i ), name );
            if ( result != null )
            {
                return result;
            }
        }
        return null;
    }
}
