/*
 * Empty event arguments that UserLevelItem passes when its level entry is pressed; they carry no
 * data.
 */
using System;

public class LevelPressedEventArgs : EventArgs
{
}
