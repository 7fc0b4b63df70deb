/*
 * Drives a camera rig through scroll, swipe, pinch and twist commands, then checks the camera
 * size, the shown handler text, and the rig's position and yaw after each step.
 */
using UnityEngine;
using Xunit;

public class TouchTests : SceneTest
{
    [Fact]
    public void WheelDragPinchAndTwistDriveTheRig()
    {
        Open(true);
        var cam = Get<Camera>("camera");
        var rig = TabletConsole.Find("rig").transform;
        Do("scroll 0.1");
        Frames.Step(0.05f);
        Assert.Equal(300, cam.orthographicSize, 3);

        Do("swipe rig 10,0");
        Assert.Equal("OnDrag:(10.0, 0.0)", TextOf("text"));
        // The last argument is decimal places of precision, not a tolerance.
        Assert.Equal(-3, rig.position.x, 3);

        Do("pinch rig 20");
        Assert.Equal("OnPinch:2", TextOf("text"));

        Do("twist rig 90");
        Assert.Equal("OnTwist:90", TextOf("text"));
        Assert.Equal(-10, rig.position.x, 3);
        Assert.Equal(3, rig.position.z, 3);
        Assert.Equal(90, rig.localEulerAngles.y, 1);
    }
}
