/*
 * Runs the lobby chat panel: each frame it reads the scroll keys, the chat-focus button and
 * Submit, and turns typed text into a local echo plus a network message. Every line, local or
 * incoming, is rendered by SendMessageToChat. A line is kept both as a TMP text object under
 * chatPanel and as an entry in messageList, and the two are trimmed together. Scrolling runs in
 * coroutines that wait for end of frame so the layout has settled. A manual scroll stops any
 * pending auto-scroll, and most members are reached through the static Singleton set in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using Riptide;

/// <summary>
/// Pairs the display text with the TMP object that shows it, so trimming the list can destroy the
/// matching object; messageType picks the color in MessageTypeColor.
/// </summary>
[System.Serializable]
public class Message {
  public string text;
  public TMP_Text textObject;
  public enum MessageType { playerMessage, teamMessage, info, killMessage, privateMessage, moduleToggle, error, bountyAlert, weather };
  public MessageType messageType;
}

public class LobbyChatManager : MonoBehaviour {
  Controller playerController;
  string playerName;
  Color playerColor;

  /// <summary>
  /// At the cap, the oldest message and its text object are removed before each new one is added,
  /// so the count stays at maxMessages.
  /// </summary>
  [Header("Chat Options")]
  public int maxMessages = 100;

  [SerializeField] private List<Message> messageList = new List<Message>();

  [Header("Chat Objects")]
  public GameObject chatPanel;
  public GameObject textObject;
  public TMP_InputField chatBox;
  public ScrollRect scrollRect;

  [Header("Message Type Colors")]
  public Color playerMessageColor;
  public Color infoColor;
  public Color privateMessage;
  public Color bountyAlert;

  IEnumerator autoScrollCoroutine;
  IEnumerator scrollCoroutine;

  private static LobbyChatManager _singleton;
  public static LobbyChatManager Singleton {
    get => _singleton;
    // The first instance is kept; a different instance assigned later has that component
    // destroyed, and assigning the same instance again does nothing.
    private set {
      if (_singleton == null) {
        _singleton = value;
      } else if (_singleton != value) {
        Debug.Log($"{nameof(LobbyChatManager)} instance already exists, destroying duplicate!");
        Destroy(value);
      }
    }
  }
  private void Awake() => Singleton = this;

  Controller localPlayerController;
  PlayerManager localPlayerManager;

  private void Start() {
    localPlayerController = NetworkManager.Singleton.playerController;
  }

  private void OnDisable() {
    ClearMessages();
  }

  /// <summary>
  /// GetComponentsInChildren returns the panel's own RectTransform first, so skipping indices 0 and
  /// 1 keeps the panel and its first descendant and destroys the rest before the list is emptied.
  /// </summary>
  public void ClearMessages() {
    int i = 0;
    foreach (RectTransform child in chatPanel.GetComponentsInChildren<RectTransform>()) {
        if (i > 1) {
            Destroy(child.gameObject);
        }
        i += 1;
    }
    Singleton.messageList.Clear();
  }

  void ResetChatInputs() {
    Singleton.chatBox.text = "";
  }

  private void Update() {
    // The page keys cancel auto-scroll and any earlier step so a pending snap to the bottom cannot
    // override the manual move; -1 moves toward the bottom and 1 toward the top.
    if (Input.GetKeyDown("page down")) {
      if (autoScrollCoroutine != null) StopCoroutine(autoScrollCoroutine);
      if (scrollCoroutine != null) StopCoroutine(scrollCoroutine);
      scrollCoroutine = ScrollChat(-1);
      StartCoroutine(scrollCoroutine);
    }
    if (Input.GetKeyDown("page up")) {
      if (autoScrollCoroutine != null) StopCoroutine(autoScrollCoroutine);
      if (scrollCoroutine != null) StopCoroutine(scrollCoroutine);
      scrollCoroutine = ScrollChat(1);
      StartCoroutine(scrollCoroutine);
    }

    if (Input.GetButtonDown("ChatEnable")) {
      Singleton.chatBox.ActivateInputField();
    }

    if (Input.GetButtonDown("Submit")) {
      // Selecting Current EventSystem, Select Null & prevent a Chatbox null-reference.
      EventSystem.current.SetSelectedGameObject(null);

      // Text that is empty after trimming is not sent, but the input box is still cleared at the
      // end of this branch.
      string sendMessage = Singleton.chatBox.text.Trim();
      bool isNullOrEmpty = string.IsNullOrEmpty(sendMessage);
      bool isNullOrWhiteSpace = string.IsNullOrWhiteSpace(sendMessage);
      bool lengthCheck = sendMessage.Length > 0;

      if (!isNullOrEmpty && !isNullOrWhiteSpace && lengthCheck) {
        // Whisper syntax is /name text, and without a space after the name nothing is sent.
        // Example: "/Alice hi there" gives spaceId 6, name "Alice" and text "hi there".
        if (sendMessage.Substring(0,1) == "/") {
          int spaceId = sendMessage.IndexOf(' ');
          if (spaceId > 0) {
            string firstWord = sendMessage.Substring(1, spaceId - 1);
            PlayerPool playerPool = NetworkManager.Singleton.playerPool;
            // The name is looked up in lowercase, and only an id above zero counts as an online
            // player.
            int toClientId = playerPool.GetClientIdFromName(firstWord.ToLower());
            if (toClientId > 0) {
              if (toClientId != NetworkManager.Singleton.client.Id) {
                string whisperMessage = sendMessage.Substring(spaceId).Trim();

                // The typed name is replaced by the stored display name so the local echo uses its
                // proper spelling.
                firstWord = playerPool.players[toClientId].info.displayName;
                string privateMessage = $">> {firstWord}: {whisperMessage}";
                // The local echo uses sender id 0, which hides both the sender prefix and the chat
                // sound; the network message carries the target id as a ushort, followed by the
                // text.
                Singleton.SendMessageToChat(privateMessage, Message.MessageType.privateMessage, 0);
                Riptide.Message message = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.PrivateMessage, true);
                message.AddUShort((ushort)toClientId);
                message.AddString(whisperMessage);
                NetworkManager.Singleton.SendIfConnected(message);
              } else {
                string failMessage = "Server Error: cannot send to self";
                Singleton.SendMessageToChat(failMessage, Message.MessageType.info, 0);
              }
            } else {
              string failMessage = $"User {firstWord} is currently not online";
              Singleton.SendMessageToChat(failMessage, Message.MessageType.info, 0);
            }
          }
        } else if (sendMessage.Substring(0,1) == "#") {
          int spaceId = sendMessage.IndexOf(' ');
          string command = spaceId > 0 ? sendMessage.Substring(1, spaceId-1) : sendMessage.Substring(1);
          // whereis is answered locally from the target's stored location code instead of being
          // sent to the server.
          if (command.ToLower() == "whereis") {
            string target = spaceId > 0 ? sendMessage.Substring(spaceId).Trim() : "";
            PlayerPool playerPool = NetworkManager.Singleton.playerPool;
            int toClientId = playerPool.GetClientIdFromName(target.ToLower());
            if (toClientId > 0) {
              if (toClientId != NetworkManager.Singleton.client.Id) {
                target = playerPool.players[toClientId].info.displayName;
                int location = playerPool.players[toClientId].info.location;
                string locationString = $"{target} is ";
                // The checks for 125 to 127 must stay before the > 9 branch, or those codes would
                // be passed to ArenaPool as arena locations.
                if (location == 127) {
                  locationString += "currently viewing a team roster";
                } else if (location == 126 || location == 125) {
                  locationString += "currently viewing the highscores";
                } else if (location > 9) {
                  locationString += "in " + ArenaPool.Singleton.LocationModeString(location);
                } else if (location == 1) {
                  locationString += "in the Control Center Lobby";
                } else {
                  locationString += "in a not yet disclosed location";
                }
                Singleton.SendMessageToChat(locationString, Message.MessageType.info, 0);
              } else {
                string failMessage = "You are in the Rezarus space-time continuum!";
                Singleton.SendMessageToChat(failMessage, Message.MessageType.info, 0);
              }
            } else {
              string failMessage = $"User {target} is currently not online";
              Singleton.SendMessageToChat(failMessage, Message.MessageType.info, 0);
            }
          } else {
            // Other commands go to NewClientCommand with the trimmed argument, or with a single
            // space when none was given; a null result is shown as an error line instead of being
            // sent.
            string inputString = spaceId > 0 ? sendMessage.Substring(spaceId).Trim() : " ";
            Riptide.Message message = NetworkManager.Singleton.NewClientCommand(command, inputString, true);
            if (message != null) {
              NetworkManager.Singleton.SendIfConnected(message);
            } else {
              string failMessage = $"Server Error: either #{command} is not a valid command or {inputString} cannot be parsed";
              Singleton.SendMessageToChat(failMessage, Message.MessageType.info, 0);
            }
          }
        } else {
          Singleton.SendMessageToChat(sendMessage, Message.MessageType.playerMessage, 0);
          Riptide.Message message = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.LobbyChatbox, true);
          message.AddString(sendMessage);
          NetworkManager.Singleton.SendIfConnected(message);
        }
      }

      ResetChatInputs();
    }
  }

  /// <summary>
  /// Shows one chat line for both local echoes and other clients' messages; fromClientId indexes
  /// playerPool.players, so that id must have an entry there, even when it is 0.
  /// </summary>
  public void SendMessageToChat(string message, Message.MessageType messageType = Message.MessageType.info, ushort fromClientId = 0) {
    uint serverPlayerId = NetworkManager.Singleton.playerPool.players[fromClientId].info.serverPId;
    // Lines whose sender's server player id is on the ignore list are dropped before anything
    // else, including the auto-scroll check.
    if (NetworkManager.Singleton.ignoredPlayerIds.Contains(serverPlayerId)) {
      return;
    }

    // An empty string adds no line but still reaches the auto-scroll check below.
    if (message != "") {
      // Reached Max Message
      if (Singleton.messageList.Count >= Singleton.maxMessages) {
        Destroy(Singleton.messageList[0].textObject.gameObject);
        Singleton.messageList.Remove(Singleton.messageList[0]);
      }

      Message newMessage = new Message();

      // Filtering happens before formatting, so only the message body is filtered and the sender
      // name is not.
      if (UserPrefs.Singleton.userOptions.ChatProfanityFilter) {
        message = ProfanityController.Singleton.FilterSentence(message);
      }

      // Id 0 resolves to the local player's display name and other ids go through
      // playerPool.getName; id 4095 is then shown as "Server".
      string senderName = fromClientId == 0 && fromClientId < 100
        ? NetworkManager.Singleton.playerPool.localPlayerManager.info.displayName
        : NetworkManager.Singleton.playerPool.getName(fromClientId);
      if (fromClientId == 4095) senderName = "Server";

      newMessage.text = message;

      // info and bountyAlert lines never show a sender, and a private line from id 0 arrives
      // already formatted by the caller as ">> name: text".
      bool showSender = true;
      if (messageType == Message.MessageType.info ||
        messageType == Message.MessageType.bountyAlert) {
        showSender = false;
      }
      bool privateMessageType = messageType == Message.MessageType.privateMessage;
      if (messageType == Message.MessageType.privateMessage && fromClientId == 0) {
        showSender = false;
      }
      if (privateMessageType) {
        newMessage.text = showSender
          ? $"{senderName}: {message}"
          : message;
      } else {
        // Outside private messages the body is wrapped in a white color tag, so only the sender
        // prefix takes the type color. Example: "Bob: <color=white>hi</color>".
        newMessage.text = showSender
          ? $"{senderName}: <color=white>{message}</color>"
          : message;
      }
      GameObject newText = Instantiate(textObject, Singleton.chatPanel.transform);
      newMessage.textObject = newText.GetComponent<TMP_Text>();
      newMessage.textObject.text = newMessage.text;
      newMessage.textObject.color = Singleton.MessageTypeColor(messageType);
      Singleton.messageList.Add(newMessage);

      // play a chat noise
      if (fromClientId != 0) {
        NetworkManager.Singleton.playerController.playerSounds.chat.Play();
      }
    }

    // Auto scroll to the latest message
    if (Singleton.scrollRect.normalizedPosition.y < 0.0001f) {
        // Auto-scroll runs only when the view was already at the bottom (normalized y near 0), so
        // a reader who has scrolled up keeps their place.
        autoScrollCoroutine = Singleton.AutoScrollChat();
        StartCoroutine(autoScrollCoroutine);
    }
  }

  Color MessageTypeColor(Message.MessageType messageType) {
    // Types without a case (killMessage, moduleToggle, error, weather) fall back to yellow, and
    // team lines use the radar color of the local player's colorId.
    Color color = Color.yellow;
    switch (messageType) {
      case Message.MessageType.playerMessage:
        color = playerMessageColor;
        break;
      case Message.MessageType.teamMessage:
        color = ColorConversion.getRGBRadarColor(NetworkManager.Singleton.playerPool.localPlayerManager.color.colorId);
        break;
      case Message.MessageType.info:
        color = infoColor;
        break;
      case Message.MessageType.privateMessage:
        color = privateMessage;
        break;
      case Message.MessageType.bountyAlert:
        color = bountyAlert;
        break;
    }
    return color;
  }

  IEnumerator AutoScrollChat() {
    // Yield and scroll to the end at the next frame.
    yield return new WaitForEndOfFrame();
    // Runs after layout so the new line is included before the view snaps to the bottom.
    Singleton.scrollRect.normalizedPosition = new Vector2(Singleton.scrollRect.normalizedPosition.x, 0.0f);
  }

  IEnumerator ScrollChat(float direction) {
    // Yield and scroll by a fixed step at the next frame.
    yield return new WaitForEndOfFrame();
    // Each step moves 0.2 of the normalized range, clamped to 0 through 0.99. Example: at 0.9,
    // page up gives 1.1, which is clamped to 0.99.
    float targetYPosition = Singleton.scrollRect.normalizedPosition.y;
    targetYPosition += 0.2f * direction;
    targetYPosition = Mathf.Clamp(targetYPosition, 0.0f, 0.99f);
    Singleton.scrollRect.normalizedPosition = new Vector2(Singleton.scrollRect.normalizedPosition.x, targetYPosition);
  }
}
