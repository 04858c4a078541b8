/*
 * Event arguments carrying a level key and a hard flag.
 */
using System;

public class ScoreControllerActivatedEventArgs : EventArgs
{
    public string LevelKey;
    public bool IsHard;
}
