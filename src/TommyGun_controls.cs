/*
 * Switches the gun between a maintenance mode, where the arrow keys rotate it, and an action mode,
 * where the mouse aims it, using on-screen buttons. Each switch updates the TommyGun_action
 * component found in Start and broadcasts SetMode to the GUI object. Update eases the gun toward a
 * per-mode local offset and fires on Space. It also toggles the camera between the
 * MainCamSlot-tagged object and SightCamSlot on S, and applies key or mouse rotation.
 */
using UnityEngine;

[System.Serializable]
public class TommyGun_controls : MonoBehaviour
{
    public bool moveByKeys = true;
    public bool moveByMouse = false;

    public string ExploreText;
    public string ActionText;

    public Transform SightCamSlot;

    /// <summary>
    /// P1 is easing progress for the position offset and is reset to 0 on each mode switch; P2 and
    /// P3 are easing progress for the left yaw bound as the magazine comes off or goes on.
    /// </summary>
    private float P1;
    private float P2;
    private float P3;

    private TommyGun_action actionScript;

    public virtual void Start()
    {
        actionScript = GetComponent("TommyGun_action") as TommyGun_action;
    }
    public virtual void OnGUI()
    {
        GUI.color = Color.red;

        if(moveByKeys == true)
        {
            if(GUI.Button(new Rect(70, 120, 150, 50), ">>> ACTION MODE"))
            {
                // Entering action mode without a magazine starts its mounting coroutine on this
                // component before the mode flags change.
                if(actionScript.magazineIsMounted == false) StartCoroutine(actionScript.MagazineForAction());
                
                actionScript.ToggleModeParts(false);

                moveByKeys = false;
                moveByMouse = true;
                P1 = 0;
                actionScript.maintenanceMode = false;
                GameObject gui = GameObject.Find("/GUI");
                gui.BroadcastMessage("SetMode",false,SendMessageOptions.DontRequireReceiver);
                
            }
            
            GUI.color = Color.white;
            GUI.Label(new Rect(70, 220, 150, 200), ExploreText);
        }
        else
        {
            GUI.color = Color.green;
            if(GUI.Button(new Rect(70, 120, 150, 50), "MAINTENANCE <<<"))
            {
                moveByKeys = true;
                moveByMouse = false;
                P1 = 0;
                actionScript.maintenanceMode = true;
                actionScript.ToggleModeParts(true);
                GameObject gui = GameObject.Find("/GUI");
                gui.BroadcastMessage("SetMode",true,SendMessageOptions.DontRequireReceiver);

                var DefaultPos = GameObject.FindWithTag("MainCamSlot");

                // Going back to maintenance re-seats the camera at the default slot, so it is
                // never left on the sight.
                Camera.main.transform.parent = DefaultPos.transform;
                Camera.main.transform.localPosition = new Vector3(0,0,0);
                Camera.main.transform.localRotation = Quaternion.Euler(0,0,0);

            }
            GUI.color = Color.white;
            GUI.Label(new Rect(70, 200, 150, 200), ActionText);

            //SightButton
            GUI.color = Color.red;
            if(GUI.Button(new Rect(70, 300, 150, 50), "SIGHT MODE [S]"))
            {
                var DefaultPos = GameObject.FindWithTag("MainCamSlot");

                if(Camera.main.transform.parent == DefaultPos.transform)
                {
                    Camera.main.transform.parent = SightCamSlot;

                    Camera.main.transform.localPosition = new Vector3(0,0,0);
                    Camera.main.transform.localRotation = Quaternion.Euler(0,0,0);
                }
                else
                {
                    Camera.main.transform.parent = DefaultPos.transform;
                    Camera.main.transform.localPosition = new Vector3(0,0,0);
                    Camera.main.transform.localRotation = Quaternion.Euler(0,0,0);
                }
            }
        }
        // The recoil toggle is only drawn in maintenance mode and writes straight into the action
        // script.
        if(actionScript.maintenanceMode)
            actionScript.Recoil = GUI.Toggle(new Rect(70, 180, 100, 30), actionScript.Recoil, " USE RECOIL");
    }
    public virtual void Update()
    {
        // P1 grows without bound, but Lerp clamps t to 1; at 60 fps it gains about 0.083 per
        // frame, so the gun settles on its offset after about 12 frames.
        P1 += Time.deltaTime * 5;

        if(!actionScript.maintenanceMode)
        {
            // Action mode lifts the gun to y 0.05 and pushes it to z 0.2; maintenance brings both
            // back to 0.
            var _Y =  Mathf.Lerp(transform.localPosition.y,0.05f,P1);
            var _newPos = transform.localPosition;
            _newPos.y = _Y;
            transform.localPosition = _newPos;
            
            var _Z =  Mathf.Lerp(transform.localPosition.z,0.2f,P1);
            var _newPos2 = transform.localPosition;
            _newPos2.z = _Z;
            transform.localPosition = _newPos2;
        }
        else
        {
            var _Y =  Mathf.Lerp(transform.localPosition.y,0f,P1);
            var _newPos = transform.localPosition;
            _newPos.y = _Y;
            transform.localPosition  = _newPos;
            
            var _Z =  Mathf.Lerp(transform.localPosition.z,0f,P1);
            var _newPos2 = transform.localPosition;
            _newPos2.z = _Z;
            transform.localPosition  = _newPos2;
        }

        if(Input.GetKeyDown(KeyCode.Space))
        {
            // Full-auto is only requested with a magazine mounted; releasing Space starts
            // ResetActuator.
            if(actionScript.magazineIsMounted) actionScript.ShootFullAuto = true;
            actionScript.PullTrigger();
        }
        if(Input.GetKeyUp(KeyCode.Space))
        {
            StartCoroutine(actionScript.ResetActuator());
        }

        // Same camera toggle as the sight button, ignored in maintenance mode.
        if(Input.GetKeyDown(KeyCode.S) && !actionScript.maintenanceMode)
        {
            var DefaultPos = GameObject.FindWithTag("MainCamSlot");

            if(Camera.main.transform.parent == DefaultPos.transform)
            {
                Camera.main.transform.parent = SightCamSlot;
                Camera.main.transform.localPosition = new Vector3(0,0,0);
                Camera.main.transform.localRotation = Quaternion.Euler(0,0,0);
            }
            else
            {
                Camera.main.transform.parent = DefaultPos.transform;
                Camera.main.transform.localPosition = new Vector3(0,0,0);
                Camera.main.transform.localRotation = Quaternion.Euler(0,0,0);
            }
        }

        if(moveByKeys)
        {
            // Axis values up to 1 give at most 5 degrees of yaw about world up and 3 degrees of
            // pitch about the gun's own X axis each frame.
            var _right = Input.GetAxis("Horizontal") * 5;
            var _up = Input.GetAxis("Vertical") * 3;
            transform.Rotate(0, _right, 0, Space.World);
		    transform.Rotate(-_up, 0, 0);
        }
        else if(moveByMouse)
        {

            var mousePos = Input.mousePosition;

            var leftYaw = 0f;
            
            // leftYaw is the left end of the mouse yaw range: it eases from 15 to 120 while a
            // magazine is mounted and from 120 to 15 while none is mounted outside maintenance; in
            // maintenance without a magazine it stays 0 but is unused.
            if(actionScript.magazineIsMounted)
            {
                P2 = 0;
                P3 += Time.deltaTime * 5;
                leftYaw = Mathf.Lerp(15,120,P3);
            }
            if(actionScript.magazineIsMounted == false && !actionScript.maintenanceMode)
            {
                P3 = 0;
                P2 += Time.deltaTime * 5;
                leftYaw = Mathf.Lerp(120,15,P2);
            }
            if(!actionScript.maintenanceMode)
            {

                // Mouse x maps linearly across the screen: with leftYaw 120 and the cursor at half
                // width, yaw is Lerp(120, 240, 0.5) = 180 degrees.
                var yaw =  Mathf.Lerp(leftYaw,240,mousePos.x / Screen.width);
                var angles = transform.eulerAngles;
                angles.y = yaw;
                transform.eulerAngles = angles;
                
                // Pitch runs from 25 degrees at the bottom edge to -25 at the top, and is 0 at mid
                // height.
                var pitch =  Mathf.Lerp(25,-25,mousePos.y / Screen.height);
                var localAngles = transform.localEulerAngles;
                localAngles.x = pitch;
                transform.localEulerAngles = localAngles;
            }
        }
    }
}
