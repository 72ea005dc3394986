/*
 * Plain serializable data classes whose public fields mirror JSON keys, which suits Unity's
 * JsonUtility because it fills public fields by matching names.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class JsonTimestamp
{
    public int day;
    public int week;
    public int month;
}

[System.Serializable]
public class UserEntry
{
    public int pid;
    public string username;
    public int teamid;
    public int teamtagon;
    public int total_score;
    public int kills_total;
    public int deaths_total;
    public int score_total;
    public string rank;
    public string teamname;
    public string teamtag;
}
