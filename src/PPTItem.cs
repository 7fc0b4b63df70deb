/*
 * A selectable list entry: click shows its highlight object and passes its id and file name to any
 * subscribed handler, while SetSelect sets or clears the highlight without raising the event.
 */
using UnityEngine;
using UnityEngine.UI;

public class PPTItem : MonoBehaviour
{
    public bool isSel;
    public int m_id = -1;
    public string fname;
    public GameObject selGb;
    public Text title;
    public delegate void Clickppt(int index,string fname);
    public event Clickppt clickppt;

    // Use this for initialization
    void Start()
    {

    }

    public void click()
    {
        selGb.SetActive(true);
        isSel = true;
        // Skips the call when nothing has subscribed, since invoking a null event would throw.
        if (clickppt != null)
        {
            clickppt(m_id,fname);
        }
    }
    public void SetSelect(bool bol)
    {
        if (bol)
        {
            selGb.SetActive(true);
            isSel = true;
        }
        else
        {
            selGb.SetActive(false);
            isSel = false;
        }
    }
}
