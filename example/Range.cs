using UnityEngine;

/// <summary>
/// Builds the shooting range in code, as the engine would load it from a scene: the gun with
/// every public field of its scripts wired, the camera, the GUI object, two targets and the
/// ground. The art is blank: white textures and silent clips named after their use.
/// </summary>
public class Range
{
    public const int BulletLayer = 8, DamageLayer = 9;

    public GameObject gun, gui, boss, officer, ground;
    public TommyGun_action action;
    public TommyGun_controls controls;

    public static Range Build()
    {
        Engine.Reset();
        DemoControls.allHits = 0;
        DemoControls.allShots = 0;
        var range = new Range();

        // The camera stands behind the gun, to its left, looking down the range (world -z).
        var camSlot = Make("MainCamSlot", null, new Vector3(0.3f, 0.3f, 1.2f), new Vector3(10, 180, 0));
        camSlot.tag = "MainCamSlot";
        var cam = Make("Main Camera", camSlot.transform, new Vector3(0, 0, 0));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        range.gui = Make("GUI", null, new Vector3(0, 0, 0));
        range.gui.AddComponent<DemoControls>();

        // In maintenance mode the gun shows its side to the camera; in action mode the mouse
        // turns it toward the targets.
        var gun = range.gun = Make("TommyGun", null, new Vector3(0, 0, 0), new Vector3(0, 90, 0));
        var action = range.action = gun.AddComponent<TommyGun_action>();
        var controls = range.controls = gun.AddComponent<TommyGun_controls>();
        Sound(gun, "fire");
        // Inside mainTransform the barrel points along -z and the stock along +z; it is turned
        // round in the gun so that the mouse's yaw (180 at mid-screen) and pitch (25 at the
        // bottom) aim down the range, right aiming right and lower aiming lower.
        var main = Make("mainTransform", gun.transform, new Vector3(0, 0, 0), new Vector3(0, 180, 0)).transform;

        action.GunName = "Tommy gun";
        action.GunTitle = "Submachine gun, drum magazine";
        action.parentTransform = gun.transform;
        action.mainTransform = main;
        action.Actuator = Part("Actuator", main, new Vector3(0, 0, 0.055f), 0, new Vector3(0, 0.045f, 0), new Vector3(0.02f, 0.02f, 0.03f));
        action.Magazine = Part("Magazine", main, new Vector3(0, 0, 0), 0, new Vector3(0, -0.09f, -0.06f), new Vector3(0.04f, 0.12f, 0.12f));
        action.FixedStock = Part("FixedStock", main, new Vector3(0, 0, 0), 0, new Vector3(0, -0.03f, 0.32f), new Vector3(0.04f, 0.08f, 0.22f));
        action.HandGrip = Part("HandGrip", main, new Vector3(0, 0, 0), 0, new Vector3(0, -0.05f, -0.2f), new Vector3(0.03f, 0.07f, 0.03f));
        action.RearSight = Part("RearSight", main, new Vector3(0, 0.04f, 0.12f), 359, new Vector3(0, 0.015f, 0), new Vector3(0.02f, 0.03f, 0.03f));
        action.PistolTrigger = Part("PistolTrigger", main, new Vector3(0, -0.02f, 0.08f), 359, new Vector3(0, -0.015f, 0), new Vector3(0.02f, 0.03f, 0.015f));
        var magazine = action.Magazine.gameObject.AddComponent<Magazine>();
        magazine.bulletSlots = new GameObject[5];
        for (int i = 0; i < magazine.bulletSlots.Length; i++)
            magazine.bulletSlots[i] = Make("Round", action.Magazine, new Vector3(0, -0.05f - 0.015f * i, -0.06f));

        action.bulletPoint = Make("bulletPoint", main, new Vector3(0, 0.03f, 0)).transform;
        action.bulletExit = Make("bulletExit", main, new Vector3(0, 0.02f, -0.45f)).transform;
        controls.SightCamSlot = Make("SightCamSlot", main, new Vector3(0, 0.09f, 0.25f), new Vector3(0, 180, 0)).transform;
        action.altFireSoundObject = Sound(Make("altFireSound", main, new Vector3(0, 0.02f, -0.4f)), "fire").transform;
        action.ricochetObject = Sound(Make("ricochet", main, new Vector3(0, 0, -1)), null).transform;
        action.gunSmoke = Make("gunSmoke", action.bulletPoint, new Vector3(0, 0, 0)).AddComponent<ParticleSystem>();
        action.barrelSmoke = Make("barrelSmoke", action.bulletExit, new Vector3(0, 0, 0)).AddComponent<ParticleSystem>();
        action.barrelSpark = Make("barrelSpark", action.bulletExit, new Vector3(0, 0, 0)).AddComponent<ParticleSystem>();

        action.mountingAudio = Clips("mount", "remove");
        action.actuatorAudio = Clips("actuator back", "actuator forward");
        action.triggerAndKnobsAudio = Clips("dry click");
        action.bulletAndShellAudio = Clips("shell");
        action.ricochetsAudio = Clips("ricochet", "whizz");
        action.bullet_layerMask = 1 << BulletLayer;
        action.damage_layerMask = 1 << DamageLayer;

        // The bullet hole stamp is white at the rim and darkens toward the middle.
        var hole = new Texture2D(32, 32);
        var stamp = new Color[32 * 32];
        for (int y = 0; y < 32; y++)
            for (int x = 0; x < 32; x++)
            {
                float shade = System.Math.Clamp(System.MathF.Sqrt((x - 15.5f) * (x - 15.5f) + (y - 15.5f) * (y - 15.5f)) / 16, 0.1f, 1);
                stamp[y * 32 + x] = new Color(shade, shade, shade);
            }
        hole.SetPixels(0, 0, 32, 32, stamp, 0);
        action.bulletHoleTex = hole;

        // Prefabs, kept out of the scene.
        var shell = Prefab("Shell");
        Sound(shell, null);
        action.Shell = shell.AddComponent<Rigidbody>();
        action.bulletHoleGround = Prefab("BulletHole");
        action.bulletHoleGround.AddComponent<Renderer>().material.mainTexture = hole;
        action.hitDust = Prefab("HitDust");
        action.hitDust.AddComponent<ParticleSystem>();
        action.hitDust.AddComponent<Renderer>();
        action.hitBlood = Prefab("HitBlood");
        action.hitBlood.AddComponent<ParticleSystem>().startColor = Color.red;
        action.hitBlood.AddComponent<Renderer>().material.color = Color.red;

        controls.ExploreText = "MAINTENANCE: click a part to remove or mount it, the actuator to cock it, " +
            "the trigger to fire. The arrow keys turn the gun.";
        controls.ActionText = "ACTION: the mouse aims, Space fires full auto, S switches the sight. " +
            "Click the magazine to change it.";

        range.boss = Target<GangsterBoss>("GangsterBoss", 1.2f);
        range.officer = Target<GestapoOfficer>("GestapoOfficer", -1.2f);
        range.ground = Make("Ground", null, new Vector3(0, -1, -5));
        range.ground.layer = BulletLayer;
        range.ground.AddComponent<Renderer>().material.color = new Color(0.55f, 0.45f, 0.3f);
        Box(range.ground, new Vector3(0, -0.05f, 0), new Vector3(20, 0.1f, 30));
        return range;
    }

