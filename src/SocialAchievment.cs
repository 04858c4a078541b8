/*
 * Plain data record for one achievement as a social platform reports it.
 */
using System;

public class SocialAchievment
{
    public string Id;
    public string Name;
    public string Description;
    public bool Completed;
    public DateTime LastReportedDate;
    public float Progress;
}
