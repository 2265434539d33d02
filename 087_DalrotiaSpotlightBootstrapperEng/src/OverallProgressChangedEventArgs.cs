/*
 * Carries an integer overall progress value as event data.
 */
using System;
using System.Collections.Generic;
namespace Dalrotia.Spotlight.Bootstrapper.Engine;

public class OverallProgressChangedEventArgs(int progress) : EventArgs
{
    public int Progress { get; } = progress;
}
