/*
 * Event data for trick sequence events. SequenceTricks is the sender's own list, not a copy, so it
 * changes as the sequence grows and is emptied once the sequence ends.
 */
using System;
using System.Collections.Generic;
using RalviTra.Library.Localization;

namespace FennoRo.GamePlay
{
    public class TrickInfoEventArgs : EventArgs
    {
        public List<TrickInfo> SequenceTricks = new List<TrickInfo>();

        public TrickInfoEventArgs(Trick trick, bool success, List<TrickInfo> sequenceTricks)
        {
            Trick = trick;
            Success = success;
            SequenceTricks = sequenceTricks;
        }

        public Trick Trick { get; private set; }

        public bool Success { get; private set; }
    }
}
