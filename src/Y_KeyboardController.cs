/*
 * Turns every child of each parent in KeyItemParentArr into a Y_KeyboardItem and relays each key's
 * string, together with the current shift state, to keyDown subscribers. "Shift" is handled here
 * as a toggle: it flips isShift, shows or hides two ShiftGb objects and relabels every key that
 * has a second value. The arrow methods send fixed strings the same way.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Y_KeyboardController : MonoBehaviour
{
    public GameObject[] KeyItemParentArr;
    List<Y_KeyboardItem> keyItems = new List<Y_KeyboardItem>();
    public GameObject[] ShiftGb;
    private bool isShift;

    void Start()
    {
        for (int i = 0; i < KeyItemParentArr.Length; i++)
        {
            for (int j = 0; j < KeyItemParentArr[i].transform.childCount; j++)
            {
                // The component is added at runtime, so its own Start, which reads the label
                // texts, runs only later.
                Y_KeyboardItem KB = KeyItemParentArr[i].transform.GetChild(j).gameObject.AddComponent(typeof(Y_KeyboardItem)) as Y_KeyboardItem;
                KB.keyDown += Item_keyDown;
                keyItems.Add(KB);
            }
        }
    }
    /// <summary>
    /// "Shift" is consumed here and never forwarded. Other strings pass on with the shift flag,
    /// because items always report their first value.
    /// </summary>
    private void Item_keyDown(string keystr)
    {
        if (keystr.Equals("Shift"))
        {
            if (!isShift)
            {
                SetShift(true);
            }
            else
            {
                SetShift(false);
            }
            return;
        }
        if (keyDown != null) keyDown(keystr, isShift);
    }
    /// <summary>
    /// Requires ShiftGb to hold at least two objects.
    /// </summary>
    private void SetShift(bool isTrue)
    {
        if (isTrue)
        {
            ShiftGb[0].SetActive(true);
            ShiftGb[1].SetActive(true);
            isShift = true;
        }
        else
        {
            ShiftGb[0].SetActive(false);
            ShiftGb[1].SetActive(false);
            isShift = false;
        }
        SetButtonsText(isTrue);
    }
    /// <summary>
    /// Keys whose second label was empty are skipped. With shift on, a key labelled "1" and "!"
    /// shows "!" alone; with shift off it shows "1" and "!" again.
    /// </summary>
    private void SetButtonsText(bool isTrue)
    {
        for (int i = 0; i < keyItems.Count; i++)
        {

            if (!isTrue)
            {
                if (!keyItems[i].TwoVal.Equals(""))
                {
                    keyItems[i].tex1.text = keyItems[i].OneVal;
                    keyItems[i].tex2.text = keyItems[i].TwoVal;
                }
            }
            else
            {
                if (!keyItems[i].TwoVal.Equals(""))
                {
                    keyItems[i].tex1.text = keyItems[i].TwoVal;
                    keyItems[i].tex2.text = "";
                }
            }
        }
    }
    public void click_Left()
    {
        keyDown("Left", isShift);
    }
    public void click_up()
    {
        keyDown("Up", isShift);
    }
    public void click_down()
    {
        keyDown("Down", isShift);
    }
    public void click_right()
    {
        keyDown("right", isShift);
    }
    public delegate void KeyDown(string keystr, bool isShift);
    public event KeyDown keyDown;
}
