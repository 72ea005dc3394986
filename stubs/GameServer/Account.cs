// Game-server stand-in: an account of the store, made at its first login or written by hand in the store file.
using System;
using System.Collections.Generic;

public class Account
{
    public string name;
    public string password;
    public uint serverPId;
    // Staff have a negative lobby rank, as RankConversion reads it.
    public short lobbyRank;
    // Regular, force and phoenix ranks; lobby, regular, force and phoenix emblems (5 bits each).
    public int[] ranks = new int[3];
    public int[] emblems = new int[4];
    // 0 is no team.
    public ushort team;
    public List<uint> ignoredPlayerIds = new List<uint>();
    public List<StatRecord> stats = new List<StatRecord>();
    public DateTime renamed;
    // Set by staff commands: zero and harmless are for the arena; shutup stops the account's chat relays.
    public bool zero;
    public bool harmless;
    public bool shutup;

    public Account()
    {
    }

    public Account(string name, string password, uint serverPId)
    {
        this.name = name;
        this.password = password;
        this.serverPId = serverPId;
    }
}
