/*
 * Game-flow states numbered from zero in declaration order; None is 0, so a default-initialized
 * value means no state.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
    public enum GameStates
    {
        None,
        SelectingLevel,
        Loading,
        Loaded,
        Initializing,
        Initialized,
        Ready,
        Start,
        Pause,
        Stop,
        Reset,
        GameOver,
        Lose,
        Win,
        Play,
        Resume,
        Exit,
        StageOver,
        NewStage,
        Debug,
        GameModeNegotiation
    }
}
