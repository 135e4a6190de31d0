using UnityEngine;
using Xunit;

/// <summary>One test a job, driven the way a user drives the range.</summary>
public class JobTests : RangeTest
{
    [Fact]
    public void Targets_GangsterBossFallsToOneHeadHit_OfficerDoesNot_AndBothStandUpAfterFiveSeconds()
    {
        foreach (var target in new[] { range.boss, range.officer })
        {
            target.BroadcastMessage("HitDistance", 10f, SendMessageOptions.DontRequireReceiver);
            target.BroadcastMessage("ApplyDamage", "Head", SendMessageOptions.DontRequireReceiver);
        }
        Assert.Equal(-60, range.boss.GetComponent<HingeJoint>().spring.targetPosition);
        Assert.Equal(0, range.officer.GetComponent<HingeJoint>().spring.targetPosition);

        Run("wait 5");
        Assert.Equal(0, range.boss.GetComponent<HingeJoint>().spring.targetPosition);
        Assert.Equal(0, range.boss.GetComponent<GangsterBoss>().currentDamage);
    }
}
