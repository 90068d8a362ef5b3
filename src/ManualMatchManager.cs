/*
 * Runs the connection menu. The name, address and port fields feed NetworkManager.Connect, either
 * as a host or as a client, and LAN discovery fills the address field from the first broadcast it
 * hears. Start subscribes to the network manager's connect and disconnect events, so that
 * singleton must already exist. On connect the menu hides itself and gameplay audio starts. On
 * disconnect the active scene is reloaded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class ManualMatchManager : NetworkDiscovery
{
    [SerializeField]
    private InputField nameField;
    [SerializeField]
    private InputField addressField;
    [SerializeField]
    private InputField portField;
    [SerializeField]
    private GameplayManager manager;

    private void Start()
    {
        NetworkManager.instance.onConnected += OnConnected;
        NetworkManager.instance.onDisconnect += OnDisconnect;

        AudioManager.instance.SetState(AUDIOSTATES.MENU);

        Initialize();
        showGUI = false;
    }

    void OnConnected(int playerID)
    {
        gameObject.SetActive(false);
        AudioManager.instance.SetState(AUDIOSTATES.GAMEPLAY);
    }

    void OnDisconnect(int id)
    {
        manager.myName = nameField.text;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    //create a new host and advertise it
    public void StartServer()
    {
        manager.myName = nameField.text;
        // int.Parse throws a FormatException if the port field doesn't hold a whole number, so the
        // network manager is never called.
        NetworkManager.instance.Connect(addressField.text, int.Parse(portField.text), true);
    }

    //normal client
    public void Connect()
    {
        manager.myName = nameField.text;
        NetworkManager.instance.Connect(addressField.text, int.Parse(portField.text), false);
    }

    public override void OnReceivedBroadcast(string fromAddress, string data)
    {
        addressField.text = fromAddress;
        // Only the first broadcast heard is used: once its sender's address is copied into the
        // field, listening stops.
        StopBroadcast();
    }

    public void FindServer()
    {
        //this needs to be an available port on the client's NETWORK, so set it to an offset of the current socket port
        broadcastKey = 112;
        // Key 112 and port + 1 must match what NetworkManager.SetupHost advertises with. For
        // example, a typed port of 5000 listens on 5001.
        broadcastPort = int.Parse(portField.text) + 1;
        StartAsClient();
    }
}
