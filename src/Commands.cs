/// <summary>
/// Ushort id sets for team commands, client commands, client events and both directions of
/// messages; each set starts at 1 and later members count up implicitly, so 0 is never a named
/// value. Assistant commands run from Invite 1 to Toggle 7.
/// </summary>
public enum AssistantCommands : ushort
{
     Invite = 1,
     Kick,
     Leave,
     Mandatory,
     Recruiting,
     StepDown,
     Toggle
}
/// <summary>
/// Captain ids run from Captain 1 to Reset 12; shared names differ in value, for example Invite is
/// 5 here but 1 for assistants, so values from the two sets must not be mixed.
/// </summary>
public enum CaptainCommands : ushort
{
     Captain = 1,
     Demote,
     Disband,
     Focus,
     Invite,
     Kick,
     Mandatory,
     Promote,
     Recruiting,
     Tag,
     Toggle,
     Reset,
}
/// <summary>
/// Counting from 1 gives Afk 1 through Event 12, with Kick at 11.
/// </summary>
public enum ClientCommand : ushort
{
     Afk = 1,
     Ignore,
     UnIgnore,
     Rename,
     Zero,
     UnZero,
     Harmless,
     UnHarmless,
     Shutup,
     UnShutup,
     Kick,
     Event
}
/// <summary>
/// Event ids run from ChangedPosition 1 to FlagPickUpRequest 13.
/// </summary>
public enum ClientEventId : ushort
{
     ChangedPosition = 1,
     Exploded,
     LeaveArena,
     Logout,
     Chatbox,
     LobbyChatbox,
     UpdateLocation,
     ArenasChatbox,
     PrivateMessage,
     TankCollision,
     ReconCaptureRequest,
     ReconGunSpawn,
     FlagPickUpRequest
}
/// <summary>
/// Sync is 1 and DetnosInitialize is 59; inserting or reordering a member shifts every later id, so
/// new ids belong at the end.
/// </summary>
public enum ClientToServerId : ushort
{
     Sync = 1,
     ClientConnect,
     ClientLogin,
     ClientLogout,
     ClientEnterArena,
     ClientEventAction,
     PlayerLogin,
     PlayerEnterArena,
     PlayerHealthUpdate,
     PlayerLeaveArena,
     PlayerLogout,
     ServerHandshake,
     GetClientRank,
     DroneHealthUpdate,
     DroneKill,
     ReconIdChangeColor,
     ReconGunHealthUpdate,
     ReconGunKill,
     AFKLeaveArena,
     ResetFlag,
     FlagEnemyWasCaptured,
     FlagFriendlyWasCaptured,
     MinesInitialize,
     MinesSpawn,
     MinesSweepRequest,
     MinesDeSpawn,
     MineSpawnError,
     MineSweeperSuccess,
     MinesTriggerRequest,
     LoadoutSave,
     LoadoutGet,
     InventoryUpdate,
     DroneSpawn,
     DroneCall,
     DroneMove,
     BountyAlert,
     CommandExec,
     CommandExecReturn,
     IgnoredPlayerIds,
     UserNameUpdate,
     StateChange,
     TeamCommandExec,
     TeamCommandExecReturn,
     EventIdUpdate,
     TeamJoin,
     TeamCreate,
     TeamCreateResult,
     ClearDataCache,
     TeamInviteReceived,
     TeamStatusUpdate,
     GoldenFlagOn,
     UpdateImpulseParams,
     BotRequest,
     BotEngage,
     BotsUpdate,
     BotSpawn,
     BotKill,
     BotHealthUpdate,
     DetnosInitialize
}
/// <summary>
/// Ids of the messages the server sends. lobbyController is 1, the location id of the main lobby.
/// </summary>
public enum ServerToClientId : ushort
{
     /// <summary>
     /// Counting on from here ends at botKill 39; these numbers are separate from ClientToServerId,
     /// where Sync is 1 while sync here is 2.
     /// </summary>
     lobbyController = 1,
     sync,
     connected,
     loggedIn,
     logout,
     playerConnected,
     clientRank,
     ignoredPlayerIds,
     commandExecReturn,
     userNameUpdate,
     clearDataCache,
     enterArena,
     playerEnterArena,
     clientEventAction,
     playerStateChanged,
     attackReport,
     bountyAlert,
     AFKLeaveArena,
     droneKill,
     droneLocation,
     spawnDrone,
     reconGunKill,
     reconIDChangeColor,
     resetFlag,
     FlagEnemyWasCaptured,
     FlagFriendlyWasCaptured,
     goldenFlagOn,
     minesInitialize,
     minesSpawn,
     minesSweepRequest,
     minesDeSpawn,
     minesSpawnError,
     minesTrigger,
     detnoHolder,
     eventIdUpdated,
     botSpawn,
     botEngage,
     botUpdate,
     botKill
}
