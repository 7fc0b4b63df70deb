/*
 * One row of TimeContent's list. It holds the display Texts, plus raw strings that TimeContent
 * copies back into its edit form. Selection is shown by toggling selGb. Row buttons are forwarded
 * as events: sel carries m_index, while delect, edit and active carry m_id.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeContentItem : MonoBehaviour
{
    public Text numText;
    public Text title;
    public Text time;
    public Text holdtime;
    public Text movieid;
    public Text elementid;
    public string movieidStr;
    public string timeMinStr;
    public string timeSecondStr;
    public string holdTimeStr;
    /// <summary>
    /// m_id is the server id passed by delete, edit and active. m_index is the list position passed
    /// by sel. TimeContent sets both when it builds the row.
    /// </summary>
    public string m_id = "-1";
    public int m_index = -1;
    public GameObject selGb;
    public bool isSel;

    public delegate void Delect(string mid);
    public event Delect delect;
    public delegate void Edit(string mid);
    public event Edit edit;
    public delegate void Active(string mid);
    public event Active active;

    public delegate void Sel(int index);
    public event Sel sel;

    // Use this for initialization
    void Start()
    {

    }


    /// <summary>
    /// Does the same thing as SetSel, toggling selGb and isSel together. TimeContent calls SetSel.
    /// </summary>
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
    /// <summary>
    /// Each click handler checks its event for null, so a row with no subscriber does nothing when
    /// clicked.
    /// </summary>
    public void click()
    {

        if (sel != null)
        {
            sel(m_index);
        }
    }
    public void SetSel(bool selected)
    {
        if (!selected)
        {
            selGb.SetActive(false);
            isSel = false;
        }
        else
        {
            selGb.SetActive(true);
            isSel = true;
        }
    }
    public void click_delect()
    {

        if (delect != null)
        {
            delect(m_id);
        }
    }
    public void click_edit()
    {

        if (edit != null)
        {
            edit(m_id);
        }
    }
    public void click_active()
    {
        if (active != null)
        {
            active(m_id);
        }
    }
}
