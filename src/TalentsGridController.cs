/*
 * Builds one grid icon per talent in the player profile and keeps the icons in _talentIconsList.
 * It tracks which talent is active and raises TalentActivated whenever the active talent is
 * assigned. Awake must create the list before UpdateView, SetActiveTalent or UpdateIcons use it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.model;

/// <summary>
/// This class must be a part of the Asset-CSharp library! This is needed for Drag'n'Drop
/// </summary>
public class TalentsGridController : MonoBehaviour
{
    public GameObject talentIconPrefab;
    public int rowCount = 3;
    public List<TalentItemController> _talentIconsList;
    private Talent _activeTalent;
    public event EventHandler TalentActivated;
    public UIGrid grid;

    /// <summary>
    /// Setting the property raises TalentActivated with the talent itself as the sender, even when
    /// the same talent is assigned again or the value is null.
    /// </summary>
    public Talent ActiveTalent
    {
        get { return _activeTalent; }
        set
        {
            _activeTalent = value;
            if (TalentActivated != null)
            {
                TalentActivated(_activeTalent, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Every icon whose talent key matches is marked activated, so duplicate keys would activate
    /// several icons. An unknown key changes nothing.
    /// </summary>
    public void SetActiveTalent(string talentKey)
    {
        if (_talentIconsList.Count>0)
        {
            foreach (TalentItemController icon in _talentIconsList)
            {
                if (icon.Talent.Key == talentKey)
                {
                    icon.IsActivated = true;
                }
            }
        }
    }

    // Use this for initialization
    void Awake()
    {
        _talentIconsList = new List<TalentItemController>();
    }

    /// <summary>
    /// Each call instantiates fresh icons for all profile talents and appends them to
    /// _talentIconsList; earlier icons are not removed.
    /// </summary>
    public void UpdateView()
    {
        foreach (Talent talent in ProfileManager.Instance.Profile.Talents.Values)
        {
            TalentItemController icon;
            //создаем префаб, меняем его имя на уникальный номер, добавляем в список
            GameObject iconGo = (GameObject)GameObject.Instantiate(talentIconPrefab);
            // The numeric uniqueName is zero-padded to three digits, so "7" becomes "007" and
            // names up to 999 compare in numeric order as strings. A non-numeric uniqueName makes
            // Int32.Parse throw.
            string newName = string.Format(
                "{0:000}",
                Int32.Parse(talent.TalentSL.uniqueName));
            iconGo.name = newName;
            icon = iconGo.GetComponentInChildren<TalentItemController>();
            // The controller sits on a child object, so the parent's transform is the one moved
            // into the grid, reset to unit scale and pushed to z -11.
            icon.transform.parent.transform.parent = grid.transform;
            icon.transform.parent.transform.localScale = new Vector3(1, 1, 1);
            icon.transform.parent.transform.localPosition = new Vector3(0, 0, -11);
            icon.objectName = iconGo.name;
            _talentIconsList.Add(icon);
            icon.Talent = talent;
            // Locked talents are shown disabled; any other status leaves the icon enabled.
            icon.IsDisabled = talent.Status == TalentState.Lock;
            icon.icon.MakePixelPerfect();
        }
        grid.Reposition();
        // When no talent is active yet, the scan picks the icon with the smallest levelInColumn +
        // positionInLine, and the earlier icon wins ties. For example, sums 3, 2 and 2 select the
        // second icon.
        if (_talentIconsList.Count > 0 && _activeTalent == null)
        {
            var topTalent = _talentIconsList[0];
            for (int i = 1; i < _talentIconsList.Count; i++)
            {
                if (topTalent.Talent.TalentSL.levelInColumn + topTalent.Talent.TalentSL.positionInLine >
                    _talentIconsList[i].Talent.TalentSL.levelInColumn + _talentIconsList[i].Talent.TalentSL.positionInLine)
                {
                    topTalent = _talentIconsList[i];
                }
            }
        }
    }

    public void RefreshIcons(Talent talent)
    {
    }

    /// <summary>
    /// Only activation is forwarded; an icon turning inactive leaves ActiveTalent unchanged.
    /// </summary>
    void Icon_ActiveChanged(object sender, EventArgs e)
    {
        TalentItemController currentIcon = sender as TalentItemController;
        if (currentIcon.IsActivated)
        {
            ActiveTalent = currentIcon.Talent;
        }
    }

    public void UpdateIcons()
    {
        foreach (TalentItemController icon in _talentIconsList)
        {
            icon.UpdateView();
        }
    }
}
