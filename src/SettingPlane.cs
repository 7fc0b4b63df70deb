/*
 * A settings panel. Start fills four input fields from PlayerPrefs, and click_save writes them
 * back, raises save, then destroys the panel's own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingPlane : MonoBehaviour
{
    public InputField serverurl;
    public InputField apino;
    public InputField sizeease;
    public InputField issize;
    public delegate void Save();
    public event Save save;

    void Start()
    {
        serverurl.text = PlayerPrefs.GetString("serverurl");
        apino.text = PlayerPrefs.GetString("apino");
        // A missing key reads as 0, so the field then shows "0".
        sizeease.text = PlayerPrefs.GetFloat("sizeease").ToString();
        issize.text = PlayerPrefs.GetString("issize");
    }

    public void click_save()
    {
        PlayerPrefs.SetString("serverurl", serverurl.text);
        PlayerPrefs.SetString("apino", apino.text);
        float ease;
        // Text that is not a float leaves the stored sizeease as it was, while the other three
        // values are saved as typed.
        if (float.TryParse(sizeease.text, out ease))
        {
            PlayerPrefs.SetFloat("sizeease", ease);
        }
        PlayerPrefs.SetString("issize", issize.text);
        print("setting saved");
        if (save != null)
        {
            save();
        }
        Destroy(gameObject);
    }
}
