/*
 * Runs the client's Riptide connection as a Unity singleton. It connects, pumps the client every
 * physics step, and keeps a local ServerTick that Sync pulls toward the server's tick, with
 * InterpolationTick derived from it. NewClientEventMessage packs a bit header with a per-event
 * sequence number, and NewClientCommand validates chat commands and encodes them by their position
 * in ClientCommand. Static handlers apply server replies: tick and loss sync, forced logout,
 * ignore lists, command results and name changes. Start creates the client and the sequence array,
 * so it must run before any message is built.
 */
using UnityEngine;
using Riptide;
using System.Collections.Generic;
using Riptide.Utils;
using System.Text.RegularExpressions;

public class NetworkManager : MonoBehaviour
{
	[Header("Local Player Info")]
	public bool playerLoggedIn;
	public Controller playerController;
	public List<uint> ignoredPlayerIds;

	[Header("Server Info")]
	public ushort currentVersion;
	public uint clientTickRate;
	public uint packetSendRate;
	
	[Header("Conection Info")]
	public string ip;
	[SerializeField] private ushort port;
	public int maxOnlinePlayers { get; private set; } = 100;
	
	[Header("Conection Metrics")] 
	public bool connTempStat;
	public int ping;
	private float _packetLoss;
	/// <summary>
	/// A value is stored and shown only while a PingDisplay exists; a value set before then is
	/// dropped and the getter keeps the old one.
	/// </summary>
	public float packetLoss
	{
		get => _packetLoss;
		set
		{
			if (PingDisplay.Singleton != null)
			{
				_packetLoss = value;
				PingDisplay.Singleton.SetPacketLoss(value);
			}
		}
	}

	[Header("Players Connected")]
	public ushort playersOnline;

	[Header("Tick Info")]
	[SerializeField] private uint tickDivergenceTolerance;
	[SerializeField] private uint[] lastPacketIds;

	[SerializeField] private uint _serverTick;
	/// <summary>
	/// Every set also moves InterpolationTick a fixed gap behind; for example, ServerTick 100 with
	/// a gap of 6 gives 94.
	/// </summary>
	public uint ServerTick
	{
		get => _serverTick;
		private set
		{
			_serverTick = value;
			InterpolationTick = value - TicksBetweenPositionUpdates;
		}
	}
	
	[field: SerializeField]
	public uint InterpolationTick { get; private set; }

	private uint _ticksBetweenPositionUpdates = 6;
	/// <summary>
	/// Changing the gap recomputes InterpolationTick from the current ServerTick, so both setters
	/// keep the same relation.
	/// </summary>
	public uint TicksBetweenPositionUpdates
	{
		get => _ticksBetweenPositionUpdates;
		private set
		{
			_ticksBetweenPositionUpdates = value;
			InterpolationTick = ServerTick - value;
		}
	}

	public Client client { get; private set; }

	private static NetworkManager _singleton;
	public static NetworkManager Singleton
	{
		get => _singleton;
		private set
		{
			if (_singleton == null)
				_singleton = value;
			else if (_singleton != value)
			{
				Debug.Log($"NetworkManager instance already exists, destroying duplicate!");
				Destroy(value);
			}
		}
	}
	
	public PlayerPool playerPool;
	public DronePool dronePool;
	public WeaponPool weaponPool;

	private void Awake()
	{
		Singleton = this;
		ignoredPlayerIds = new List<uint>();
	}
	
	public void ArenaUIToggle(bool toggle, int arenaId, bool forced = false)
	{
		UIController.Singleton.ArenaUIToggler(toggle, arenaId, forced);
		// Leaving resets the tank modules and deactivates every child under each connected
		// player's own Transform, which GetComponentInParent returns because it checks its own
		// object first.
		if (!toggle)
		{
			// dont show radar pips anymore if leaving the game
			NetworkManager.Singleton.playerController.tankModules.Reset();
		
			// Remove any floating name banners
			foreach (PlayerManager player in NetworkManager.Singleton.playerPool.ConnectedPlayers())
			{
				Transform p = player.GetComponentInParent<Transform>();
				for (int i = 0; i < p.childCount; i++)
				{
					var child = p.GetChild(i);
					child.gameObject.SetActive(false);
				}
			}
		}
	}
	
	private void Start()
	{
		RiptideLogger.Initialize(Debug.Log, Debug.Log, Debug.LogWarning, Debug.LogError, false, "HH:mm:ss");

		client = new Client("CLIENT");
		client.Disconnected += (sender, e) => UIController.Singleton.ResetOnDisconnected();

		ServerTick = 2;
		// There is one slot per ClientEventId name plus one, indexed by the event's numeric value.
		var eventCount = typeof(ClientEventId).GetEnumNames().Length + 1;
		lastPacketIds = new uint[eventCount];

		// The 0.0001 nudge keeps a quotient like 49.9999 from truncating to 49.
		clientTickRate = (uint)(1f / Time.fixedDeltaTime + 0.0001f);
	}

	private void FixedUpdate()
	{
		client.Update();
		ServerTick++;
	}
	
