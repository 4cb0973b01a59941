using UnityEngine;

/// <summary>
/// The chat of free-ride matches. Messages go to every player of the room as an RPC through the
/// PhotonView beside it, and each one received becomes a label row under UIObject's chat grid.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class PhotonChat : Photon.MonoBehaviour
{
    public static PhotonChat Instance;

    /// <summary>
    /// The row prefab, a UILabel added under UIObject.instance.chatGrid for every message.
    /// </summary>
    public GameObject originalChatCell;

    /// <summary>
    /// Messages received while the chat panel is closed. The views clear it when the panel opens
    /// or closes.
    /// </summary>
    [HideInInspector] public int newMsgsCount;
    /// <summary>
    /// A banned player sends nothing; received messages are still shown until Disconnect.
    /// </summary>
    [HideInInspector] public bool banned;

    bool chatEnded;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Sends the chat input's text to the room and clears the input. An empty input sends nothing.
    /// </summary>
    public void GuiSendsMsg()
    {
        string msg = UIObject.instance.chatInput.value;
        UIObject.instance.chatInput.value = string.Empty;

        if (banned || chatEnded || string.IsNullOrEmpty(msg))
            return;

        photonView.RPC("ChatMessage", PhotonTargets.All, msg);
    }

    public void SendBan(string playerName)
    {
        SendNotice("PlayerBanned", playerName);
    }

    public void SendFriendAdd(string playerName)
    {
        SendNotice("FriendAdded", playerName);
    }

    /// <summary>
    /// Ends this player's chat: nothing more is sent or shown.
    /// </summary>
    public void Disconnect()
    {
        chatEnded = true;
    }

    /// <summary>
    /// Notices carry the Localization key, so every player reads them in their own language.
    /// </summary>
    void SendNotice(string key, string playerName)
    {
        if (banned || chatEnded)
            return;

        photonView.RPC("ChatNotice", PhotonTargets.All, key, playerName);
    }

    [PunRPC]
    void ChatMessage(string msg, PhotonMessageInfo info)
    {
        AddRow((info.sender != null ? info.sender.name : string.Empty) + ": " + msg);
    }

    [PunRPC]
    void ChatNotice(string key, string playerName)
    {
        AddRow(Localization.Get(key) + playerName);
    }

    void AddRow(string text)
    {
        if (chatEnded)
            return;

        GameObject row = NGUITools.AddChild(UIObject.instance.chatGrid, originalChatCell);
        row.GetComponent<UILabel>().text = text;
        UIObject.instance.chatGrid.GetComponent<UIGrid>().Reposition();

        if (!UIObject.instance.chatPanel.activeSelf)
            newMsgsCount++;
    }
}
