/*
 * Holds inspector references for a comics card's button, icon, tweens and story text.
 */
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;

public class ComicsCardController : MonoBehaviour
{
    public UIButtonController button;
    public UISprite comicsIcon;

    public UITweenContainer tweens;

    public UISprite storyBackground;
    public UILabel storyLabel;
}
