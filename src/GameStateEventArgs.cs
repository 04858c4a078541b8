/*
 * Event arguments for game-state and gameplay-state changes, carrying the next state and a delay.
 * The one-argument gameplay constructor sets only the previous state and leaves the other fields
 * at their defaults.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class GameStateEventArgs : EventArgs
{
    public GameStates nextState;
    public float delayToNextState;

    public GameStateEventArgs(GameStates next, float delay)
    {
        nextState = next;
        delayToNextState = delay;
    }
}
public class GamePlayStateEventArgs : EventArgs
{
    public GamePlayStates nextState;
    public GamePlayStates prevState;
    public float delayToNextState;

    public GamePlayStateEventArgs(GamePlayStates next, float delay)
    {
        nextState = next;
        delayToNextState = delay;
    }

    public GamePlayStateEventArgs ( GamePlayStates prev )
    {
        prevState = prev;
    }
}
