// Game-server stand-in: an account, made at its first login and kept in memory.
using System.Collections.Generic;

public class Account
{
    public string name;
    public string password;
    public uint serverPId;
    public List<uint> ignoredPlayerIds = new List<uint>();

    public Account(string name, string password, uint serverPId)
    {
        this.name = name;
        this.password = password;
        this.serverPId = serverPId;
    }
}
