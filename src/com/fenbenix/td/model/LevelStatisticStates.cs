namespace com.fenbenix.td.model
{
  /// <summary>
  /// Values of LevelStatistic.Status: a New level is revealed on the map, Opened is shown (and
  /// beaten once it has wins), Done has played its animations.
  /// </summary>
  public static class LevelStatisticStates
  {
    public const int Locked = 0;
    public const int New = 1;
    public const int Opened = 2;
    public const int Done = 3;
  }
}