	public void Connect()
	{
		client.Connect($"{ip}:{port}");
	}

	public void Disconnect()
	{
		Singleton.client.Disconnect();	
	}

	/// <summary>
	/// The header is written in this order: 12 bits client id, 28 bits ServerTick, 6 bits event id,
	/// 8 bits location, 20 bits packet id. Callers may append more after it. Each call advances
	/// that event's counter, so a message that is built but never sent still uses up a number.
	/// </summary>
	public Riptide.Message NewClientEventMessage(ClientEventId eventId, bool reliable = true)
	{
		Riptide.Message message = Riptide.Message.Create(reliable ? MessageSendMode.Reliable : MessageSendMode.Unreliable, ClientToServerId.ClientEventAction);
		message.AddBits((uint)Singleton.client.Id, 12);
		
		message.AddBits(Singleton.ServerTick, 28);

		message.AddBits((ushort)eventId, 6);
		message.AddBits(Singleton.playerController.config.info.location, 8);
		
		Singleton.playerController.config.info.afk = false; // Event will reset the afk active event
		
		// event sequencing so the server does not execute unwanted double event, see ArenaPool "events" section for implementation
		int eventIdInt = (ushort)eventId;
		uint packetId = Singleton.lastPacketIds[eventIdInt] + 1;
		
		message.AddBits(packetId, 20);
		Singleton.lastPacketIds[eventIdInt] = packetId;
		
		return message;
	}
	
	// Helper function to create a message with ClientToServerId.CommandExec with proper formatting
	public Riptide.Message NewClientCommand(string command, string info, bool reliable = true)
	{
		if (command == "rename")
		{
			// The name must start with a word character or dash and may then contain spaces, word
			// characters and dashes. For example, "ace-pilot 2" passes, but " ace" and "ace!"
			// fail.
			if (!Regex.IsMatch(info, "^[\\w-][\\ \\w-]*$"))
			{
				LobbyChatManager.Singleton.SendMessageToChat("Server Error: Invalid characters in new username, please try a different one", Message.MessageType.info);
				return null;
			}
			
			// Account for password filter removing all dashes
			string input = new Regex("[\\[\\]\\(\\).~-]")
				.Replace(info, "");
			
			if (ProfanityController.Singleton.IsBadWord(input))
			{
				LobbyChatManager.Singleton.SendMessageToChat("Server Error: This username is unavailable, please try a different one", Message.MessageType.info);
				return null;
			}
		}
		// Check the input for illegal characters
		else if (!Regex.IsMatch(info, $"^[\\w.\\s]+$"))
		{
			LobbyChatManager.Singleton.SendMessageToChat("Server Error: Invalid characters in command statement", Message.MessageType.info);
			return null;
		}
		
		string[] commands = typeof(ClientCommand).GetEnumNames();
		int commandId = 0;
		bool found = false;
		
		// commandId ends as the 1-based position of the match, compared case-insensitively. When
		// nothing matches, found stays false and null is returned.
		foreach (string s in commands)
		{
			commandId++;
			if (s.ToLower() == command.ToLower())
			{
				found = true;
				break;
			}
		}

		// Id 1 is refused while in a game, and id 4 is refused unless the location is the main
		// lobby; both return null without a chat message.
		if (found)
		{
			// Afk check
			if (commandId == 1 && Singleton.playerController.config.info.isInGame)
				return null;
			
			// Rename is global
			if (commandId == 4 && Singleton.playerController.config.info.location != (int)ServerToClientId.lobbyController)
				return null;

			Riptide.Message message = Riptide.Message.Create(reliable ? MessageSendMode.Reliable : MessageSendMode.Unreliable, ClientToServerId.CommandExec);
			message.AddBits((ushort)commandId, 5);
			message.AddString(info);
			return message;
		}

		return null;
	}

	private void OnApplicationQuit()
	{
		// Nothing is sent once disconnected; otherwise exactly one leave or logout event goes out
		// before the disconnect.
		if (client.IsConnected)
		{
			// If we have to leave while in a game make sure we can still leave gracefully
			if (Singleton.playerPool.localPlayerManager.info.isInGame)
			{
				// Will be check to see if player was even in a game during processing, so we don't have to spam server constantly with this request
				Riptide.Message message = Singleton.NewClientEventMessage(ClientEventId.LeaveArena);
				message.AddBool(true); // force
				Singleton.client.Send(message);
			}
			else
			{
				Riptide.Message message = NewClientEventMessage(ClientEventId.Logout);
				client.Send(message);
			}
			
			client.Disconnect();
		}
	}
	
	public void SendIfConnected(Riptide.Message message)
	{
		if (client.IsConnected)
			client.Send(message);
	}
	
