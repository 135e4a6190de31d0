/*
 * Checks the scoring and damage rules directly, mostly by broadcasting HitDistance and then
 * ApplyDamage to a target through Hit instead of firing. It also checks that the host logs unknown
 * input and carries on.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : RangeTest
{
    /// <summary>
    /// HitDistance goes first so that the distance is already set when ApplyDamage arrives.
    /// </summary>
    void Hit(GameObject target, float distance, string zone)
    {
        target.BroadcastMessage("HitDistance", distance, SendMessageOptions.DontRequireReceiver);
        target.BroadcastMessage("ApplyDamage", zone, SendMessageOptions.DontRequireReceiver);
    }

    [Fact]
    public void Damage_IsTheZonesLessAPointPer4Units_NeverBelowZero_AndATargetFallsOnce()
    {
        // With the heart worth 6, a 10-unit heart hit gives 4. A 40-unit heart hit adds nothing,
        // since 40 units would take 10 points from 6 and the loss stops at 0.
        var boss = range.boss.GetComponent<GangsterBoss>();
        Hit(range.boss, 10, "Heart");
        Assert.Equal(4, boss.currentDamage);
        Hit(range.boss, 10, "Body");
        Assert.Equal(5, boss.currentDamage);
        Hit(range.boss, 40, "Heart");
        Assert.Equal(5, boss.currentDamage);
        Hit(range.officer, 10, "Head");
        Assert.Equal(4, range.officer.GetComponent<GestapoOfficer>().currentDamage);

        // Two point-blank head hits give a single TIME line, because the boss falls only once.
        Hit(range.boss, 0, "Head");
        Hit(range.boss, 0, "Head");
        Assert.Single(log, line => line.StartsWith("TIME:"));
    }

    [Fact]
    public void Hits_HeadAndHeartCountOnlyBelowTheShots_OtherHitsAlwaysCount()
    {
        // With allShots at 0, the head hit adds nothing, while the body hit adds 0.5. Once
        // allShots is set to 1, the heart hits count as well, bringing the total to 2.
        Hit(range.officer, 10, "Head");
        Assert.Equal(0, DemoControls.allHits);
        Hit(range.officer, 10, "Body");
        Assert.Equal(0.5f, DemoControls.allHits);
        DemoControls.allShots = 1;
        Hit(range.boss, 10, "Heart");
        Hit(range.boss, 10, "Heart");
        Assert.Equal(2, DemoControls.allHits);
    }

    [Fact]
    public void ReactionTime_ReportedFromTheSecondFall_CappedAt9_StartsOverOnAModeChange()
    {
        var scores = range.gui.GetComponent<DemoControls>();
        // The first fall reports no reaction time. The second comes more than 9 s after the target
        // stood again and is capped at 9. After the mode change the next fall counts as a first
        // fall again, so the value stays 9.
        Hit(range.boss, 0, "Head");
        Run("wait 5");
        Assert.Equal(0, scores.reactionSpeed);
        Run("wait 12");
        Hit(range.boss, 0, "Head");
        Assert.Equal(9, scores.reactionSpeed);

        Run("press ACTION MODE", "wait 6");
        Hit(range.boss, 0, "Head");
        Assert.Equal(9, scores.reactionSpeed);
    }

    [Fact]
    public void BoxMagazine_SlidesAlongY()
    {
        gun.DrumMagazine = false;
        Run("click Magazine", "wait 1");
        Assert.Equal(-0.08f, gun.Magazine.localPosition.y, 3);
        Assert.False(gun.magazineIsMounted);
        Run("click Magazine", "wait 1");
        Assert.Equal(0, gun.Magazine.localPosition.y, 3);
        Assert.True(gun.magazineIsMounted);
    }

    [Fact]
    public void ADrumRunDryInSightModePutsTheCameraBack()
    {
        Run("press ACTION MODE", "press SIGHT");
        // Two rounds run out within the half second of fire, and the empty magazine returns the
        // camera to MainCamSlot.
        gun.rpmCount = 2;
        Run("key Space", "wait 0.5");
        Assert.Equal("MainCamSlot", Camera.main.transform.parent.name);
    }

    [Fact]
    public void Host_SaysSoOfAnUnknownCommandOrName_AndGoesOn()
    {
        // Each bad command logs one line, in order, and the host still goes on to run look, which
        // logs where the camera is.
        Run("fly", "click Nothing", "key Q", "press NOTHING", "look");
        Assert.Equal(new[] { "unknown command: fly", "no Nothing is shown", "no key Q", "no button or toggle reads NOTHING" },
            log.Take(4));
        Assert.Contains("camera on MainCamSlot", log);
    }
}
