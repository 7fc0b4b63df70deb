/*
 * Wires its Button to send OneVal through keyDown. At Start, it stores the texts of its first two
 * child Text components as OneVal and TwoVal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Y_KeyboardItem : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { Onclick(); });
        tex1= gameObject.transform.GetChild(0).GetComponent<Text>();
        tex2 = gameObject.transform.GetChild(1).GetComponent<Text>();
        OneVal = tex1.text;
        TwoVal = tex2.text;
    }

    public string OneVal;
    public string TwoVal;
    public Text tex1;
    public Text tex2;

    public delegate void KeyDown(string keystr);
    public event KeyDown keyDown;
    public void Onclick()
    {
        
        // Sends the stored first value, not the label currently shown.
        if (keyDown != null) keyDown(OneVal);
    }
}
