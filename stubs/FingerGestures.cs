// Stand-in of FingerGestures' gesture types: the values the console's pinch, twist and swipe commands hand to OnPinch, OnTwist and OnDrag.
using UnityEngine;

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public class PinchGesture
{
    public float Delta;
    public float Gap;
}

public class TwistGesture
{
    public ContinuousGesturePhase Phase;
    public float DeltaRotation;
    public float TotalRotation;
}

public class DragGesture
{
    public Vector2 DeltaMove;
}

public static class FingerGestures
{
    /// <summary>
    /// Gap is a running sum from 200 of the pinch values, not the measured distance between two
    /// fingers that the library reports.
    /// </summary>
    static float m_gap = 200, m_rotation;

    // pinch|twist|swipe OBJECT VALUE (swipe: DX,DY)
    public static void Register()
    {
        TabletConsole.commands["pinch"] = rest => Send(rest, "OnPinch", v =>
        {
            m_gap += TabletConsole.Number(v);
            return new PinchGesture { Delta = TabletConsole.Number(v), Gap = m_gap };
        });
        TabletConsole.commands["twist"] = rest => Send(rest, "OnTwist", v =>
        {
            m_rotation += TabletConsole.Number(v);
            return new TwistGesture { Phase = ContinuousGesturePhase.Updated, DeltaRotation = TabletConsole.Number(v), TotalRotation = m_rotation };
        });
        TabletConsole.commands["swipe"] = rest => Send(rest, "OnDrag", v =>
        {
            var xy = v.Split(',');
            return new DragGesture { DeltaMove = new Vector2(TabletConsole.Number(xy[0]), TabletConsole.Number(xy[1])) };
        });
    }

    static void Send(string rest, string message, System.Func<string, object> gesture)
    {
        var words = rest.Split(' ');
        TabletConsole.Find(words[0]).SendMessage(message, gesture(words[1]));
    }
}
