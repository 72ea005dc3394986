/*
 * Runs the in-arena chat, with separate arena and team inputs, welcome and weather lines, and page
 * key scrolling. Each frame, Update calls isPlayerChatting, which opens one of the two inputs on
 * its keybinding and parses a submitted line into a private message, a local command, a server
 * command or a plain chat event. It then records in the controller whether the player is typing.
 * EnterArena posts the welcome lines and resets the inputs; LeaveArena empties the panel, stops
 * the scroll coroutines and resets the scroll position. Every displayed line goes through
 * SendMessageToChat, which caps the panel at maxMessages.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Enviro;
using Riptide;

public class ChatManager : MonoBehaviour
{
	
	/// <summary>
	/// Set true by EnterArena and false by LeaveArena.
	/// </summary>
	public bool init = false;
	
    [Header("Chat Objects")]
    public GameObject chatPanel;
    public GameObject textObject;
	public ScrollRect scrollRect;
    [Header("Chat Inputs")]
    public TMP_InputField arenaChatInput;
    public TMP_InputField teamChatInput;

    [Header("Message Type Colors")]
    public Color playerMessage;
    public Color info;
    public Color killMessage;
    public Color privateMessage;
    public Color moduleToggle;
    public Color error;
    public Color bountyAlert;
	public Color weather;

	private Controller playerController;

    private string playerName;
    private Color playerColor;
    [SerializeField]
    private bool arenaChatEnabled = false;
    [SerializeField]
    private bool teamChatEnabled = false;
	
	[Header("Chat Options")]
    public int maxMessages = 100; 
    [SerializeField]
	private List<Message> messageList = new List<Message>();
	
	//Scrolling - Auto Scrolling and Page Up / Page Down
    IEnumerator autoScrollCoroutine;
	IEnumerator scrollCoroutine;

    private static ChatManager _singleton = null;

    private Controller localPlayerController;
	
	private PlayerManager localPlayerManager;
    public static ChatManager Singleton
    {
        get
        {
            return _singleton;
        }
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ChatManager instance already exists, destroying duplicate!");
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
		localPlayerController = NetworkManager.Singleton.playerController;
		localPlayerManager = localPlayerController.config;
    }
	
	/// <summary>
	/// Builds a four-digit time from the hour alone, so the minutes are always 00. Hour 7 gives
	/// "700", padded to "0700"; hour 13 gives "1300". Hours 0–3 and 20–23 are night, 4–7 morning,
	/// 8–15 day and 16–19 evening, and 24 or more falls to the error text. The line is posted as
	/// weather, which carries no name prefix.
	/// </summary>
	public void GetWeather()
	{
		//Current Time
		int hours = EnviroManager.instance.Time.hours; //its a number between 0 and 24.
		
		string time = hours.ToString() + "00";
		if (hours < 10)
		{
			time = "0" + time;
		}
		
		string timeOfDay = "The approximate time is " + time + " hours ";
		
		if (hours < 4)
		{
			timeOfDay += "night";
		}
		else if (hours < 8)
		{
			timeOfDay += "morning";
		}
		else if (hours < 16)
		{
			timeOfDay += "day";
		}
		else if (hours < 20)
		{
			timeOfDay += "evening";
		}
		else if (hours < 24)
		{
			timeOfDay += "night";
		}
		else
		{
			timeOfDay += "[ERROR PLEASE REPORT]";
		}
		
		Singleton.SendMessageToChat(timeOfDay, Message.MessageType.weather);
	}
	
    /// <summary>
    /// Posts the join line for the local player and the key hints. The radar hint appears only in
    /// practice arenas and shows the saved key text. The team input's caret takes the local
    /// player's radar colour, the same colour MessageTypeColor gives team lines, and the inputs are
    /// reset to the idle state.
    /// </summary>
    public void EnterArena()
    {	
	    Singleton.SendMessageToChat(NetworkManager.Singleton.playerPool.localPlayerManager.info.displayName + " has joined the arena", Message.MessageType.info);
	    Singleton.SendMessageToChat(">> Press [<color=green>Alt+Q</color>] to exit to the lobby <<", Message.MessageType.info);
	    Singleton.SendMessageToChat(">> [<color=green>Alt+Enter</color>] to toggle windowed and fullscreen <<", Message.MessageType.info);
	    Singleton.SendMessageToChat(">> [<color=green>F3</color>] to show and or edit the keyboard controls <<", Message.MessageType.info);
	    Singleton.SendMessageToChat(">> [<color=green>F4</color>] to toggle graphics, chat and other options <<", Message.MessageType.info);
		
		if (ArenaPool.Singleton.isPracticeWarsArena)
		{
			string radarKey = CustomInputManager.Singleton.savedKeys.RadarBotTarget;
			Singleton.SendMessageToChat(">> [<color=green>" + radarKey + "</color>] to toggle between bot and player focused radar <<", Message.MessageType.info);
		}

		GetWeather();
		teamChatInput.caretColor = ColorConversion.getRGBRadarColor(NetworkManager.Singleton.playerPool.localPlayerManager.color.colorId);
		init = true;
		
		ResetChatInputs();
    }
	public void LeaveArena()
	{
		// The first two RectTransforms found (the panel's own comes first) stay, and every later
		// one is destroyed. The list is then cleared so trimming never reaches destroyed lines.
		int i = 0;
		
		foreach(RectTransform child in chatPanel.GetComponentsInChildren<RectTransform>())
		{
			if (i > 1)
			{
				Destroy(child.gameObject);
			}
			
			i++;
		}
		
		Singleton.messageList.Clear();
		
        // Running coroutines are stopped so a pending scroll cannot move the view after the reset
        // below.
        if (scrollCoroutine != null)
		{
			StopCoroutine (scrollCoroutine);
		}
		
        if (autoScrollCoroutine != null)
		{
			StopCoroutine (autoScrollCoroutine);
		}
		
		//also resets the horizontal
		foreach (Scrollbar item in scrollRect.GetComponentsInChildren<Scrollbar>()) 
		{
			item.value = 1f;
		}
		// Vertical 0 is the bottom, where SendMessageToChat's auto-scroll check passes again.
		Singleton.scrollRect.verticalNormalizedPosition = 0f;
		
		init = false;
	}
	
	/// <summary>
	/// Moves one scroll step toward the bottom, the same as page down, after stopping any running
	/// scroll so only one coroutine moves the view.
	/// </summary>
	public void ScrollToBottom()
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
    void Update()
    {
		Singleton.isPlayerChatting();

		if (Input.GetKeyDown("page down"))
		{
			ScrollToBottom();
		}
		
		// Page up stops any scroll in flight and moves one step toward the top.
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
    }
	
	
    /// <summary>
    /// fromClientId 0 marks a local line named after the local player; any other id names the
    /// sender through getName.
    /// </summary>
    public void SendMessageToChat(string message, Message.MessageType messageType = Message.MessageType.info, ushort fromClientId = 0)
    {
		uint serverPId = NetworkManager.Singleton.playerPool.players[fromClientId].info.serverPId;
		
		// Ignored senders are dropped before anything is added or scrolled.
		if(NetworkManager.Singleton.ignoredPlayerIds.Contains(serverPId))
		{
			return; //this client will ignore a player in the playerChat
		}

		if (message != "") //checks if messages aren't empty
		{
            // At most one line is removed per call, which is enough because each call adds at most
            // one.
            if (Singleton.messageList.Count >= Singleton.maxMessages)
            {
                Destroy(Singleton.messageList[0].textObject.gameObject);
                Singleton.messageList.Remove(Singleton.messageList[0]);
            }
            Message chatMessage = new Message(); //sets new message
			
			// Filtering precedes escaping. Only player, team and private text is escaped, so
			// system lines such as the key hints in EnterArena keep their <color> tags.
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

            string playerName = (fromClientId == 0) ?
                                    NetworkManager.Singleton.playerPool.localPlayerManager.info.displayName :
				                        NetworkManager.Singleton.playerPool.getName(fromClientId);
            
			chatMessage.text = message; 
            bool prefixName = true; //posesses the ability to preface the name depending on the message type
			
            // System types show no name. A local private echo also skips it, because its text
            // already starts ">> name:".
            switch (messageType)
            {
                case Message.MessageType.info:
                case Message.MessageType.moduleToggle:
                case Message.MessageType.error:
                case Message.MessageType.killMessage:
                case Message.MessageType.bountyAlert:
				case Message.MessageType.weather:
					prefixName = false;
                    break;
            }
			
			
			if(messageType == Message.MessageType.privateMessage && fromClientId == 0)
			{
				prefixName = false;
			}

			// The prefixed name is escaped too, so a display name containing "<" cannot open a
			// tag.
			chatMessage.text = prefixName ?  EscapeRichText(playerName) + ": " + message : message;
 
            GameObject newText = Instantiate(textObject, Singleton.chatPanel.transform);
            chatMessage.textObject = newText.GetComponent<TMP_Text>();
            chatMessage.textObject.text = chatMessage.text;
            chatMessage.textObject.color = Singleton.MessageTypeColor(messageType);
            Singleton.messageList.Add(chatMessage);
			
		}
		
		// Auto-scrolls only when already at the bottom, so reading older lines is not interrupted.
		// This runs even for an empty message.
		if (Singleton.scrollRect.normalizedPosition.y < 0.0001f) //condition for if it's close enough to the bottom
		{	
			autoScrollCoroutine = Singleton.AutoScrollChat();
			StartCoroutine(autoScrollCoroutine);
		}
    }

    /// <summary>
    /// A zero-width space after each "&lt;" stops TextMeshPro from parsing tags, so "&lt;b&gt;x"
    /// shows literally. Null or empty input is returned unchanged.
    /// </summary>
    private static string EscapeRichText(string text)
    {
        return string.IsNullOrEmpty(text) ? text : text.Replace("<", "<\u200B");
    }

    Color MessageTypeColor(Message.MessageType messageType)
    {
        // Any type without a case below falls back to the info colour. Team lines use the local
        // player's radar colour, matching the team input caret.
        Color color = info;
		
        switch (messageType)
        {		
			case Message.MessageType.playerMessage:
				color = playerMessage;
				break;
			case Message.MessageType.teamMessage:
				color = ColorConversion.getRGBRadarColor(NetworkManager.Singleton.playerPool.localPlayerManager.color.colorId);
				break;
            case Message.MessageType.privateMessage:
                color = privateMessage;
                break;
            case Message.MessageType.killMessage:
				color = killMessage;
                break;
            case Message.MessageType.moduleToggle:
				color = moduleToggle;
                break;
            case Message.MessageType.error:
				color = error;
                break;
	        case Message.MessageType.bountyAlert:
				color = bountyAlert;
                break;
		   case Message.MessageType.weather:
				color = weather;
				break;
        }

        return color;
    }
    /// <summary>
    /// Leaves the arena input visible but unfocused and the team input hidden, with both texts
    /// empty and both mode flags off. Both opening keys start from this idle state.
    /// </summary>
    private void ResetChatInputs()
    {
        Singleton.arenaChatInput.text = "";
        Singleton.arenaChatInput.gameObject.SetActive(true);
        arenaChatEnabled = false;

        Singleton.teamChatInput.text = "";
        Singleton.teamChatInput.gameObject.SetActive(false);
        teamChatEnabled = false;
    }
	
    private void isPlayerChatting()
    {
        // typingInChat is written at the end of the previous call, so an opening key pressed while
        // an input is already focused is ignored.
        bool notInteracting = !localPlayerController.typingInChat;
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.ChatActivate) && notInteracting && !teamChatEnabled)
        {
            Singleton.arenaChatInput.gameObject.SetActive(true);
			
            Singleton.arenaChatInput.ActivateInputField();
            arenaChatEnabled = true;
        }
        // Switching to team chat clears and hides the arena input first, so only one input is
        // visible at a time.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.TeamChatActivate) && notInteracting && !arenaChatEnabled)
        {
            Singleton.arenaChatInput.text = "";
            Singleton.arenaChatInput.gameObject.SetActive(false);

            Singleton.teamChatInput.gameObject.SetActive(true);
            Singleton.teamChatInput.ActivateInputField();
            teamChatEnabled = true;
        }

        // ExitRecon drops focus and returns to the idle state without sending anything.
        if (Input.GetButtonDown("ExitRecon"))
        {
            EventSystem.current.SetSelectedGameObject(null);
            ResetChatInputs();
        }

        if (Input.GetButtonDown("Submit")) 
        {
            EventSystem.current.SetSelectedGameObject(null);
            // The text comes from whichever input is active, with team mode taking precedence when
            // set.
            string message = (teamChatEnabled  == true) ? Singleton.teamChatInput.text : Singleton.arenaChatInput.text;
			
			message = message.Trim();
			bool isNull = string.IsNullOrEmpty(message); //eg: null
			bool isEmpty = string.IsNullOrWhiteSpace(message); //eg: "", "\t", "\n"
			bool hasChars = (message.Length > 0); //eg "some message..."
			
			// A whitespace-only line is empty after Trim and lands in the else branch, which only
			// clears both inputs.
			if(!isNull && !isEmpty && hasChars)
			{
				if (message.Substring(0, 1) == "/")
				{						
					// Private messages use "/name text", and a slash line with no space sends and
					// shows nothing. For "/Ann hi", index 4 gives the name "Ann" and the body
					// "hi".
					int index = message.IndexOf(' ');
		
					if (index > 0)
					{
						
						string intendedRecipient = message.Substring(1, index - 1);
						PlayerPool localPlayerPool = NetworkManager.Singleton.playerPool;
						
						// The name is lowercased for the lookup, and any id not above zero is
						// reported as not online. The stored display name then replaces the typed
						// spelling.
						int clientId = localPlayerPool.GetClientIdFromName(intendedRecipient.ToLower());
						if (clientId > 0)
						{
							if (clientId != NetworkManager.Singleton.client.Id) //self == not allowed
							{
								string privateMessageToSend = message.Substring(index).Trim();	
								intendedRecipient = localPlayerPool.players[clientId].info.displayName;
								
								string privateMessageToDisplay = ">> " + intendedRecipient + ": " + privateMessageToSend;

								Singleton.SendMessageToChat(privateMessageToDisplay, Message.MessageType.privateMessage);
								
								// The payload is the recipient id as a ushort, then the text, and
								// the receiver must read them in that order.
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
					int index = message.IndexOf(' ');
		
					// With no space the command is everything after "#", so "#counter" gives
					// "counter", while "#whereis Ann" gives "whereis".
					string commandType = (index == -1)?message.Substring(1):message.Substring(1, index - 1);
					
					if(commandType.ToLower() == "whereis")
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
		
							    // Codes 127, 126 and 125 are tested before the above-9 branch, so
							    // LocationModeString never receives them. Code 1 is the lobby, and
							    // 0, 2 to 9 and negative values get the generic text.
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
					else if(commandType.ToLower() == "counter")
					{
						// counter, weather and whereis are handled here without contacting the
						// server. counter flips the flag, shows or hides the shot counter UI to
						// match, and reports the new state.
						NetworkManager.Singleton.playerController.playerHealth.shotCounterEnabled = 
							!NetworkManager.Singleton.playerController.playerHealth.shotCounterEnabled;
						
						ShotCounterUI.Singleton.ToggleGameObjects(NetworkManager.Singleton.playerController.playerHealth.shotCounterEnabled);
					
						string enabled = (NetworkManager.Singleton.playerController.playerHealth.shotCounterEnabled)
																							?"enabled":"disabled";
	
						string counterString = "Shot counter " + enabled;
						Singleton.SendMessageToChat(counterString, Message.MessageType.info);
					}
					else if(commandType.ToLower() == "weather")
					{
						Singleton.GetWeather();
					}
					else
					{
						// Arguments default to a single space when none are typed, for the reason
						// given below.
						string inputString = (index > 0)?message.Substring(index).Trim():" ";
														
						//if there is no command input, the value passed to the args is:
						/* " " - this is to make it simple to deserialize and keep the function blind 
						 * of having to know what type of command it was that can be supplied with the string
						 */
						//can't use the string.empty as it would throw a null argument exception error
						//some commands need the value to be an int or Vector3/Vector2
						Riptide.Message commandMessageToServer = NetworkManager.Singleton.NewClientCommand(commandType, inputString, true);
						
						// A null from NewClientCommand is reported as an unknown command or an
						// unparsable argument, and only a non-null message is sent.
						if (!(commandMessageToServer is null))
						{
							NetworkManager.Singleton.SendIfConnected(commandMessageToServer);
						}
						else//inform user that there is either not a command or not a valid parse
						{
							string commandError = "Error: either #" + commandType + " is not a valid command or " + inputString + " cannot be parsed";
							
							// rename gets its own explanation in place of the generic error text.
							if(commandType.ToLower() == "rename")
							{
								commandError = "Error: renaming may only be requested in the control center lobby";
							}
							
							Singleton.SendMessageToChat(commandError, Message.MessageType.info);
						}
					}
					
				}
				else
				{
					// The local echo is typed by mode so team lines get the radar colour. The
					// network event carries the team flag as a bool before the text, an order the
					// receiver must follow.
					if(teamChatEnabled)
					{
						Singleton.SendMessageToChat(message, Message.MessageType.teamMessage); //this is to send the info to the user's own chat
					}
					else
					{
						Singleton.SendMessageToChat(message, Message.MessageType.playerMessage); //this is to send the info to the user's own chat
					}
					
					Riptide.Message messageToSend = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.Chatbox, true);
					messageToSend.AddBool(teamChatEnabled);
					messageToSend.AddString(message);
                
					NetworkManager.Singleton.SendIfConnected(messageToSend);
	                
				}
				
			}
			else
			{
				Singleton.arenaChatInput.text = "";
				Singleton.teamChatInput.text = "";
			}
			
			ResetChatInputs();
        }
		
        // Stored for the controller and read by the opening-key checks on the next call.
        localPlayerController.typingInChat = (Singleton.arenaChatInput.isFocused || Singleton.teamChatInput.isFocused);       
    }
	
	IEnumerator AutoScrollChat() 
	{
		// Waiting for the end of the frame lets the layout include newly added lines before the
		// view is pinned to the bottom.
		yield return new WaitForEndOfFrame();
		Singleton.scrollRect.normalizedPosition = new Vector2(Singleton.scrollRect.normalizedPosition.x,0);
        
    }
	
	/// <summary>
	/// Steps one eleventh of the range per press and clamps to 0..0.99. From 0, page up gives
	/// 0.0909; from 0.05, page down gives -0.0409, clamped to 0.
	/// </summary>
	IEnumerator ScrollChat(float direction) 
    {
		yield return new WaitForEndOfFrame();
		
		float currentHeight = Singleton.scrollRect.normalizedPosition.y;
		currentHeight += 0.0909f * direction; //this is the 11 gate clamp, 10 / 11 == 0.0909
        
		currentHeight = Mathf.Clamp(currentHeight, 0, 0.99f);
		Singleton.scrollRect.normalizedPosition = new Vector2(Singleton.scrollRect.normalizedPosition.x,currentHeight);
		
    }
}
