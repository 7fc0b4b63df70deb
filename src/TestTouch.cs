/*
 * Moves and zooms a camera rig from mouse-wheel and touch-gesture input, and shows each gesture's
 * values in a UI Text. Awake caches the rig's own transform and the main camera. OnDrag stores the
 * latest drag delta and applies it at once. Update then keeps sliding the rig by that stored delta
 * while shrinking it each frame, so the rig glides on after the finger stops. OnTwist orbits the
 * rig around the cube's position.
 */
using DG.Tweening;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;


public class TestTouch : MonoBehaviour
{
    /// <summary>
    /// Fraction of the remaining drag delta that Update removes each frame. At 0.05, a delta of 10
    /// becomes 9.5, then 9.025, shrinking toward zero without reaching it.
    /// </summary>
    float ease = 0.05f;
    public Transform cube;
    Transform camContainer;
    Camera cam;
    GameObject gb;
    public Text text;
    public bool m_IsSleep = false;
    void Awake()
    {
        camContainer = transform;
        cam = Camera.main;
        gb = gameObject;
    }

    void Start()
    {
        try
        {
            MoveSpeed = 0.3f;
        }
        catch { }
    }

    public void SetMoveCamera(bool isMove)
    {
    }

    private float MoveSpeed;
    void Update()
    {
        // The scroll value is scaled by 50 and subtracted, so scrolling up shrinks the
        // orthographic size and zooms in. For example, 0.1 at size 1000 gives 995. The result is
        // then clamped to the range 300 to 2000.
        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            print(Input.GetAxis("Mouse ScrollWheel"));
            float zoom = Input.GetAxis("Mouse ScrollWheel") * 50;
            cam.orthographicSize = cam.orthographicSize - zoom;
            if (cam.orthographicSize > 2000)
            {
                cam.orthographicSize = 2000;
            }
            if (cam.orthographicSize < 300)
            {
                cam.orthographicSize = 300;
            }
        }

        // Folds the rig's yaw into the range 0 to 180 degrees; for example, 270 becomes 90.
        rotationY = Mathf.Abs((int)camContainer.transform.localEulerAngles.y);
        if (rotationY > 180)
        {
            rotationY = 360 - rotationY;
        }
        // Each axis glides separately. The delta is decayed first, then applied at a tenth of its
        // size and negated, so the rig moves against the drag along its own local x or z axis.
        if (deltaMove.x > 0)
        {
            deltaMove.x -= deltaMove.x * ease;
            camContainer.transform.Translate(new Vector3(1, 0, 0) * deltaMove.x * -0.1f);
        }
        if (deltaMove.x < 0)
        {
            deltaMove.x -= deltaMove.x * ease;
            camContainer.transform.Translate(new Vector3(1, 0, 0) * deltaMove.x * -0.1f);
        }
        if (deltaMove.y > 0)
        {
            deltaMove.y -= deltaMove.y * ease;
            camContainer.transform.Translate(new Vector3(0, 0, 1) * deltaMove.y * -0.1f);
        }
        if (deltaMove.y < 0)
        {
            deltaMove.y -= deltaMove.y * ease;
            camContainer.transform.Translate(new Vector3(0, 0, 1) * deltaMove.y * -0.1f);
        }
    }

    private Vector2 deltaMove;
    private int rotationY;
    void OnDrag(DragGesture gesture)
    {
        // Two-finger touches are left to the pinch and twist handlers, and no drag is stored for
        // them.
        if (Input.touchCount == 2)
        {
            return;
        }
        deltaMove = gesture.DeltaMove;
        print("OnDrag:" + deltaMove);
        text.text = "OnDrag:" + deltaMove.ToString();
        if (Input.touchCount < 2)
        {
            // The immediate move uses the full delta scaled by MoveSpeed (0.3 from Start), again
            // opposite to the drag.
            camContainer.transform.Translate(new Vector3(0, 0, 1) * deltaMove.y * -1f * MoveSpeed);
            camContainer.transform.Translate(new Vector3(1, 0, 0) * deltaMove.x * -1f * MoveSpeed);
        }
    }

    void OnPinch(PinchGesture gesture)
    {
        var pinchGapValue = gesture.Gap;

        var deltaGap = gesture.Delta * 0.1f;
        print("OnPinch:" + deltaGap);
        text.text = "OnPinch:" + deltaGap.ToString();
    }
    void OnTwist(TwistGesture gesture)
    {

        var totalPhase = gesture.Phase;
        var deltaRotation = gesture.DeltaRotation;
        print("OnTwist:" + deltaRotation);
        text.text = "OnTwist:" + deltaRotation.ToString();
        var twistRotation = gesture.TotalRotation;
        var rot = gb.transform.localEulerAngles;
        // Rotates by this frame's twist angle, in degrees, about the cube's up axis, so the rig
        // orbits the cube rather than spinning in place.
        camContainer.RotateAround(cube.position, cube.up, deltaRotation);


    }
}
