// Game-server stand-in: the store, the plainest form of the game server's database, kept in one JSON file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class Team
{
    public ushort id;
    public string name;
    public string tag;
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
