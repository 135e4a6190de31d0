using UnityEngine;

/// <summary>
/// The script of the root object "GUI": keeps the score counters, the mode and the last reaction
/// time, and shows them in action mode.
/// </summary>
[System.Serializable]
public class DemoControls : MonoBehaviour
{
    public static float allHits;
    public static float allShots;

    public bool maintenanceMode = true;
    public float reactionSpeed;

    public virtual void SetMode(bool mode)
    {
        // A mode change starts the targets' reaction timing over.
        if(mode != maintenanceMode)
        {
            foreach(GameObject target in GameObject.FindGameObjectsWithTag("ShootingTarget"))
                target.BroadcastMessage("ResetTarget", null, SendMessageOptions.DontRequireReceiver);
        }
        maintenanceMode = mode;
    }
    public virtual void DisplayReactionSpeed(float time)
    {
        reactionSpeed = time;
    }
    public virtual void OnGUI()
    {
        if(maintenanceMode) return;

        GUI.color = Color.white;
        GUI.Label(new Rect(Screen.width - 220, 20, 200, 30), "SHOTS: " + allShots);
        GUI.Label(new Rect(Screen.width - 220, 50, 200, 30), "HITS: " + allHits);
        if(allShots > 0)
            GUI.Label(new Rect(Screen.width - 220, 80, 200, 30), "HIT RATE: " + (allHits / allShots * 100).ToString("0") + "%");
        GUI.Label(new Rect(Screen.width - 220, 110, 200, 30), "REACTION TIME: " + reactionSpeed.ToString("0.00") + " s");
    }
}
