/*
 * Runs a single chat window for the arena screens. Each frame, Update reads the page keys to
 * scroll, the ChatEnable button to focus the input, and Submit to parse the typed line. Lines
 * starting with "/" become private messages. Lines starting with "#" are commands: whereis is
 * answered locally and the rest go to the server. Any other line is echoed locally and sent as an
 * ArenasChatbox event. Every visible line goes through SendMessageToChat, which filters, escapes,
 * prefixes and colours it, adds a TMP_Text copy under chatPanel, and trims the list to
 * maxMessages. Scrolling runs in coroutines held in two fields, so a new scroll can stop the one
 * in flight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Riptide;

public  class ArenasChatManager : MonoBehaviour
{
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
    
	private PlayerManager localPlayerManager;
    private string playerName;
    private Color playerColor;

	[Header("Chat Options")]
    public int maxMessages = 50; 
    [SerializeField]
	private List<Message> messageList = new List<Message>();

    /// <summary>
    /// Held so a page key press can stop a pending snap to the bottom before it overrides the
    /// manual scroll.
    /// </summary>
    private IEnumerator autoScrollCoroutine;

	private IEnumerator scrollCoroutine;
    private static ArenasChatManager _singleton;
    public static ArenasChatManager Singleton 
	{
        get => _singleton;
        // Keeps the first instance registered. A later one is logged and its component destroyed,
        // leaving _singleton unchanged.
        private set 
		{
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ArenasChatManager instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }	
    private void Awake()
    {
        Singleton = this;
    }
	private void Start()
    {
        localPlayerManager = NetworkManager.Singleton.playerController.config;
    }
	
	/// <summary>
	/// Empties the window so it starts blank when re-enabled. The first two RectTransforms returned
	/// (the panel's own, which GetComponentsInChildren lists first, then the next one in hierarchy
	/// order) are kept and every later one is destroyed.
	/// </summary>
	void OnDisable()
	{
		int i = 0;
		
		foreach(RectTransform child in chatPanel.GetComponentsInChildren<RectTransform>())
		{
			if (i > 1)
			{
				Destroy(child.gameObject);
			}
			
			i++;
		}
		
		// Cleared to match the destroyed objects, so later trimming does not reach for lines that
		// no longer exist.
		Singleton.messageList.Clear();
    }
	private void ResetChatInputs()
	{
		Singleton.chatBox.text = "";
	}
    void Update()
    {	
		// Both page keys first stop any running scroll or auto-scroll so only one coroutine moves
		// the view. Page down passes -1 toward the bottom (0) and page up passes +1 toward the
		// top.
		if (Input.GetKeyDown("page down"))
		{
			if (autoScrollCoroutine != null)
			{
				StopCoroutine(autoScrollCoroutine);
			}
			
			if (scrollCoroutine != null)
			{
				StopCoroutine(scrollCoroutine);
			}
			
			scrollCoroutine = ScrollChat(-1f);
			StartCoroutine(scrollCoroutine);
		}
		
		if (Input.GetKeyDown("page up"))
		{
			if (autoScrollCoroutine != null)
			{
				StopCoroutine(autoScrollCoroutine);
			}
			
			if (scrollCoroutine != null)
			{
				StopCoroutine(scrollCoroutine);
			}
			
			scrollCoroutine = ScrollChat(1f);
			StartCoroutine(scrollCoroutine);
		}

        if (Input.GetButtonDown("ChatEnable"))
        {
			Singleton.chatBox.ActivateInputField();
			
        }
        // Submit clears UI focus and ends by emptying the input through ResetChatInputs, whether
        // the line was sent, rejected or blank.
        if (Input.GetButtonDown("Submit")) 
        {
            EventSystem.current.SetSelectedGameObject(null);
			
            string message = Singleton.chatBox.text.Trim();
			bool isNull = string.IsNullOrEmpty(message); //eg: null
			bool isEmpty = string.IsNullOrWhiteSpace(message); //eg: "", "\t", "\n"
			bool hasChars = (message.Length > 0); //eg "some message..."
			
			// After Trim, a whitespace-only line is empty, so it is dropped here without any
			// message.
			if(!isNull && !isEmpty && hasChars)
			{
				// Private message syntax is "/name text". Without a space IndexOf returns -1, and
				// nothing is sent or shown. For "/Ann hi" the index is 4, so the name is "Ann" and
				// the body " hi" trims to "hi".
				if (message.Substring(0, 1) == "/")
				{						
					int index = message.IndexOf(' ');
		
					if (index > 0)
					{
						
						string intendedRecipient = message.Substring(1, index - 1);
						PlayerPool localPlayerPool = NetworkManager.Singleton.playerPool;
						
						// The lookup uses the lowercased name, and any id not above zero is
						// reported as not online. The stored display name then replaces the typed
						// spelling in the shown text.
						int clientId = localPlayerPool.GetClientIdFromName(intendedRecipient.ToLower());
						if (clientId > 0)
						{
							if (clientId != NetworkManager.Singleton.client.Id) //self == not allowed
							{
								string privateMessageToSend = message.Substring(index).Trim();	
								intendedRecipient = localPlayerPool.players[clientId].info.displayName;
								
								string privateMessageToDisplay = ">> " + intendedRecipient + ": " + privateMessageToSend;

								Singleton.SendMessageToChat(privateMessageToDisplay, Message.MessageType.privateMessage);
								
								// The payload is the recipient id as a ushort followed by the
								// text, an order the reader of PrivateMessage must follow. The
								// local echo is added before this send.
								Riptide.Message unreliablePrivateMessage = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.PrivateMessage, true);
								
								unreliablePrivateMessage.AddUShort((ushort)clientId);
								unreliablePrivateMessage.AddString(privateMessageToSend);
								
								NetworkManager.Singleton.SendIfConnected(unreliablePrivateMessage);
							}
							else //inform user that sending private message to self isn't allowed
							{
								string privateMessageNotSentError = "Message error: cannot send to self";
								
								Singleton.SendMessageToChat(privateMessageNotSentError, Message.MessageType.info);
								
							}
						}
						else //inform user that said player isnt online
						{
							string privateMessageNotSentError = "User " + intendedRecipient + " is currently not online";
							
							Singleton.SendMessageToChat(privateMessageNotSentError, Message.MessageType.info);
						}
					}
				}
				else if(message.Substring(0, 1) == "#") //commands
				{
					// Splits "#cmd args" at the first space. "#kick bob" gives ("kick", "bob"),
					// while "#help" with no space gives ("help", " "), the placeholder explained
					// below.
					int index = message.IndexOf(' ');
		
					(string command, string inputString) parsedInput = (index > 0)?(message.Substring(1, index - 1), message.Substring(index).Trim()):(message.Substring(1), " ");
					
					if(parsedInput.command.ToLower() == "whereis")
					{
						string intendedRecipient = (index > 0) ? message.Substring(index).Trim() : "";
						PlayerPool localPlayerPool = NetworkManager.Singleton.playerPool;
						
						int clientId = localPlayerPool.GetClientIdFromName(intendedRecipient.ToLower());
						if (clientId > 0)
						{
							if (clientId != NetworkManager.Singleton.client.Id) //self == not allowed
							{
								intendedRecipient = localPlayerPool.players[clientId].info.displayName;
								int location = localPlayerPool.players[clientId].info.location;
								string whereisMessage = intendedRecipient + " is ";
		
							    // Codes 127, 126 and 125 are tested before the general above-9
							    // branch, so they are never handed to LocationModeString. Code 1
							    // is the lobby, and every other value, including 0 and 2 to 9,
							    // gets the generic text.
							    if (location == 127)
								{
									whereisMessage += "currently viewing a team roster";
								}
								else if (location == 126 
								                  || location == 125)
								{
									whereisMessage += "currently viewing the highscores";
								}
								else if (location > 9)
								{
									whereisMessage += "in " + ArenaPool.Singleton.LocationModeString(location);
								}
								else if (location == 1)
								{
									whereisMessage += "in the Control Center Lobby";
								}
								else
								{
									whereisMessage += "in a not yet disclosed location";
								}
								
								Singleton.SendMessageToChat(whereisMessage, Message.MessageType.info);
								
							}
							else //inform user that asking for own location isn't needed
							{
								string selfReplyMessage = "You are in the Rezarus space-time continuum!";
								
								Singleton.SendMessageToChat(selfReplyMessage, Message.MessageType.info);
								
							}
						}
						else //inform user that said player isnt online
						{
							string selfReplyMessage = "User " + intendedRecipient + " is currently not online";
							
							Singleton.SendMessageToChat(selfReplyMessage, Message.MessageType.info);
						}
					}
					else
					{
						//if there is no command input, the value passed to the args is:
						/* " " - this is to make it simple to deserialize and keep the function blind 
						 * of having to know what type of command it was that can be supplied with the string
						 */
						//can't use the string.empty as it would throw a null argument exception error
						//some commands need the value to be an int or Vector3/Vector2
						Riptide.Message commandMessageToServer = NetworkManager.Singleton.NewClientCommand(parsedInput.command, parsedInput.inputString, true);
						
						// A null from NewClientCommand is taken as an unknown command or an
						// argument it could not parse, and only a non-null message is sent.
						if (!(commandMessageToServer is null))
						{
							NetworkManager.Singleton.SendIfConnected(commandMessageToServer);
						}
						else//inform user that there is either not a command or not a valid parse
						{
							string commandError = "Error: either #" + parsedInput.command + " is not a valid command or " 
																	+ parsedInput.inputString + " cannot be parsed";
							
							// rename gets its own explanation in place of the generic error text.
							if(parsedInput.command.ToLower() == "rename")
							{
								commandError = "Error: renaming may only be requested in the control center lobby";
							}
							
							Singleton.SendMessageToChat(commandError, Message.MessageType.info);
						}
					}
					
				}
				else
				{
					
					// Plain chat is echoed locally with no sender id, so it is prefixed with the
					// local display name and plays no chat sound.
					Singleton.SendMessageToChat(message, Message.MessageType.playerMessage); //this is to send the info to the user's own chat
					
					Riptide.Message messageToSend = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.ArenasChatbox, true);
                    messageToSend.AddString(message);
                
					NetworkManager.Singleton.SendIfConnected(messageToSend);
	                
				}
			}
			
			ResetChatInputs();
        }
    }

    public void SendMessageToChat(string message, Message.MessageType messageType = Message.MessageType.info, ushort fromClientId = 0)
    {
		uint serverPId = NetworkManager.Singleton.playerPool.players[fromClientId].info.serverPId;
		
		// Ignored senders are dropped before anything else, so they produce no line and no
		// auto-scroll.
		if(NetworkManager.Singleton.ignoredPlayerIds.Contains(serverPId))
		{
			return; //this client will ignore a player in the ArenasChatbox
		}

		if (message != "") //checks if messages aren't empty
		{
            // Only one line is removed per call, which holds the count at maxMessages because each
            // call adds at most one.
            if (Singleton.messageList.Count >= Singleton.maxMessages)
            {
                Destroy(Singleton.messageList[0].textObject.gameObject);
                Singleton.messageList.Remove(Singleton.messageList[0]);
            }

            Message chatMessage = new Message(); //sets new message
			
			// Filtering runs before escaping, so the filter sees the raw text. Only player, team
			// and private text is escaped, so info and bounty lines keep any tags they carry.
			if(UserPrefs.Singleton.userOptions.ChatProfanityFilter)
			{
				message = ProfanityController.Singleton.FilterSentence(message);
			}

			if(messageType == Message.MessageType.playerMessage
			   || messageType == Message.MessageType.teamMessage
			   || messageType == Message.MessageType.privateMessage)
			{
				message = EscapeRichText(message);
			}

            string playerName = (fromClientId==0)?
									NetworkManager.Singleton.playerPool.localPlayerManager.info.displayName : NetworkManager.Singleton.playerPool.getName(fromClientId);
            
			chatMessage.text = message; 
            bool prefixName = true; //posesses the ability to preface the name depending on the message type
			
            switch (messageType)
            {
                case Message.MessageType.info:
                case Message.MessageType.bountyAlert:
					prefixName = false;
                    break;
            }
			
			// Non-private prefixed lines wrap the body in white so only the name shows the type
			// colour, while private lines keep the private colour throughout. Local private echoes
			// skip the prefix because their text already reads ">> name: body".
			bool privateMessage = (messageType == Message.MessageType.privateMessage);
			
			if(messageType == Message.MessageType.privateMessage && fromClientId == 0)
			{
				prefixName = false;
			}
			
			if(privateMessage)
			{
				chatMessage.text = prefixName ?  EscapeRichText(playerName) + ": " + message : message;
			}
			else
			{
				chatMessage.text = prefixName ?  EscapeRichText(playerName) + ": <color=white>" + message + "</color>" : message;
			}
            
            GameObject newText = Instantiate(textObject, Singleton.chatPanel.transform);
            chatMessage.textObject = newText.GetComponent<TMP_Text>();
            chatMessage.textObject.text = chatMessage.text;
            chatMessage.textObject.color = Singleton.MessageTypeColor(messageType);
            Singleton.messageList.Add(chatMessage);

			// Only lines from another client play the chat sound; local echoes and system lines
			// stay silent.
			if(fromClientId != 0)
			{
				NetworkManager.Singleton.playerController.playerSounds.chat.Play();
			}

		}
		
		// Auto-scrolls only when the view is already at the bottom, so a player reading older
		// lines is not pulled down. This check runs even when the message was empty.
		if (Singleton.scrollRect.normalizedPosition.y < 0.0001f) //condition for if it's close enough to the bottom
		{	
			autoScrollCoroutine = Singleton.AutoScrollChat();
			StartCoroutine(autoScrollCoroutine);
		}
    }

    /// <summary>
    /// Inserts a zero-width space after every "&lt;" so TextMeshPro no longer reads a tag:
    /// "&lt;b&gt;hi" is shown literally rather than bold. Null or empty input is returned
    /// unchanged.
    /// </summary>
    private static string EscapeRichText(string text)
    {
        return string.IsNullOrEmpty(text) ? text : text.Replace("<", "<\u200B");
    }

    Color MessageTypeColor(Message.MessageType messageType)
    {
        // Types without a case below fall back to yellow. Team lines take the local player's radar
        // colour.
        Color color = Color.yellow;
		
        switch (messageType)
        {		
			case Message.MessageType.playerMessage:
				color = playerMessageColor;
				break;
			case Message.MessageType.teamMessage:
				// Team lines use the local player's radar colour, as in the arena chat.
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
	
	
	
	IEnumerator AutoScrollChat() 
	{
		// Waiting for the end of the frame lets the layout include the line just added before the
		// view is pinned to the bottom (y = 0).
		yield return new WaitForEndOfFrame();
		Singleton.scrollRect.normalizedPosition = new Vector2(Singleton.scrollRect.normalizedPosition.x,0);
        
    }
	
	/// <summary>
	/// Moves one fifth of the scroll range per press and clamps to 0..0.99. From 0.9, page up gives
	/// 1.1, clamped to 0.99. From 0.1, page down gives -0.1, clamped to 0.
	/// </summary>
	IEnumerator ScrollChat(float direction) 
    {
		yield return new WaitForEndOfFrame();
		
		float currentHeight = Singleton.scrollRect.normalizedPosition.y;
		currentHeight += 0.2f * direction; //this is the 2 gate clamp, 2 / 10 == 0.2
        
		currentHeight = Mathf.Clamp(currentHeight, 0, 0.99f);
		Singleton.scrollRect.normalizedPosition = new Vector2(Singleton.scrollRect.normalizedPosition.x,currentHeight);
		
    }
}
