/*
 * Two event payloads that each pair an old and a new value: one for a change of power-up, one for
 * a change of the level manager's state. Only the constructors set the values.
 */
using System;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class PowerUpChangedEventArgs : EventArgs
{
    public PowerUpChangedEventArgs(PowerUp oldPower, PowerUp newPower)
    {
        OldPower = oldPower;
        NewPower = newPower;
    }

    public PowerUp OldPower { get; private set; }

    public PowerUp NewPower { get; private set; }
}

public class LevelStateChangedEventArgs : EventArgs
{
    public LevelStateChangedEventArgs(LevelManager.State oldState, LevelManager.State newState)
    {
        OldState = oldState;
        NewState = newState;
    }

    public LevelManager.State OldState { get; private set; }

    public LevelManager.State NewState { get; private set; }
}
