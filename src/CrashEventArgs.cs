/*
 * Carries the snapshot taken at the moment a yeti crashes to CrashEvent subscribers.
 */
using System;
using FennoRo.GamePlay;

public class CrashEventArgs : EventArgs
{
    public ObjectSnapshot CrashSnapshot { get; private set; }

    public CrashEventArgs(ObjectSnapshot crashSnapshot)
    {
        CrashSnapshot = crashSnapshot;
    }
}
