using UnityEngine;

/// <summary>
/// A player's stat sheet as the server's /stats/{id} answer sends it. Public field names are the
/// JSON keys, so renaming a field changes what it reads.
/// </summary>
[System.Serializable]
public class StatSheetInfo
{
    public string user_name;
    public int team_id;
    public string team_name;

    // per mode and tank
    public int score_regular, kills_regular, deaths_regular;
    public int score_phoenix, kills_phoenix, deaths_phoenix;
    public int score_force, kills_force, deaths_force;
    public int score_lasers, kills_lasers, deaths_lasers;
    public int score_jackal, kills_jackal, deaths_jackal;
    public int score_lite, kills_lite, deaths_lite;
    public int score_cham, kills_cham, deaths_cham;
    public int score_mammoth, kills_mammoth, deaths_mammoth;

    // arena
    public int deaths_falling;
    public int flag_captures;
    public int flags_lost;
    public int recon_captures;
    public int kills_drone;
    public int kills_recon_gun;
    public int guns_replaced;
    public int max_bounty;
    public int max_bounty_received;

    // weapons fired and hit
    public int pack1_fired, pack1_hit;
    public int pack2_fired, pack2_hit;
    public int pack4_fired, pack4_hit;
    public int lancer_fired, lancer_hit;
    public int ion_fired, ion_hit;
    public int battery_fired, battery_hit;
    public int deact_fired, deact_hit;
    public int flash_fired, flash_hit;
    public int impulse_fired, impulse_hit;
    public int phoenix_fired, phoenix_hit;
    public int scorpion_fired, scorpion_hit;
    public int ap_fired, ap_hit;

    // mines
    public int deact_mine_dropped, deact_mine_hit;
    public int impulse_mine_dropped, impulse_mine_hit;
    public int prox_dropped, prox_hit;
    public int detno_dropped;
    public int mine_sweeps;

    // feats
    public int impulse_air_shots;
    public int phx_kill_assists;
    public int reznet_kills;

    public static StatSheetInfo CreateFromJSON(string json)
    {
        return JsonUtility.FromJson<StatSheetInfo>(json);
    }
}