	private void SetTick(uint reportedTicked)
	{
		// Integer maths truncates: SmoothRTT 100 gives 4000 / 1000 = 4, so a reported tick of 1000
		// is expected at 1004.
		int arrivalTime = (Singleton.client.Connection.SmoothRTT * 40) / 1000;
		int arrivalTick = (int)reportedTicked + arrivalTime;
		
		// A positive delta means the local tick is ahead. With ServerTick 1010 and arrival 1004,
		// delta is 6. Over the tolerance it snaps to 1004; otherwise it steps by one only on ticks
		// divisible by 6, so small drift is corrected gradually.
		int delta = (int)ServerTick - arrivalTick;
		// Past the tolerance the tick jumps straight to the reported value plus the travel time.
		if (Mathf.Abs(delta) > tickDivergenceTolerance)
		{
			ServerTick = (uint)arrivalTick;
			return;
		}

		// Adjust client tick by one tick per tick update
		if (delta > 0 && ServerTick % 6 == 0)
		{
			ServerTick--;
			return;
		}

		if (delta < 0 && ServerTick % 6 == 0)
		{
			ServerTick++;
			return;
		}
	}

	[MessageHandler((ushort)ServerToClientId.sync)]
	public static void Sync(Riptide.Message message)
	{
		// Reads a 28-bit tick, then a 10-bit loss in tenths, so 125 becomes 12.5.
		message.GetBits(28, out uint reportedTick);
		Singleton.SetTick(reportedTick);
		message.GetBits(10, out ushort loss);
		Singleton.packetLoss = loss / 10f;
	}

	[MessageHandler((ushort)ServerToClientId.logout)]
	private static void ClientLogout(Riptide.Message message)
	{
		UIController.Singleton.ForceDisconnect();
		Singleton.playerPool.DisconnectClient(true);
	}
	
	[MessageHandler((ushort)ServerToClientId.ignoredPlayerIds)]
	private static void IgnoredPlayerIds(Riptide.Message message)
	{
		// Ids are appended without clearing the list first, and the 8-bit count allows at most 255
		// per message.
		message.GetBits(8, out ushort listSize);
		for (int i = 0; i < listSize; i++)
			Singleton.ignoredPlayerIds.Add(message.GetUInt());
	}
	
	[MessageHandler((ushort)ServerToClientId.commandExecReturn)]
	private static void CommandExecReturn(Riptide.Message message)
	{
		message.GetBits(5, out ushort commandId);
		string info = message.GetString();
		message.GetBits(2, out ushort error);

		PlayerManager player = Singleton.playerPool.localPlayerManager;
		int location = player.info.location;

		string[] commands = typeof(ClientCommand).GetEnumNames();
		// commandId is the 1-based value sent by NewClientCommand, so subtracting one indexes the
		// enum names.
		string msg = $"Command[#{commands[commandId - 1].ToLower()} {info}] >>";
		
		if (error == 0)
			msg += " unknown error (check command and spellings)";
		if (error == 1)
		{
			msg += " successful";
			
			// afk
			if (commandId == 1)
				player.info.afk = true;
			
			// Ignore
			if (commandId == 2 || commandId == 3)
			{
				// The target is looked up by name in the local pool and tracked by its serverPId.
				// Ignore (2) adds it only if absent, and unignore (3) removes the first match only
				// if present, so no duplicates arise.
				int ignoredPId = Singleton.playerPool.GetClientIdFromName(info);
				uint ignoredUId = Singleton.playerPool.players[ignoredPId].info.serverPId;

				bool remove = false;
				int index = 0;
				for (int i = 0; i < Singleton.ignoredPlayerIds.Count; i++)
				{
					if (ignoredUId == Singleton.ignoredPlayerIds[i])
					{
						remove = true;
						index = i;
						break;
					}
				}
				if (commandId == 2 && !remove)
					Singleton.ignoredPlayerIds.Add(ignoredUId);
				if (commandId == 3 && remove) 
					Singleton.ignoredPlayerIds.RemoveAt(index);
			}
			
			// Rename
			if (commandId == 4)
			{
				Singleton.playerPool.localPlayerManager.info.name = info;
				Singleton.playerPool.localPlayerManager.SetDisplayName();
			}
		}
		if (error == 2)
		{
			if (commandId == 4)
				msg += " this account has already renamed within the past 24 hours";
			else
				msg += $" insufficient privelege error";
		}
		if (error == 3)
		{
			if (commandId == 1)
				msg += " you must be in a lobby to set your status to afk";
			else if (commandId == 4)
				msg += " this username is already taken";
			else
				msg += $" user not found or online error";
		}
		
		// The result goes to the chat that matches the player's location; in any other location it
		// is not shown.
		if (location == (int)ServerToClientId.lobbyController)
			LobbyChatManager.Singleton.SendMessageToChat(msg, Message.MessageType.info);
		else if (ArenaPool.Singleton.IsArenaLobby(location))
			ArenasChatManager.Singleton.SendMessageToChat(msg, Message.MessageType.info);
		else if (ArenaPool.Singleton.IsArena(location))
			ChatManager.Singleton.SendMessageToChat(msg, Message.MessageType.info);
	}
	
	[MessageHandler((ushort)ServerToClientId.userNameUpdate)]
	private static void UserNameUpdate(Riptide.Message message)
	{
		message.GetBits(12, out ushort playerId);
		Singleton.playerPool.players[playerId].info.name = message.GetString();
		Singleton.playerPool.players[playerId].SetDisplayName();
	}
}
