using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets a new range, driven through the example host, with the log kept.</summary>
public abstract class RangeTest
{
    protected readonly Host host = new Host(Range.Build());
    protected readonly List<string> log = new List<string>();

    protected RangeTest() => Engine.log = log.Add;

    protected Range range => host.range;
    protected TommyGun_action gun => host.range.action;

    protected void Run(params string[] commands)
    {
        foreach (var command in commands) host.Execute(command);
    }
}
