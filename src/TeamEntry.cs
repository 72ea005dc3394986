using UnityEngine;

/// <summary>
/// //model for json team data
/// </summary>
[System.Serializable]
public class TeamEntry
{
    public int id;
    public string name;
    public string tag;
    public int nummembers;
    public string username;
    public int kills_total;
    public int deaths_total;
    public int score_total;
}
