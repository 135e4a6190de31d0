/*
 * Drives an interactive gun model: mouse clicks on its parts in Update start coroutines that pick
 * a target value, reset a progress counter and raise a flag for a fixed time, and FixedUpdate then
 * lerps that part toward the target while the flag is up. FixedUpdate also recomputes the mounted
 * and loaded booleans from part positions every physics step, so those fields follow the geometry
 * rather than the actions. In full-auto, FixedUpdate moves the actuator back and forth between its
 * two stops, counting down rpmCount and calling exitShell for each round. exitShell ejects a
 * shell, spawns hit effects at the point Update's raycast cached, and stamps a bullet hole into a
 * shooting target's texture.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class TommyGun_action : MonoBehaviour
{
    public string GunName;
    public string GunTitle;

    /// <summary>
    /// Chooses the magazine axis: a drum slides along local x (mounted while x &lt; 0.01, removed
    /// target 0.15), otherwise the magazine moves along y (mounted while y &gt; -0.01, removed
    /// target -0.08).
    /// </summary>
    public bool DrumMagazine = true;
    /// <summary>
    /// Copied into rpmCount at Start and every time MagazineMounting seats the magazine.
    /// </summary>
    public int MagazineRounds = 50;

    public bool Recoil = true;
    /// <summary>
    /// When false, Start runs SightMounting once, which toggles the sight from whatever angle it
    /// starts at.
    /// </summary>
    public bool RearSightIsUp = true;

    public Transform Actuator;
    public Transform Magazine;

    public Transform FixedStock;
    public Transform HandGrip;
    public Transform RearSight;
    public Transform PistolTrigger;
    public Rigidbody Shell;
    public Transform bulletPoint;
    public Transform bulletExit;
    /// <summary>
    /// Alternates each shot between this object's AudioSource and altFireSoundObject's, so the next
    /// shot's Play does not restart the sound still playing from the previous one.
    /// </summary>
    private bool fireOddEven;

    public Transform altFireSoundObject;
    public Transform ricochetObject;
    public Transform parentTransform;
    public Transform mainTransform;

    public AudioClip[] mountingAudio;
    public AudioClip[] actuatorAudio;
    public AudioClip[] triggerAndKnobsAudio;
    public AudioClip[] bulletAndShellAudio;
    public AudioClip[] ricochetsAudio;

    // Current gun state
    public bool actuatorIsLoaded;
    /// <summary>
    /// These are overwritten every FixedUpdate from part positions, so values set elsewhere last at
    /// most one physics step.
    /// </summary>
    public bool magazineIsMounted;
    public bool fixedstockIsMounted;
    public bool handgripIsMounted;

    // Action Process
    private bool mountMagazine;
    /// <summary>
    /// Each P field is a Lerp factor that is reset to 0 when a move starts and then grows every
    /// step. Because every Lerp starts from the part's current position, each step closes fraction
    /// P of the remaining gap, and the part sits exactly on target once P reaches 1.
    /// </summary>
    private float P1;
    private float targetPos1;

    private bool mountFixedStock;
    private float P2;
    private float targetPos2;

    /// <summary>
    /// The hand grip moves in two stages, z toward targetPos3 and y toward targetPos3B, and both
    /// stages share P3.
    /// </summary>
    private bool mountHandGripZ;
    private bool mountHandGripY;
    private float P3;
    private float targetPos3;
    private float targetPos3B;

    private bool mountSight;
    private float P4;
    private float targetRotation;

    private bool loadActuator;
    /// <summary>
    /// P5 drives both the manual actuator move and the full-auto cycle. P6 drives recoil and is
    /// reset to 0 on each shot.
    /// </summary>
    private float P5;
    private float targetPos4;
    private float P6;
    private float targetPos5;

    private bool triggerPulled;
    private float P7;
    private float targetRotation2;

    /// <summary>
    /// Set when the dry-fire click plays so it sounds only once. Cleared when the actuator is sent
    /// forward, either by ActuatorLoading or by ResetActuator after full-auto.
    /// </summary>
    private bool triggered;
    /// <summary>
    /// Rounds left in the magazine; FixedUpdate subtracts one per shot and refills happen in
    /// MagazineMounting.
    /// </summary>
    public int rpmCount = 0;

    private RaycastHit hitBullet;
    private GameObject hitTarget;
    /// <summary>
    /// A zero vector here tells exitShell that the last aim raycast hit nothing.
    /// </summary>
    private Vector3 hitPoint;
    private Vector3 hitPointNormal;
    private float distanceToTarget;
    public Texture2D bulletHoleTex;
    /// <summary>
    /// myTexture is the bullet-hole stamp, pixels is its colour data cached at Start, and
    /// lastPixels holds the target texels under the stamp on the latest hit.
    /// </summary>
    private Texture2D myTexture;
    private Color[] pixels;
    private Color[] lastPixels;

    public GameObject bulletHoleGround;
    public GameObject hitDust;
    public GameObject hitBlood;

    public ParticleSystem gunSmoke;
    public ParticleSystem barrelSmoke;
    public ParticleSystem barrelSpark;

    public LayerMask bullet_layerMask;
    public LayerMask damage_layerMask;

    /// <summary>
    /// Name of the collider found by the damage-mask raycast, or empty when it hits nothing; sent
    /// with ApplyDamage.
    /// </summary>
    private string hitID;
    private float hitDistance;

    /// <summary>
    /// Set by a trigger press while the magazine is mounted and cleared by ResetActuator;
    /// FixedUpdate fires only while it is true.
    /// </summary>
    public bool ShootFullAuto;
    /// <summary>
    /// Only while true can the fixed stock and hand grip be clicked to move.
    /// </summary>
    public bool maintenanceMode = true;

    /// <summary>
    /// Toggles the actuator. From the forward stop (z &gt; 0.05, which FixedUpdate treats as
    /// unloaded) it pulls back to -0.025; from anywhere else it sends it forward to 0.055 and
    /// re-arms the dry click.
    /// </summary>
    public IEnumerator ActuatorLoading()
    {
        if (Actuator.localPosition.z > 0.05f)
        {
            targetPos4 = -0.025f;
            StartCoroutine(PlayAudio(Actuator, 0, actuatorAudio[1], 1));
        }
        else
        {
            targetPos4 = 0.055f;
            StartCoroutine(PlayAudio(Actuator, 0, actuatorAudio[0], 1));
            triggered = false;
        }
        P5 = 0;
        loadActuator = true;
        // FixedUpdate moves the actuator only while loadActuator is true, so the move ends
        // wherever it has reached after 0.5 s.
        yield return new WaitForSeconds(0.5f);
        loadActuator = false;
    }

    /// <summary>
    /// Runs on trigger release and on an empty magazine. It swings the trigger back, and after 0.1
    /// s, if full-auto was on, stops it and runs the actuator forward to 0.055 for 0.5 s.
    /// </summary>
    public IEnumerator ResetActuator()
    {
        P7 = 0;
        triggerPulled = false;
        yield return new WaitForSeconds(0.1f);
        if (ShootFullAuto == true)
        {
            ShootFullAuto = false;
            triggered = false;
            targetPos4 = 0.055f;
            P5 = 0;
            loadActuator = true;
            yield return new WaitForSeconds(0.5f);
            loadActuator = false;
        }
    }

    public void PullTrigger()
    {
        // && binds tighter than ||, so this reads: loaded AND (no magazine OR no rounds left). The
        // click only plays when the gun is cocked but has nothing to fire.
        if (actuatorIsLoaded == true && magazineIsMounted == false || actuatorIsLoaded == true && rpmCount <= 0)
        {
            if (triggered == false)
            {
                StartCoroutine(PlayAudio(PistolTrigger, 0, triggerAndKnobsAudio[0], 1));
                triggered = true;
            }
        }
        // The trigger animation restarts on every press, whether a click played or not.
        P7 = 0;
        triggerPulled = true;
    }

    /// <summary>
    /// localEulerAngles.x is read in 0..360. Below 355 (for example 270) the sight goes to 359;
    /// otherwise it goes to 270. FixedUpdate lerps the raw numbers, so the sight sweeps between 270
    /// and 359 without wrapping through 0.
    /// </summary>
    public IEnumerator SightMounting()
    {
        if (RearSight.localEulerAngles.x < 355)
        {
            targetRotation = 359;
        }
        else
        {
            targetRotation = 270;
        }
        P4 = 0;
        mountSight = true;
        yield return new WaitForSeconds(1);
        mountSight = false;
    }

    /// <summary>
    /// Toggles the magazine. Removing it moves the main camera under the object tagged MainCamSlot,
    /// which must exist, and zeroes the camera's local pose. Seating it broadcasts FillMagazine and
    /// refills rpmCount. FixedUpdate calls this when rpmCount hits 0 while the magazine is mounted,
    /// so that call always takes the removal branch.
    /// </summary>
    public IEnumerator MagazineMounting()
    {
        if (Magazine != null)
        {
            if (DrumMagazine == true)
            {
                // Same test FixedUpdate uses for magazineIsMounted, so a mounted drum is sent out
                // to 0.15.
                if (Magazine.localPosition.x < 0.01f)
                {
                    GameObject mainSlot = GameObject.FindWithTag("MainCamSlot");
                    Camera.main.transform.parent = mainSlot.transform;
                    Camera.main.transform.localPosition = new Vector3(0, 0, 0);
                    Camera.main.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    targetPos1 = 0.15f;
                    StartCoroutine(PlayAudio(Magazine, 0, mountingAudio[1], 1.4f));
                }
                else
                {
                    Magazine.BroadcastMessage("FillMagazine", 0, SendMessageOptions.DontRequireReceiver);
                    targetPos1 = 0;
                    rpmCount = MagazineRounds;
                    StartCoroutine(PlayAudio(Magazine, 0.16f, mountingAudio[0], 1.2f));
                }
            }
            else
            {
                // Box magazine mounted test, matching FixedUpdate; a mounted one drops to -0.08.
                if (Magazine.localPosition.y > -0.01f)
                {
                    GameObject mainSlot = GameObject.FindWithTag("MainCamSlot");
                    Camera.main.transform.parent = mainSlot.transform;
                    Camera.main.transform.localPosition = new Vector3(0, 0, 0);
                    Camera.main.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    targetPos1 = -0.08f;
                    StartCoroutine(PlayAudio(Magazine, 0, mountingAudio[1], 2));
                }
                else
                {
                    Magazine.BroadcastMessage("FillMagazine", 0, SendMessageOptions.DontRequireReceiver);
                    targetPos1 = 0;
                    rpmCount = MagazineRounds;
                    StartCoroutine(PlayAudio(Magazine, 0.16f, mountingAudio[0], 1.3f));
                }
            }
            // P1 is reset after either branch so the new move starts from a factor of 0.
            P1 = 0;
            mountMagazine = true;
            yield return new WaitForSeconds(1);
            mountMagazine = false;
        }
    }

    /// <summary>
    /// With mode false, the stock and grip are hidden only when they are detached, and mounted ones
    /// stay visible. With mode true, both are shown.
    /// </summary>
    public void ToggleModeParts(bool mode)
    {
        if (!mode)
        {
            if (!fixedstockIsMounted)
                FixedStock.gameObject.active = false;
            if (!handgripIsMounted)
                HandGrip.gameObject.active = false;
        }
        else
        {
            FixedStock.gameObject.active = true;
            HandGrip.gameObject.active = true;
        }
    }

    /// <summary>
    /// Moves the magazine to its removed position like MagazineMounting, but with no sound, no
    /// camera change and no refill.
    /// </summary>
    public IEnumerator MagazineForAction()
    {
        if (DrumMagazine == true)
        {
            targetPos1 = 0.15f;
        }
        else
        {
            targetPos1 = -0.08f;
        }
        P1 = 0;
        mountMagazine = true;
        yield return new WaitForSeconds(1);
        mountMagazine = false;
    }

    /// <summary>
    /// Stock mounted while z &lt; 0.01: it extends to 0.135, otherwise it retracts to 0 with the
    /// sound delayed 0.1 s.
    /// </summary>
    public IEnumerator FixedStockMounting()
    {
        if (FixedStock.localPosition.z < 0.01f)
        {
            targetPos2 = 0.135f;
            StartCoroutine(PlayAudio(FixedStock, 0, mountingAudio[1], 1.8f));
        }
        else
        {
            targetPos2 = 0;
            StartCoroutine(PlayAudio(FixedStock, 0.1f, mountingAudio[0], 1.8f));
        }
        P2 = 0;
        mountFixedStock = true;
        yield return new WaitForSeconds(1);
        mountFixedStock = false;
    }

    /// <summary>
    /// The grip moves in two phases. When lowered (y &lt; -0.01) it slides z to 0 and then raises y
    /// to 0. Otherwise it lowers y to -0.04 for 0.35 s and then slides z back to -0.06, retracing
    /// the same path. P3 is reset before each phase because both phases share it.
    /// </summary>
    public IEnumerator HandGripMounting()
    {
        if (HandGrip.localPosition.y < -0.01f)
        {
            P3 = 0;
            targetPos3 = 0;
            mountHandGripZ = true;
            yield return new WaitForSeconds(0.5f);
            mountHandGripZ = false;
            P3 = 0;
            targetPos3B = 0;
            mountHandGripY = true;
            yield return new WaitForSeconds(0.5f);
            mountHandGripY = false;
        }
        else
        {
            P3 = 0;
            targetPos3B = -0.04f;
            mountHandGripY = true;
            yield return new WaitForSeconds(0.35f);
            mountHandGripY = false;
            targetPos3 = -0.06f;
            P3 = 0;
            mountHandGripZ = true;
            yield return new WaitForSeconds(0.5f);
            mountHandGripZ = false;
        }
    }

    /// <summary>
    /// Uses the AudioSource on soundObject, assigns Clip unless it is null (a null clip replays the
    /// previous one), waits pause seconds, then sets the pitch and plays.
    /// </summary>
    public IEnumerator PlayAudio(Transform soundObject, float pause, AudioClip Clip, float Pitch)
    {
        if (soundObject.GetComponent<AudioSource>())
        {
            if (Clip)
                soundObject.GetComponent<AudioSource>().clip = Clip;
            yield return new WaitForSeconds(pause);
            soundObject.GetComponent<AudioSource>().pitch = Pitch;
            soundObject.GetComponent<AudioSource>().Play();
        }
        else
        {
            Debug.Log("Can't play audio: no Audio Source Component is attached to this object...");
        }
    }

    /// <summary>
    /// bulletHoleTex must be a readable texture, because GetPixels is called on it here.
    /// </summary>
    public void Start()
    {
        rpmCount = MagazineRounds;
        myTexture = bulletHoleTex;
        // The cached pixels come row by row from the bottom-left, the same order GetPixels gives
        // lastPixels in exitShell, so entry p of each array refers to the same stamp position.
        pixels = myTexture.GetPixels(0, 0, myTexture.width, myTexture.height, 0);

        if (!RearSightIsUp)
            StartCoroutine(SightMounting());
    }

    public void Update()
    {
        // The barrel's local -z axis is the firing direction for both raycasts and for the force
        // in exitShell.
        Vector3 forward = bulletExit.transform.TransformDirection(0, 0, -1);
        // Results are cached every frame for exitShell, which runs from FixedUpdate, so a shot
        // uses the most recent aim.
        if (Physics.Raycast(bulletExit.transform.position, forward, out hitBullet, 100, bullet_layerMask))
        {
            distanceToTarget = hitBullet.distance;
            hitPoint = hitBullet.point;
            hitPointNormal = hitBullet.normal;
            hitTarget = hitBullet.collider.gameObject;
            Debug.DrawLine(bulletExit.transform.position, hitBullet.point);
        }
        else
        {
            // Only hitPoint is cleared on a miss. hitTarget and the other fields keep their last
            // values, and exitShell checks hitPoint before using them.
            hitPoint = new Vector3(0, 0, 0);
        }

        RaycastHit damageHit = new RaycastHit();
        // A separate ray with the damage mask picks hitID, so it can name a different collider
        // than the one the bullet ray hit.
        if (Physics.Raycast(bulletExit.transform.position, forward, out damageHit, 100, damage_layerMask))
        {
            hitID = damageHit.collider.name;
        }
        else
        {
            hitID = string.Empty;
        }

        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            // Picks parts under the mouse within 10 units. The collider must belong to this gun's
            // hierarchy, and because it is compared directly with the part transforms below, it
            // must sit on the part's own transform.
            if (Physics.Raycast(ray, out hit, 10) && hit.collider.transform.IsChildOf(transform))
            {
                Transform Hit = hit.collider.transform;
                // Each action is guarded by its own flag, so clicking during a move does not
                // restart it.
                if (Hit == Magazine && mountMagazine == false)
                    StartCoroutine(MagazineMounting());
                if (maintenanceMode == true)
                {
                    if (Hit == FixedStock && mountFixedStock == false)
                        StartCoroutine(FixedStockMounting());
                    if (Hit == HandGrip && mountHandGripZ == false && mountHandGripY == false)
                        StartCoroutine(HandGripMounting());
                }
                if (Hit == RearSight && mountSight == false)
                    StartCoroutine(SightMounting());
                if (Hit == Actuator && loadActuator == false)
                    StartCoroutine(ActuatorLoading());
                if (Hit == PistolTrigger)
                {
                    // With a magazine in, pressing the trigger starts full-auto firing in
                    // FixedUpdate; PullTrigger handles the click and the animation.
                    if (magazineIsMounted == true)
                        ShootFullAuto = true;
                    PullTrigger();
                }
            }
        }
        // Full-auto stops only if the button is released over the trigger. Releasing elsewhere
        // leaves ShootFullAuto set.
        if (Input.GetMouseButtonUp(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit, 10) && hit.collider.transform.IsChildOf(transform))
            {
                Transform Hit = hit.collider.transform;
                if (Hit == PistolTrigger)
                    StartCoroutine(ResetActuator());
            }
        }
    }

    public void FixedUpdate()
    {
        // Each round is one actuator cycle. At the front it heads for -0.025, and once behind
        // -0.023 it fires and heads for 0.055. At the default 0.02 s step, P5 gains 0.72 per step,
        // so each stroke takes two steps, detection adds a step per stop, and a round fires every
        // 4 steps, about 0.08 s or 750 per minute.
        if (ShootFullAuto == true && magazineIsMounted == true && rpmCount > 0)
        {
            if (Actuator.localPosition.z > 0.05f)
            {
                P5 = 0;
                targetPos4 = -0.025f;
            }
            else if (Actuator.localPosition.z < -0.023f)
            {
                P5 = 0;
                P6 = 0;
                targetPos4 = 0.055f;
                // The round is counted before its effects, so rpmCount reaches 0 on the step that
                // fires the last one.
                --rpmCount;
                if (fireOddEven == false)
                {
                    fireOddEven = true;
                    GetComponent<AudioSource>().pitch = Random.Range(1.45f, 1.55f);
                    GetComponent<AudioSource>().volume = Random.Range(0.5f, 0.7f);
                    GetComponent<AudioSource>().Play();
                }
                else
                {
                    fireOddEven = false;
                    altFireSoundObject.GetComponent<AudioSource>().pitch = Random.Range(1.45f, 1.55f);
                    altFireSoundObject.GetComponent<AudioSource>().volume = Random.Range(0.5f, 0.7f);
                    altFireSoundObject.GetComponent<AudioSource>().Play();
                }
                StartCoroutine(exitShell());
            }
            P5 += 36 * Time.deltaTime;
            float actuatorZ = Mathf.Lerp(Actuator.localPosition.z, targetPos4, P5);
            Vector3 actuatorPos = Actuator.localPosition;
            actuatorPos.z = actuatorZ;
            Actuator.localPosition = actuatorPos;

            // Runs on the same step the last round fires. The magazine is still mounted, so
            // MagazineMounting removes it, and ResetActuator ends full-auto. From the next step
            // on, the rpmCount > 0 test blocks firing.
            if (rpmCount == 0)
            {
                Magazine.BroadcastMessage("EmptyMagazine", 0, SendMessageOptions.DontRequireReceiver);
                StartCoroutine(MagazineMounting());
                StartCoroutine(ResetActuator());
            }
        }

        // P6 restarts at 0 on each shot. While the actuator is at the rear during fire,
        // mainTransform moves toward a random -0.01..-0.02 z and tilts toward 0.25..1 degrees.
        // Otherwise both ease back to 0 at a slower factor.
        if (Recoil == true)
        {
            P6 += 10 * Time.deltaTime;
            if (Actuator.localPosition.z < -0.023f && ShootFullAuto == true && magazineIsMounted == true && rpmCount > 0)
            {
                float recoilZ = Mathf.Lerp(
                    mainTransform.localPosition.z,
                    Random.Range(-0.01f, -0.02f),
                    P6);
                Vector3 recoilPos = mainTransform.localPosition;
                recoilPos.z = recoilZ;
                mainTransform.localPosition = recoilPos;

                float recoilX = Mathf.Lerp(
                    mainTransform.localEulerAngles.x,
                    Random.Range(0.25f, 1f),
                    P6 / 5);
                Vector3 recoilAngles = mainTransform.localEulerAngles;
                recoilAngles.x = recoilX;
                mainTransform.localEulerAngles = recoilAngles;
            }
            else
            {
                float recoilZ = Mathf.Lerp(
                    mainTransform.localPosition.z,
                    0,
                    P6 / 10);
                Vector3 recoilPos = mainTransform.localPosition;
                recoilPos.z = recoilZ;
                mainTransform.localPosition = recoilPos;

                // Easing toward 0 works because the tilts applied are small positive angles. A
                // negative tilt would read near 360 from localEulerAngles and lerp the long way.
                float recoilX = Mathf.Lerp(
                    mainTransform.localEulerAngles.x,
                    0,
                    P6 / 10);
                Vector3 recoilAngles = mainTransform.localEulerAngles;
                recoilAngles.x = recoilX;
                mainTransform.localEulerAngles = recoilAngles;
            }
        }

        // Mounted state comes from position alone each step, with the same thresholds
        // MagazineMounting tests.
        if (Magazine != null)
        {
            if (DrumMagazine == true)
            {
                if (Magazine.localPosition.x < 0.01f)
                    magazineIsMounted = true;
                else
                    magazineIsMounted = false;
            }
            if (!DrumMagazine)
            {
                if (Magazine.localPosition.y > -0.01f)
                    magazineIsMounted = true;
                else
                    magazineIsMounted = false;
            }
            if (mountMagazine == true)
            {
                // P1 grows by 0.625 per second, but since each Lerp starts from the current
                // position, the magazine still gets close to its target within the 1 s flag.
                P1 += Time.deltaTime / 1.6f;
                if (DrumMagazine == true)
                {
                    float magazineX = Mathf.Lerp(
                        Magazine.localPosition.x,
                        targetPos1, P1);
                    Vector3 magazinePos = Magazine.localPosition;
                    magazinePos.x = magazineX;
                    Magazine.localPosition = magazinePos;
                }
                else
                {
                    float magazineY = Mathf.Lerp(
                        Magazine.localPosition.y,
                        targetPos1, P1);
                    Vector3 magazinePos = Magazine.localPosition;
                    magazinePos.y = magazineY;
                    Magazine.localPosition = magazinePos;
                }
            }
        }

        // Mounted when retracted near z = 0, the same test FixedStockMounting uses to choose its
        // direction.
        if (FixedStock.localPosition.z < 0.01f)
            fixedstockIsMounted = true;
        else
            fixedstockIsMounted = false;
        if (mountFixedStock == true)
        {
            P2 += Time.deltaTime;
            float stockZ = Mathf.Lerp(
                FixedStock.localPosition.z,
                targetPos2, P2);
            Vector3 stockPos = FixedStock.localPosition;
            stockPos.z = stockZ;
            FixedStock.localPosition = stockPos;
        }

        // Mounted state depends only on z, so the grip counts as mounted once its z slide
        // finishes, even before y is raised.
        if (HandGrip.localPosition.z > -0.01f)
            handgripIsMounted = true;
        else
            handgripIsMounted = false;
        if (mountHandGripZ == true)
        {
            P3 += Time.deltaTime;
            float gripZ = Mathf.Lerp(
                HandGrip.localPosition.z,
                targetPos3, P3);
            Vector3 gripPos = HandGrip.localPosition;
            gripPos.z = gripZ;
            HandGrip.localPosition = gripPos;
        }
        if (mountHandGripY == true)
        {
            // If both grip flags were up at once, P3 would gain twice per step; HandGripMounting
            // raises them one at a time.
            P3 += Time.deltaTime;
            float gripY = Mathf.Lerp(
                HandGrip.localPosition.y,
                targetPos3B, P3);
            Vector3 gripPos = HandGrip.localPosition;
            gripPos.y = gripY;
            HandGrip.localPosition = gripPos;
        }

        if (mountSight == true)
        {
            P4 += Time.deltaTime;
            float sightX = Mathf.Lerp(
                RearSight.localEulerAngles.x,
                targetRotation, P4);
            Vector3 sightAngles = RearSight.localEulerAngles;
            sightAngles.x = sightX;
            RearSight.localEulerAngles = sightAngles;
        }

        // P7 is reset by PullTrigger and ResetActuator and keeps growing afterward. Once Lerp
        // clamps it to 1, the trigger stays pinned at 345 when pulled or 359 when released.
        if (triggerPulled == true)
        {
            P7 += 5 * Time.deltaTime;
            float triggerX = Mathf.Lerp(
                PistolTrigger.localEulerAngles.x,
                345,
                P7);
            Vector3 triggerAngles = PistolTrigger.localEulerAngles;
            triggerAngles.x = triggerX;
            PistolTrigger.localEulerAngles = triggerAngles;
        }
        else
        {
            P7 += 5 * Time.deltaTime;
            float triggerX = Mathf.Lerp(
                PistolTrigger.localEulerAngles.x,
                359,
                P7);
            Vector3 triggerAngles = PistolTrigger.localEulerAngles;
            triggerAngles.x = triggerX;
            PistolTrigger.localEulerAngles = triggerAngles;
        }

        // Hysteresis: loaded once z < 0.02 and unloaded once z > 0.05. Between these the previous
        // value is kept, so it does not flicker mid-stroke.
        if (Actuator.localPosition.z > 0.05f)
        {
            actuatorIsLoaded = false;
        }
        else
        {
            if (Actuator.localPosition.z < 0.02f)
                actuatorIsLoaded = true;
        }
        if (loadActuator == true)
        {
            float speed;
            // While moving from the forward stop, P5 grows at 10 per second until the actuator
            // passes 0.02 and counts as loaded. After that it grows at 0.75 per second, which also
            // governs the forward release.
            if (actuatorIsLoaded == true)
            {
                speed = 0.75f;
            }
            else
            {
                speed = 10;
            }
            P5 += speed * Time.deltaTime;
            float actuatorZ = Mathf.Lerp(
                Actuator.localPosition.z,
                targetPos4,
                P5);
            Vector3 actuatorPos = Actuator.localPosition;
            actuatorPos.z = actuatorZ;
            Actuator.localPosition = actuatorPos;
        }
    }

    /// <summary>
    /// Spawns the shell, plays hit effects if the cached raycast found something, then throws the
    /// shell and emits muzzle particles for one frame.
    /// </summary>
    public IEnumerator exitShell()
    {
        // Create the LastShell
        Rigidbody cloneShell = Instantiate(Shell, bulletPoint.position, bulletPoint.rotation);
        // Parenting to the actuator makes the 0.05 z offset below apply along the actuator's own
        // axis.
        cloneShell.transform.parent = Actuator.transform;

        float shellZ = cloneShell.transform.localPosition.z + 0.05f;
        Vector3 shellPos = cloneShell.transform.localPosition;
        shellPos.z = shellZ;
        cloneShell.transform.localPosition = shellPos;

        // A non-zero point means Update's bullet raycast hit something, so hitTarget and
        // hitPointNormal belong to that hit.
        if (hitPoint != new Vector3(0, 0, 0))
        {
            GameObject cloneDust = null;
            if (hitTarget.tag == "ShootingTarget")
            {
                cloneDust = Instantiate(hitBlood, hitPoint, Quaternion.LookRotation(hitPointNormal));
            }
            else
            {
                cloneDust = Instantiate(hitDust, hitPoint, Quaternion.LookRotation(hitPointNormal));
                //Check for hitpoint color
                if (hitTarget.GetComponent<Renderer>())
                {
                    // The dust's start colour and particle material are both tinted with the
                    // target material's colour.
                    ParticleSystem emitter = cloneDust.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
                    emitter.startColor = hitTarget.GetComponent<Renderer>().material.color;
                    emitter.GetComponent<Renderer>().material.color = hitTarget.GetComponent<Renderer>().material.color;
                }

                // Create a bullethole...
                GameObject cloneBullethole = Instantiate(bulletHoleGround, hitPoint, Quaternion.LookRotation(hitPointNormal));
                // Remove the bullethole after 5 seconds
                Destroy(cloneBullethole.gameObject, 5);
            }

            // Attach the dust to the target, if any
            if (hitTarget.transform)
                cloneDust.transform.parent = hitTarget.transform;

            // Remove the dust after 2 seconds
            Destroy(cloneDust.gameObject, 2);

            // If the hit target is shootable target, apply some shootable target things
            if (hitTarget.tag == "ShootingTarget")
            {
                Texture2D tex = hitTarget.GetComponent<Renderer>().material.mainTexture as Texture2D;
                // RaycastHit.textureCoord is only meaningful when the hit collider is a
                // MeshCollider, and the target texture must be a readable Texture2D.
                Vector2 pixelUV = hitBullet.textureCoord;
                pixelUV.x *= tex.width;
                pixelUV.y *= tex.height;

                // The target texture must be readable. Near an edge the stamp is shifted inward so
                // that it lies fully inside it.
                pixelUV.x = Mathf.Clamp(pixelUV.x, 16, tex.width - myTexture.width + 16);
                pixelUV.y = Mathf.Clamp(pixelUV.y, 16, tex.height - myTexture.height + 16);
                // The stamp's corner sits 16 pixels below and left of the hit. Example: a 512-wide
                // target and a 32-wide stamp clamp x to 16..496, so the corner ranges 0..480 and
                // the stamp ends at texel 511 at most.
                lastPixels = tex.GetPixels((int)(pixelUV.x - 16), (int)(pixelUV.y - 16),
                        myTexture.width, myTexture.height, 0);
                Color[] newColorList = new Color[lastPixels.Length];

                for (int p = 0; p < lastPixels.Length; p++)
                {
                    // Multiplying darkens the target only where the stamp is darker than white;
                    // white stamp texels leave the target colour unchanged.
                    newColorList[p] = lastPixels[p] * pixels[p];
                }

                tex.SetPixels((int)(pixelUV.x - 16), (int)(pixelUV.y - 16),
                        myTexture.width, myTexture.height, newColorList, 0);

                // Without Apply, the SetPixels changes stay in CPU memory and never show on
                // screen.
                tex.Apply();

                // Both messages go to the target and its children; DontRequireReceiver lets
                // targets without handlers ignore them.
                hitTarget.BroadcastMessage("HitDistance", distanceToTarget,
                        SendMessageOptions.DontRequireReceiver);

                hitTarget.BroadcastMessage("ApplyDamage", hitID,
                        SendMessageOptions.DontRequireReceiver);
            }

            // Pushes a physics target along the barrel direction with a force of 20, applied at
            // the hit point.
            if (hitTarget && hitTarget.GetComponent<Rigidbody>())
            {
                Vector3 forward = bulletExit.transform.TransformDirection(0, 0, -1);
                hitTarget.GetComponent<Rigidbody>().AddForceAtPosition(
                        forward * 20, hitPoint);
            }

            // Ricochet Sound Volume
            ricochetObject.GetComponent<AudioSource>().volume = 1.05f - distanceToTarget / 10;

            // The volume set above is 1.05 - distance / 10: a hit at 5 units gives 0.55, and
            // beyond 10.5 units it drops to 0 or below. The integer Random.Range excludes its
            // maximum, so any index it picks is valid when at least one ricochet clip is assigned.
            int clipIndex = Random.Range(0, ricochetsAudio.Length);
            StartCoroutine(PlayAudio(
                        ricochetObject, 0, ricochetsAudio[clipIndex], 1));
        }

        // The shell's own AudioSource plays the first shell clip at a random pitch between 0.5 and
        // 1.5.
        StartCoroutine(PlayAudio(
                    cloneShell.transform, 0, bulletAndShellAudio[0], Random.Range(0.5f, 1.5f)));

        cloneShell.transform.parent = null;
        // The shell is unparented first so it flies freely. Its velocity is expressed in actuator
        // space: 1.5 along -x, 1 to 2 upward, plus a small random sideways part.
        cloneShell.velocity = Actuator.transform.TransformDirection(new Vector3(-1.5f, Random.Range(1f, 2f), Random.Range(-0.1f, 0.1f)));
        cloneShell.AddRelativeTorque(Random.Range(-20, 20), Random.Range(-20, 20), Random.Range(-20, 20));
        // Shells are destroyed after 3 s and bullet holes after 5 s, so spawned objects do not
        // build up.
        Destroy(cloneShell.gameObject, 3);

        // Emission is on only until the end of this frame, which gives one frame of smoke and
        // sparks per shot.
        barrelSmoke.enableEmission = true;
        barrelSpark.enableEmission = true;
        gunSmoke.enableEmission = true;
        yield return new WaitForEndOfFrame();
        gunSmoke.enableEmission = false;
        barrelSmoke.enableEmission = false;
        barrelSpark.enableEmission = false;
        // Adds one to a static shot counter on DemoControls after every shot, whether it hit or
        // missed.
        DemoControls.allShots += 1;
    }
}
