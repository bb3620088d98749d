using System;
using System.Collections.Generic;

public enum TimerSection
{
    challengeTime
}

/// <summary>
/// Notes when each timed section of the app started.
/// </summary>
public class AppTimer
{
    public static readonly AppTimer Instance = new AppTimer();

    readonly Dictionary<TimerSection, DateTime> sectionStarts = new Dictionary<TimerSection, DateTime>();

    public void Start(TimerSection section)
    {
        sectionStarts[section] = DateTime.UtcNow;
    }
}
