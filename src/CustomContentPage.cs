/*
 * Lets the user type text and send it over UDP as a ralsatia#content# message to send_ip and
 * send_port, which the owner sets; going back raises closePage and destroys the page.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomContentPage : MonoBehaviour {

    public Text m_title;
    public InputField m_input;
    public delegate void ClosePage();
    public event ClosePage closePage;

    public string send_ip;
    public int send_port;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public void SetTitle(string str) {
        m_title.text = str;
    }


    public void click() {

        // The typed text is appended unchanged, so an empty input still sends the bare prefix.
        string str = "ralsatia#content#" + m_input.text;
        print(str);
        print(send_ip);
        print(send_port);
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>()
                       .SendUdpString(
                       send_ip,
                       send_port, str);
    }

    public void click_back() {
        if (closePage != null) {
            closePage();
        }
        Destroy(this.gameObject); 
    }
}
