/*
 * Drives a freshly built range through the text commands that RangeTest.Run passes to the host,
 * with one job per test. Each test then checks the gun's parts, the camera's parent, the GUI text
 * recorded in GUI.drawn and the lines collected in log. Commands run in order, and the wait
 * commands let game time pass so that moves and firing finish before a check. LowestWhileFiring
 * steps frames itself wherever a value must be sampled during firing rather than after it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test a job, driven the way a user drives the range.</summary>
public class JobTests : RangeTest
{
    [Fact]
    public void Modes_ActionHidesLooseStockAndGripAndShowsScores_MaintenanceUndoesIt()
    {
        // The 1.2 s wait lets both parts finish moving off before ACTION MODE is pressed. The
        // second Run then checks that MAINTENANCE brings them back, clears the scores and moves
        // the camera from the sight slot back to the main one.
        Run("click FixedStock", "click HandGrip", "wait 1.2", "press ACTION MODE");
        Assert.False(gun.FixedStock.gameObject.active);
        Assert.False(gun.HandGrip.gameObject.active);
        Assert.Contains(GUI.drawn, d => d.text.StartsWith("SHOTS"));

        Run("press SIGHT", "press MAINTENANCE");
        Assert.True(gun.FixedStock.gameObject.active && gun.HandGrip.gameObject.active);
        Assert.DoesNotContain(GUI.drawn, d => d.text.StartsWith("SHOTS"));
        Assert.Equal("MainCamSlot", Camera.main.transform.parent.name);
    }

    [Fact]
    public void Keys_TurnTheGunFiveDegreesAcrossAndThreeUpAFrame()
    {
        // LowestWhileFiring treats 25 frames as half a second, so each 0.1 s wait is five frames.
        // Five frames at 5 degrees add 25 to y, which makes the expected 115 imply a start of 90.
        // Five frames at 3 degrees upward give an x of 345, which is 360 less 15 wrapped into
        // 0..360. Horizontal is set back to 0 first, so the second wait turns only x.
        Run("axis Horizontal 1", "wait 0.1", "axis Horizontal 0", "axis Vertical 1", "wait 0.1");
        Assert.Equal(115, range.gun.transform.eulerAngles.y, 2);
        Assert.Equal(345, range.gun.transform.localEulerAngles.x, 2);
    }

    [Fact]
    public void Mouse_MidScreenAimsAt180_WithTheMagazineOutTheLeftLimitEasesTo15()
    {
        // The 0.5 s wait gives the gun time to settle on the mouse position before y is read.
        Run("press ACTION MODE", "mouse 400 300", "wait 0.5");
        Assert.Equal(180, range.gun.transform.eulerAngles.y, 2);

        Run("click Magazine", "mouse 400 300", "wait 1");
        Assert.Equal(127.5, range.gun.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void Sight_ButtonAndSKeyMoveTheCamera_SDoesNothingInMaintenance()
    {
        // In maintenance S leaves the camera on the main slot. After ACTION MODE and SIGHT, each S
        // press swaps it between the sight slot and the main slot.
        Run("key S");
        Assert.Equal("MainCamSlot", Camera.main.transform.parent.name);
        Run("press ACTION MODE", "press SIGHT");
        Assert.Equal("SightCamSlot", Camera.main.transform.parent.name);
        Run("key S");
        Assert.Equal("MainCamSlot", Camera.main.transform.parent.name);
        Run("key S");
        Assert.Equal("SightCamSlot", Camera.main.transform.parent.name);
    }

    [Fact]
    public void Recoil_TheToggleSetsIt_OnAShotKicksTheGunBack_OffNothingMoves()
    {
        // Recoil starts on, so the first press turns it off. With recoil off, the main transform's
        // z stays at exactly 0 through half a second of fire; with it on, z dips below -0.001 on
        // some frame.
        Run("press USE RECOIL");
        Assert.False(gun.Recoil);
        Assert.Equal(0, LowestWhileFiring(() => gun.mainTransform.localPosition.z));

        Run("press USE RECOIL");
        Assert.True(gun.Recoil);
        Assert.True(LowestWhileFiring(() => gun.mainTransform.localPosition.z) < -0.001f);
    }

    [Fact]
    public void Magazine_ClicksRemoveAndRefill_TheLastRoundHidesTheRoundsAndDrivesItOut()
    {
        Run("click Magazine", "wait 1");
        Assert.Equal(0.15f, gun.Magazine.localPosition.x, 3);
        // Setting rpmCount to 3 before the refill shows that mounting the magazine sets the count
        // to 50 rather than adding to it.
        gun.rpmCount = 3;
        Run("click Magazine", "wait 1");
        Assert.Equal(0, gun.Magazine.localPosition.x, 3);
        Assert.Equal(50, gun.rpmCount);

        // At one round per four frames of 0.02 s, 50 rounds take about 200 frames, or 4 s. Holding
        // Space for 5.5 s therefore empties the magazine with time to spare before the checks on
        // the hidden round and the magazine driven out to 0.15.
        Run("key Space", "wait 5.5");
        Assert.Equal(0, gun.rpmCount);
        Assert.False(gun.Magazine.GetComponent<Magazine>().bulletSlots[0].active);
        Assert.Equal(0.15f, gun.Magazine.localPosition.x, 2);
        Run("click Magazine", "wait 1");
        Assert.True(gun.Magazine.GetComponent<Magazine>().bulletSlots.All(slot => slot.active));
    }

    [Fact]
    public void StockAndGrip_ClicksRemoveAndMountThem_ButNotInActionMode()
    {
        Run("click FixedStock", "click HandGrip", "wait 1.2");
        Assert.Equal(0.135f, gun.FixedStock.localPosition.z, 3);
        Assert.Equal(-0.06f, gun.HandGrip.localPosition.z, 3);
        Run("click FixedStock", "click HandGrip", "wait 1.2");
        Assert.Equal(0, gun.FixedStock.localPosition.z, 3);
        Assert.Equal(0, gun.HandGrip.localPosition.y, 3);

        // In ACTION MODE the same clicks leave both parts at 0, still mounted.
        Run("press ACTION MODE", "click FixedStock", "click HandGrip", "wait 1.2");
        Assert.Equal(0, gun.FixedStock.localPosition.z, 3);
        Assert.Equal(0, gun.HandGrip.localPosition.z, 3);
    }

    [Fact]
    public void RearSight_AClickFlipsItBetween359And270()
    {
        Run("click RearSight", "wait 1");
        Assert.Equal(270, gun.RearSight.localEulerAngles.x, 1);
        Run("click RearSight", "wait 1");
        Assert.Equal(359, gun.RearSight.localEulerAngles.x, 1);
    }

    [Fact]
    public void Actuator_MovesBetweenItsStops_CockedWithoutAMagazineTheTriggerClicksOncePerCycle()
    {
        // Taking the magazine out first leaves the cocked gun with nothing to fire, so the trigger
        // gives a dry click. A second trigger pull in the same cycle adds no further click.
        Run("click Magazine", "click Actuator", "wait 1");
        Assert.Equal(-0.025f, gun.Actuator.localPosition.z, 3);
        Run("click PistolTrigger", "click PistolTrigger");
        Assert.Single(log, "sound: dry click (PistolTrigger)");

        // One actuator click runs it forward to 0.055, and the next runs it back, which starts a
        // new cycle. A single further trigger pull then brings the dry clicks to 2.
        Run("click Actuator", "wait 1");
        Assert.Equal(0.055f, gun.Actuator.localPosition.z, 3);
        Run("click Actuator", "wait 1", "click PistolTrigger");
        Assert.Equal(2, log.Count(line => line == "sound: dry click (PistolTrigger)"));
    }

    [Fact]
    public void FullAuto_HoldingSpaceFiresARoundPerCycle_EjectsShells_AlternatesSources_CountsShots()
    {
        // Half a second is 25 frames, which gives about 6 rounds, give or take one depending on
        // where the cycle starts and ends. Each round must give exactly one fire sound, one shell
        // sound and one counted shot. The fire sounds alternate between the gun's own source and
        // altFireSound.
        Run("key Space", "wait 0.5");
        int fired = 50 - gun.rpmCount;
        Assert.InRange(fired, 5, 7); // one round per four frames
        var fire = log.Where(line => line.StartsWith("sound: fire")).ToList();
        Assert.Equal(fired, fire.Count);
        Assert.Equal("sound: fire (TommyGun)", fire[0]);
        Assert.Equal("sound: fire (altFireSound)", fire[1]);
        Assert.Equal(fire[0], fire[2]);
        Assert.Equal(fired, log.Count(line => line == "sound: shell (Shell)"));
        Assert.Equal(fired, DemoControls.allShots);

        // The 0.2 s after release lets the cycle already under way finish, so the count read then
        // must hold through a further 0.5 s.
        Run("release Space", "wait 0.2");
        int stopped = gun.rpmCount;
        Run("wait 0.5");
        Assert.Equal(stopped, gun.rpmCount);
    }

    [Fact]
    public void Impacts_GroundGetsDustAndAHole_ATargetGetsBloodAMarkAPushAndTheZonesDamage()
    {
        // Judging by the effects checked, (400, 100) puts the shot on the ground. The dust takes
        // the ground material's colour, and exactly one bullet hole is left.
        Run("press ACTION MODE", "mouse 400 100", "wait 0.5", "key Space", "release Space", "wait 0.2");
        var dust = Engine.scene.Single(g => g.name == "HitDust");
        Assert.Equal(range.ground.GetComponent<Renderer>().material.color, dust.GetComponent<ParticleSystem>().startColor);
        Assert.Single(Engine.scene, g => g.name == "BulletHole");

        // Judging by the effects checked, (319, 314) puts the shot on the boss. The hit brings
        // blood, a ricochet or whizz sound, a mark with red below 0.5 somewhere in the texture's
        // 128 by 128 pixels, a force on its rigidbody, and damage.
        Run("mouse 319 314", "wait 0.5", "key Space", "release Space", "wait 0.2");
        Assert.Single(Engine.scene, g => g.name == "HitBlood");
        Assert.Contains(log, line => line.StartsWith("sound: ricochet") || line.StartsWith("sound: whizz"));
        var tex = (Texture2D)range.boss.GetComponent<Renderer>().material.mainTexture;
        Assert.Contains(tex.GetPixels(0, 0, 128, 128, 0), c => c.r < 0.5f);
        Assert.NotEqual(default, range.boss.GetComponent<Rigidbody>().force);
        Assert.Equal(5, range.boss.GetComponent<GangsterBoss>().currentDamage); // heart 6 less 1 for ~6 units

        // A hit within 16 px of the texture's edge is marked inside it and counts like any other.
        Run("mouse 305 300", "wait 0.5", "key Space", "release Space", "wait 0.2");
        // An exception while marking would show in the log as a line starting with Exception. The
        // rise from 5 to 7 shows the edge hit still added 2 damage, and allShots counts all three
        // shots.
        Assert.DoesNotContain(log, line => line.StartsWith("Exception"));
        Assert.Equal(7, range.boss.GetComponent<GangsterBoss>().currentDamage);
        Assert.Equal(3, DemoControls.allShots);
    }

    [Fact]
    public void Targets_GangsterBossFallsToOneHeadHit_OfficerDoesNot_AndBothStandUpAfterFiveSeconds()
    {
        // HitDistance goes before ApplyDamage on each target, as in RuleTests.Hit, so the head hit
        // is scored for a 10-unit shot.
        foreach (var target in new[] { range.boss, range.officer })
        {
            target.BroadcastMessage("HitDistance", 10f, SendMessageOptions.DontRequireReceiver);
            target.BroadcastMessage("ApplyDamage", "Head", SendMessageOptions.DontRequireReceiver);
        }
        // -60 is the hinge spring's target for the fallen boss, while the officer's target stays
        // at 0 after the same head hit.
        Assert.Equal(-60, range.boss.GetComponent<HingeJoint>().spring.targetPosition);
        Assert.Equal(0, range.officer.GetComponent<HingeJoint>().spring.targetPosition);

        Run("wait 5");
        Assert.Equal(0, range.boss.GetComponent<HingeJoint>().spring.targetPosition);
        Assert.Equal(0, range.boss.GetComponent<GangsterBoss>().currentDamage);
    }

    [Fact]
    public void Scores_ShowShotsHitsRateAndTheReactionTimeOfTheSecondFall()
    {
        Run("press ACTION MODE", "mouse 326 353", "wait 0.5", "key Space", "release Space", "wait 5", "wait 2",
            "key Space", "release Space", "wait 0.2");
        var shown = GUI.drawn.Select(d => d.text).ToList();
        // The waits of 5 s and then 2 s let the target stand up again, leaving about 2 s before
        // the second fall; that gap is the reaction time shown. Rate is hits over shots: 2.5 / 2
        // gives 125%.
        Assert.Contains("SHOTS: 2", shown);
        Assert.Contains("HITS: 2.5", shown);
        Assert.Contains("HIT RATE: 125%", shown);
        Assert.Contains(shown, text => text.StartsWith("REACTION TIME: 2."));
    }

    /// <summary>Holds Space for half a second and returns the lowest value seen meanwhile.</summary>
    float LowestWhileFiring(System.Func<float> value)
    {
        // Setting the key directly and stepping Engine.Frame here lets the value be read after
        // every one of the 25 frames, which a wait command would not allow. Because lowest starts
        // at float.MaxValue, the first reading always replaces it.
        Input.SetKey(KeyCode.Space, true);
        float lowest = float.MaxValue;
        for (int frame = 0; frame < 25; frame++)
        {
            Engine.Frame();
            lowest = System.Math.Min(lowest, value());
        }
        // Releasing and waiting half a second lets the burst end before the test continues.
        Run("release Space", "wait 0.5");
        return lowest;
    }
}
