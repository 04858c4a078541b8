namespace com.fenbenix.td.core
{
    public enum LootStates
    {
        /// <summary>
        /// The states follow the order of the loot screen: mix, then open, then up to three
        /// purchases.
        /// </summary>
        BeforeMix,
        Mix,
        AfterMix,
        Opened,
        Bought1,
        Bought2,
        Bought3,
        /// <summary>
        /// Every pick is made; State++ reaches it after Bought3.
        /// </summary>
        OpenedCheckAlert
    }
}
