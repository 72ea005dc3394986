// Game-server stand-in: the store, the plainest form of the game server's database, kept in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class Team
{
    public ushort id;
    public string name;
    public string tag;
}

/// <summary>
/// One dated stat record of an account: the arena (its mode follows as ArenaPool groups the arenas), the tank id
/// (0 Jackal, 1 Lite, 2 Phantom, 3 Mammoth), and counts keyed as the stat sheet names them (e.g. flag_captures,
/// pack1_fired; a max_ key keeps its highest value).
/// </summary>
public class StatRecord
{
    public DateTime date;
    public int arena;
    public int tank;
    public int kills;
    public int deaths;
    public int score;
    public Dictionary<string, int> counts = new Dictionary<string, int>();
}

public class Store
{
    public List<Account> accounts = new List<Account>();
    public List<Team> teams = new List<Team>();

    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    // A missing file is an empty store.
    public static Store Load(string file) =>
        File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), options) : new Store();

    public void Save(string file) => File.WriteAllText(file, JsonSerializer.Serialize(this, options));
}
