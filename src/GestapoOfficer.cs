/*
 * Runs a hinged shooting target with the same damage, knock-down and five-second reset cycle as
 * GangsterBoss, except that head damage scales with damageLimit instead of exceeding it.
 * HitDistance stores a distance penalty used by later ApplyDamage calls. A kill starts Finished,
 * which reports the timer to the GUI object once reporting is armed, then restores texture, spring
 * and damage. ResetTarget stops the timer and disarms reporting.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class GestapoOfficer : MonoBehaviour
{
    public int currentDamage;
    public int damageLimit = 10;
    private int damageEffect;
    private bool killed = false;

    private HingeJoint HJoint;

    private Texture2D originalTexture;

    private float timer;
    private bool timerActive;
    private bool initalized;

    public virtual void Start()
    {
        originalTexture = GetComponent<Renderer>().material.mainTexture as Texture2D;
        var programTexture = Instantiate(GetComponent<Renderer>().material.mainTexture) as Texture2D;
        GetComponent<Renderer>().material.mainTexture = programTexture;

        HJoint = transform.GetComponent("HingeJoint") as HingeJoint;
    }
    public virtual void FixedUpdate()
    {
        if(timerActive) timer += Time.deltaTime;
    }
    public virtual void HitDistance(float distance)
    {
        damageEffect = (int) (distance / 4);
    }
    public virtual void ApplyDamage(string hit)
    {
        int dmg;
        // With the default limit of 10 this is 6.67; at distance 10 the penalty is 2 and a head
        // hit deals (int)4.67 = 4, so one head shot no longer kills.
        var extraHeadDamage = damageLimit / 1.5f;

        if(hit == "Head")
        {
            dmg = (int) (extraHeadDamage - damageEffect);
            if(DemoControls.allHits < DemoControls.allShots) DemoControls.allHits += 2.5f;
        }
        else if(hit == "Heart")
        {
            if(DemoControls.allHits < DemoControls.allShots) DemoControls.allHits += 1.5f;
            dmg = 6 - damageEffect;
        }
        else
        {
            DemoControls.allHits += 0.5f;
            dmg = 3 - damageEffect;
        }

        // Clamped so distant hits never lower the total, e.g. a heart hit at distance 40 gives 6 -
        // 10 = -4, which becomes 0.
        if(dmg < 0) dmg = 0;

        currentDamage += dmg;

        if(currentDamage >= damageLimit && killed == false)
        {
            killed = true;

            var spring = HJoint.spring;
            spring.damper = 0.5f;
            spring.targetPosition = -60;
            HJoint.spring = spring;

            StartCoroutine(Finished());
        }
    }
    public virtual IEnumerator Finished()
    {
        print("TIME: " + timer);
        // The reported reaction time is capped at 9 seconds; the print above shows the uncapped
        // value.
        if(timer > 9) timer = 9;

        if(initalized)
        {
            GameObject DC = GameObject.Find("/GUI");
            DC.BroadcastMessage("DisplayReactionSpeed",timer,SendMessageOptions.DontRequireReceiver);
        }
        initalized = true;

        yield return new WaitForSeconds(5);
        
        // The marked copy is destroyed before a fresh one replaces it.
        Destroy(GetComponent<Renderer>().material.mainTexture);
        GetComponent<Renderer>().material.mainTexture = originalTexture;
        // The new working copy is cloned from the stored original, not from the texture just
        // destroyed.
        var programTexture = Instantiate(GetComponent<Renderer>().material.mainTexture) as Texture2D;
        GetComponent<Renderer>().material.mainTexture = programTexture;
        currentDamage = 0;
        killed = false;


        var spring = HJoint.spring;
        spring.damper = 0.1f;
        spring.targetPosition = 0;
        HJoint.spring = spring;

        timer = 0;
        timerActive = true;
    }
    public virtual void ResetTarget()
    {
        timerActive = false;
        timer = 0;
        initalized = false;
    }
}