    static GameObject Make(string name, Transform parent, Vector3 localPosition, Vector3 localAngles = default)
    {
        var made = new GameObject(name);
        made.transform.parent = parent;
        made.transform.localPosition = localPosition;
        made.transform.localEulerAngles = localAngles;
        return made;
    }

    static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        Engine.KeepOutOfScene(prefab);
        return prefab;
    }

    /// <summary>A gun part with its pivot at the given place, tilted by angleX, and a box for clicks.</summary>
    static Transform Part(string name, Transform parent, Vector3 pivot, float angleX, Vector3 center, Vector3 size)
    {
        var part = Make(name, parent, pivot, new Vector3(angleX, 0, 0));
        Box(part, center, size);
        Sound(part, null);
        return part.transform;
    }

    static void Box(GameObject owner, Vector3 center, Vector3 size)
    {
        var box = owner.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
    }

    static GameObject Sound(GameObject owner, string clip)
    {
        owner.AddComponent<AudioSource>().clip = clip == null ? null : Clips(clip)[0];
        return owner;
    }

    static AudioClip[] Clips(params string[] names) =>
        System.Array.ConvertAll(names, name => new AudioClip { name = name });

    /// <summary>A target board standing on the ground, hinged at its foot, with its damage zones.</summary>
    static GameObject Target<T>(string name, float x) where T : MonoBehaviour, new()
    {
        var target = Make(name, null, new Vector3(x, -1, -6));
        target.tag = "ShootingTarget";
        target.layer = BulletLayer;
        target.AddComponent<Renderer>().material.mainTexture = new Texture2D(128, 128);
        Box(target, new Vector3(0, 1, 0), new Vector3(0.9f, 2, 0.04f));
        target.AddComponent<HingeJoint>();
        target.AddComponent<Rigidbody>();
        target.AddComponent<T>();
        // The head and heart stand a little proud of the body, so a ray meets them first.
        Zone(target, "Head", new Vector3(0, 1.55f, 0), new Vector3(0.3f, 0.3f, 0.1f));
        Zone(target, "Heart", new Vector3(0.12f, 1.2f, 0), new Vector3(0.2f, 0.2f, 0.1f));
        Zone(target, "Body", new Vector3(0, 1, 0), new Vector3(0.9f, 2, 0.06f));
        return target;
    }

    static void Zone(GameObject target, string name, Vector3 position, Vector3 size)
    {
        var zone = Make(name, target.transform, position);
        zone.layer = DamageLayer;
        Box(zone, new Vector3(0, 0, 0), size);
    }
}
