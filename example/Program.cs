using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The example host: builds the range and runs frames driven by commands read one a line.
var host = new Host(Range.Build());
string line;
while ((line = Console.ReadLine()) != null)
    host.Execute(line);

/// <summary>Does the engine's part: runs frames, feeds input and prints the screen.</summary>
public class Host
{
    public readonly Range range;

    public Host(Range range)
    {
        this.range = range;
        Engine.Frame(); // starts the scripts and draws the first GUI
    }

    public void Execute(string line)
    {
        // At most two words: the command and the rest, so "press Fire gun" keeps "Fire gun" as one
        // argument.
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string arg = words.Length > 1 ? words[1].Trim() : "";
        var numbers = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "click": Click(arg); break;
            case "press": Press(arg); break;
            // When a guard fails, the case falls through to default, so "mouse 10" or "mouse a b"
            // logs an unknown command.
            case "mouse" when numbers.Length == 2 && Number(numbers[0], out var x) && Number(numbers[1], out var y):
                Input.mousePosition = new Vector3(x, y, 0);
                break;
            case "key": Key(arg, true); break;
            case "release": Key(arg, false); break;
            case "axis" when numbers.Length == 2 && (numbers[0] == "Horizontal" || numbers[0] == "Vertical") && Number(numbers[1], out var value):
                Input.SetAxis(numbers[0], value);
                break;
            case "wait" when Number(arg, out var seconds):
                Wait(seconds);
                break;
            case "look": Look(); break;
            default: Engine.log("unknown command: " + line.Trim()); break;
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any locale.
    /// </summary>
    static bool Number(string text, out float value) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    static void Wait(float seconds)
    {
        // The frame count is the seconds over the fixed 0.02 s step, rounded: "wait 1" runs 50
        // frames, and a negative wait runs none.
        for (int i = (int)MathF.Round(seconds / Time.deltaTime); i > 0; i--) Engine.Frame();
    }

    /// <summary>The mouse goes to the point, the left button down for one frame and up the next.</summary>
    static void ClickAt(Vector3 point)
    {
        Input.mousePosition = point;
        // Two frames are needed because EndFrame clears the button flags: the first frame lets
        // scripts and GUI.Button see the press, and the second sees the release.
        Input.SetMouseButton(true);
        Engine.Frame();
        Input.SetMouseButton(false);
        Engine.Frame();
    }

    void Click(string name)
    {
        var target = Engine.scene.FirstOrDefault(g => g.name == name);
        // Only the object's own active flag is checked, not its parents'.
        if (target == null || !target.active) { Engine.log($"no {name} is shown"); return; }
        var box = target.GetComponent<BoxCollider>();
        // Aims at the box collider's centre turned into world space, or at the object's position
        // when it has no box.
        var point = Camera.main.WorldToScreenPoint(target.transform.position + target.transform.rotation * (box ? box.center : default));
        // A z of zero or less means the point is not ahead of the camera.
        if (point.z <= 0) { Engine.log($"{name} is behind the camera"); return; }
        ClickAt(new Vector3(point.x, point.y, 0));
    }

    void Press(string text)
    {
        // Searches what the last frame drew; the latest matching control wins. The empty-text
        // guard stops Contains("") from matching every control.
        var control = GUI.drawn.LastOrDefault(d => d.kind != "Label" && text != "" && d.text.Contains(text, StringComparison.OrdinalIgnoreCase));
        if (control == null) { Engine.log($"no button or toggle reads {text}"); return; }
        var r = control.rect;
        // GUI rects count from the top, the mouse from the bottom: a rect at y 20 and 30 high, on
        // a 600-pixel screen, gives mouse y 565.
        ClickAt(new Vector3(r.x + r.width / 2, Screen.height - (r.y + r.height / 2), 0));
    }

    void Key(string name, bool down)
    {
        // TryParse ignores case and also accepts numbers such as "7", which IsDefined then
        // rejects.
        if (!Enum.TryParse(name, true, out KeyCode key) || !Enum.IsDefined(key)) { Engine.log($"no key {name}"); return; }
        Input.SetKey(key, down);
        Engine.Frame();
    }

    void Look()
    {
        foreach (var d in GUI.drawn)
            Engine.log($"[{d.kind}{(d.kind == "Toggle" ? d.value ? " on" : " off" : "")}] {d.text}");
        var a = range.action;
        foreach (var part in new[] { a.Actuator, a.Magazine, a.FixedStock, a.HandGrip, a.RearSight, a.PistolTrigger })
            Engine.log($"{part.name}: position {part.localPosition}, angles {part.localEulerAngles}, {(part.gameObject.active ? "shown" : "hidden")}");
        Engine.log($"gun: position {range.gun.transform.position}, angles {range.gun.transform.eulerAngles}");
        Engine.log($"camera on {Camera.main.transform.parent.name}");
        var slots = a.Magazine.GetComponent<Magazine>().bulletSlots;
        Engine.log($"rounds left: {a.rpmCount}, {(slots[0].active ? "shown" : "hidden")}");
        foreach (var target in new[] { range.boss, range.officer })
        {
            var tex = (Texture2D)target.GetComponent<Renderer>().material.mainTexture;
            // Textures start all white, so any channel below 1 counts as a marked pixel.
            int marked = tex.GetPixels(0, 0, tex.width, tex.height, 0).Count(c => c.r < 1 || c.g < 1 || c.b < 1);
            // Each target carries one of the two scripts; the null-conditional falls back to the
            // other.
            int damage = target.GetComponent<GangsterBoss>()?.currentDamage ?? target.GetComponent<GestapoOfficer>().currentDamage;
            Engine.log($"{target.name}: damage {damage}, hinge {target.GetComponent<HingeJoint>().spring.targetPosition}, marked pixels {marked}");
        }
    }
}
