namespace com.fenbenix.td.model
{
  /// <summary>
  /// Values of Talent.Status: Unlock is newly unlocked, Opened has been shown or bought.
  /// </summary>
  public static class TalentState
  {
    public const int Lock = 0;
    public const int Unlock = 1;
    public const int Opened = 2;
  }
}
