// Game-server stand-in: one connected client; it is online once loggedIn.
public class Session
{
    public ushort id;
    // Set when ClientConnect is accepted, cleared at logout.
    public Account account;
    public bool loggedIn;
    // The location from the client's last event header; 1 is the main lobby.
    public ushort location;
    // Set by #afk, cleared by the client's next event.
    public bool afk;
    // The account was made with a password given by the server, told after login.
    public bool newPassword;
    // Last sequence number per ClientEventId, so a repeated event is dropped.
    public uint[] lastEventIds = new uint[64];

    public Session(ushort id)
    {
        this.id = id;
    }
}
