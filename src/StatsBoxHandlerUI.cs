/*
 * Fills a player stat sheet panel from a StatSheetInfo record, writing TextMeshPro labels and
 * switching on emblem images. RequestStatSheet is the entry point. It uses the raw JSON cached in
 * DataCache for the player id if there is one, and otherwise starts GetUserStatSheet to fetch it
 * over HTTP. Both paths parse the JSON, pass the team id to TeamDataHandler, call UpdateStatSheeet
 * and then show the panel. UpdateStatSheeet always calls ResetStatSheet first, which hides the
 * emblem children through the _emblems array. Awake builds that array, so Awake must run before
 * any stat sheet is shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class StatsBoxHandlerUI : MonoBehaviour
{
    /// <summary>
    /// Root of the panel. RequestStatSheet and GetUserStatSheet activate it only after
    /// UpdateStatSheeet has written the data, so it never shows half-filled.
    /// </summary>
    public GameObject playerStatSheet;

    public string cachedUser;
    public TextMeshProUGUI handleName;
    public TextMeshProUGUI teamName;

    /// <summary>
    /// UpdateStatSheeet writes to every field in these groups without a null check, so any label
    /// left unassigned in the Inspector throws there and stops the update partway.
    /// </summary>
    [Header("Game Mode Stats")]
    public TextMeshProUGUI regularKills;
    public TextMeshProUGUI regularDeaths;
    public TextMeshProUGUI regularScore;
    public TextMeshProUGUI regularRatio;
    public TextMeshProUGUI regularRank;
    public TextMeshProUGUI phoenixKills;
    public TextMeshProUGUI phoenixDeaths;
    public TextMeshProUGUI phoenixScore;
    public TextMeshProUGUI phoenixRatio;
    public TextMeshProUGUI phoenixRank;
    public TextMeshProUGUI forceKills;
    public TextMeshProUGUI forceDeaths;
    public TextMeshProUGUI forceScore;
    public TextMeshProUGUI forceRatio;
    public TextMeshProUGUI forceRank;
    public TextMeshProUGUI lasersKills;
    public TextMeshProUGUI lasersDeaths;
    public TextMeshProUGUI lasersScore;
    public TextMeshProUGUI lasersRatio;
    public TextMeshProUGUI lasersRank;

    /// <summary>
    /// The jackal labels here are paired with the embVan emblem parent in UpdateStatSheeet, not
    /// with a field carrying the jackal name.
    /// </summary>
    [Header("Tank Stats")]
    public TextMeshProUGUI jackalKills;
    public TextMeshProUGUI jackalDeaths;
    public TextMeshProUGUI jackalScore;
    public TextMeshProUGUI jackalRatio;
    public TextMeshProUGUI jackalRank;
    public TextMeshProUGUI liteKills;
    public TextMeshProUGUI liteDeaths;
    public TextMeshProUGUI liteScore;
    public TextMeshProUGUI liteRatio;
    public TextMeshProUGUI liteRank;
    public TextMeshProUGUI chamKills;
    public TextMeshProUGUI chamDeaths;
    public TextMeshProUGUI chamScore;
    public TextMeshProUGUI chamRatio;
    public TextMeshProUGUI chamRank;
    public TextMeshProUGUI mammothKills;
    public TextMeshProUGUI mammothDeaths;
    public TextMeshProUGUI mammothScore;
    public TextMeshProUGUI mammothRatio;
    public TextMeshProUGUI mammothRank;

    [Header("Misc Stats")]
    public TextMeshProUGUI fallingDeaths;
    public TextMeshProUGUI flagCaptures;
    public TextMeshProUGUI flagsLost;
    public TextMeshProUGUI reconCaptures;
    public TextMeshProUGUI droneKills;
    public TextMeshProUGUI reconGunKills;
    public TextMeshProUGUI reconGunReplacements;
    public TextMeshProUGUI mineSweeps;
    public TextMeshProUGUI impulseAirShots;
    public TextMeshProUGUI phxKillAssists;
    public TextMeshProUGUI rezNetKills;

    [Header("Bounty Stats")]
    public TextMeshProUGUI maxBountyReceived;
    public TextMeshProUGUI maxBountyHeld;

    [Header("Weapon Stats")]
    public TextMeshProUGUI pack1Fired;
    public TextMeshProUGUI pack1Hit;
    public TextMeshProUGUI pack2Fired;
    public TextMeshProUGUI pack2Hit;
    public TextMeshProUGUI pack4Fired;
    public TextMeshProUGUI pack4Hit;
    public TextMeshProUGUI lancerFired;
    public TextMeshProUGUI lancerHit;
    public TextMeshProUGUI ionFired;
    public TextMeshProUGUI ionHit;
    public TextMeshProUGUI batteryFired;
    public TextMeshProUGUI batteryHit;
    public TextMeshProUGUI deactFired;
    public TextMeshProUGUI deactHit;
    public TextMeshProUGUI flashFired;
    public TextMeshProUGUI flashHit;
    public TextMeshProUGUI impulseFired;
    public TextMeshProUGUI impulseHit;
    public TextMeshProUGUI phoenixFired;
    public TextMeshProUGUI phoenixHit;
    public TextMeshProUGUI scorpionFired;
    public TextMeshProUGUI scorpionHit;
    public TextMeshProUGUI apFired;
    public TextMeshProUGUI apHit;

    [Header("Mine Stats")]
    public TextMeshProUGUI deactMineDropped;
    public TextMeshProUGUI deactMineHit;
    public TextMeshProUGUI impulseMineDropped;
    public TextMeshProUGUI impulseMineHit;
    public TextMeshProUGUI proxDropped;
    public TextMeshProUGUI proxHit;
    public TextMeshProUGUI detnoDropped;


    [Header("Summary")]
    public TextMeshProUGUI totalScore;
    public TextMeshProUGUI totalRank;

    /// <summary>
    /// Each Transform is a parent whose children are emblem tiers, indexed by the tier id from
    /// RankConversion; child 0 is the no-emblem image. GetChild throws if a parent has fewer
    /// children than the highest tier id plus one.
    /// </summary>
    [Header("Emblems")]
    public Transform embSummary;
    public Transform embRegular;
    public Transform embForce;
    public Transform embPhoenix;
    public Transform embLasers;
    public Transform embVan;
    public Transform embLite;
    public Transform embCham;
    public Transform embMammoth;
    public Transform embDroneKills;
    public Transform embFlagCaptures;
    public Transform embGunKills;
    public Transform embGunReplacements;
    public Transform embImpulseAirShots;
    public Transform embMineSweeps;
    public Transform embStationCaptures;
    public Transform embPhxKillAssists;
    public Transform embRezNetKills;

    /// <summary>
    /// Holds the eighteen emblem parents, built in Awake. Only ResetStatSheet reads it, to hide
    /// every child, so the order of entries does not matter.
    /// </summary>
    Transform[] _emblems;

    static StatsBoxHandlerUI _singleton;
    /// <summary>
    /// The first instance to run Awake becomes the shared one; later instances are rejected by the
    /// setter.
    /// </summary>
    public static StatsBoxHandlerUI Singleton
    {
        get => _singleton; private set
        {
            // Reassigning the same instance falls through both branches and changes nothing.
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"StatsBoxHandlerUI instance already exists, destroying duplicate!");
                // Destroy is given the component, so only the duplicate StatsBoxHandlerUI is
                // removed and its GameObject stays.
                Destroy(value);
            }
        }
    }



    private void Awake()
    {
        // Registration comes first, so other code can reach the instance through Singleton even
        // before the emblem array is filled.
        Singleton = this;
        // The size must match the number of emblem fields; an entry left unassigned would make
        // ResetStatSheet throw when it reads childCount.
        _emblems = new Transform[18];
        _emblems[0] = embSummary;
        _emblems[1] = embRegular;
        _emblems[2] = embForce;
        _emblems[3] = embPhoenix;
        _emblems[4] = embLasers;
        _emblems[5] = embVan;
        _emblems[6] = embLite;
        _emblems[7] = embCham;
        _emblems[8] = embMammoth;
        _emblems[9] = embDroneKills;
        _emblems[10] = embFlagCaptures;
        _emblems[11] = embGunKills;
        _emblems[12] = embGunReplacements;
        _emblems[13] = embImpulseAirShots;
        _emblems[14] = embMineSweeps;
        _emblems[15] = embPhxKillAssists;
        _emblems[16] = embStationCaptures;
        _emblems[17] = embRezNetKills;
    }

    /// <summary>
    /// Formats kills per death to two decimals. Zero kills gives "0.00" even with zero deaths.
    /// Kills with zero deaths gives "Inf" instead of dividing by zero. For example, 7 kills and 3
    /// deaths gives 2.3333, then 233.33, rounded to 233, then 2.33, shown as "2.33".
    /// </summary>
    string GetRatio(int kills, int deaths)
    {
        if(kills == 0)
            return "0.00";
        if(deaths == 0)
            return "Inf";
        // Rounding to hundredths before formatting lets N2 print a float such as 2.3300001 as
        // 2.33. N2 also inserts group separators for ratios of 1000 or more, following the current
        // culture.
        float val = Mathf.Round(((float)kills / (float)deaths) * 100f) * 0.01f;
        return val.ToString("N2");
    }

    /// <summary>
    /// Arguments are shots fired then hits, and the result is the hit rate as text. For example, 40
    /// fired and 13 hit gives 32.5, shown as "32.5%". With nothing fired, any hits show as "Inf".
    /// The rate is not clamped, so more hits than shots shows above 100%.
    /// </summary>
    string GetPercentage(int fired, int hit)
    {
        if (fired == 0)
        {
            if (hit > 0) return "Inf";
            else return "0.0%";
        }
        // This returns the same text that formatting a zero rate would produce; it only skips the
        // division.
        if (hit == 0) return "0.0%";

        float val = ((float)hit / (float)fired) * 100f;
        return val.ToString("N1") + "%";
    }

    /// <summary>
    /// Checks the thresholds in ascending order, and the first strict less-than wins. A score
    /// exactly on a boundary takes the higher title, so 100000 is "Cadet" and 99999 is "Newbie".
    /// Negative scores fall to "Newbie", and anything from 1000000000 up to int.MaxValue is
    /// "General".
    /// </summary>
    string GetRank(int score)
    {
        if (score < 100000) return "Newbie";
        else if (score < 250000) return "Cadet";
        else if (score < 500000) return "Private";
        else if (score < 750000) return "Private SC";
        else if (score < 1000000) return "Private FC";
        else if (score < 2000000) return "Lance Corporal";
        else if (score < 3000000) return "Corporal";
        else if (score < 5000000) return "Sergeant";
        else if (score < 7500000) return "Staff Sergeant";
        else if (score < 10000000) return "Gunnery Sgt";
        else if (score < 15000000) return "Master Sergeant";
        else if (score < 22500000) return "Second Sergeant";
        else if (score < 30000000) return "First Sergeant";
        else if (score < 40000000) return "Master Gunnery Sgt";
        else if (score < 50000000) return "Sergeant Major";
        else if (score < 62500000) return "2nd Lieutenant";
        else if (score < 75000000) return "1st Lieutenant";
        else if (score < 90000000) return "Captain";
        else if (score < 115000000) return "Major";
        else if (score < 150000000) return "Lieutenant Colonel";
        else if (score < 200000000) return "Colonel";
        else if (score < 300000000) return "Brigadier General";
        else if (score < 500000000) return "Major General";
        else if (score < 1000000000) return "Lieutenant General";
        else return "General";

    }

    /// <summary>
    /// Puts the stat sheet into a blank state. It writes placeholder text to the stat and header
    /// labels and hides every emblem child, so UpdateStatSheeet starts with no leftover values from
    /// the previous player.
    /// </summary>
    void ResetStatSheet()
    {
        regularKills.text = "null";
        regularDeaths.text = "null";
        regularScore.text = "null";
        regularRatio.text = "null";
        regularRank.text = "null";

        phoenixKills.text = "null";
        phoenixDeaths.text = "null";
        phoenixScore.text = "null";
        phoenixRatio.text = "null";
        phoenixRank.text = "null";

        forceKills.text = "null";
        forceDeaths.text = "null";
        forceScore.text = "null";
        forceRatio.text = "null";
        forceRank.text = "null";

        lasersKills.text = "null";
        lasersDeaths.text = "null";
        lasersScore.text = "null";
        lasersRatio.text = "null";
        lasersRank.text = "null";

        jackalKills.text = "null";
        jackalDeaths.text = "null";
        jackalScore.text = "null";
        jackalRatio.text = "null";
        jackalRank.text = "null";

        liteKills.text = "null";
        liteDeaths.text = "null";
        liteScore.text = "null";
        liteRatio.text = "null";
        liteRank.text = "null";

        chamKills.text = "null";
        chamDeaths.text = "null";
        chamScore.text = "null";
        chamRatio.text = "null";
        chamRank.text = "null";

        mammothKills.text = "null";
        mammothDeaths.text = "null";
        mammothScore.text = "null";
        mammothRatio.text = "null";
        mammothRank.text = "null";

        fallingDeaths.text = "null";
        flagCaptures.text = "null";
        flagsLost.text = "null";
        reconCaptures.text = "null";
        droneKills.text = "null";
        reconGunKills.text = "null";
        reconGunReplacements.text = "null";
        maxBountyHeld.text = "null";
        maxBountyReceived.text = "null";

        pack1Fired.text = "null";
        pack1Hit.text = "null";

        pack2Fired.text = "null";
        pack2Hit.text = "null";

        pack4Fired.text = "null";
        pack4Hit.text = "null";

        lancerFired.text = "null";
        lancerHit.text = "null";

        ionFired.text = "null";
        ionHit.text = "null";

        batteryFired.text = "null";
        batteryHit.text = "null";

        deactFired.text = "null";
        deactHit.text = "null";

        flashFired.text = "null";
        flashHit.text = "null";

        impulseFired.text = "null";
        impulseHit.text = "null";

        phoenixFired.text = "null";
        phoenixHit.text = "null";

        scorpionFired.text = "null";
        scorpionHit.text = "null";

        apFired.text = "null";
        apHit.text = "null";

        deactMineDropped.text = "null";
        deactMineHit.text = "null";

        impulseMineDropped.text = "null";
        impulseMineHit.text = "null";

        proxDropped.text = "null";
        proxHit.text = "null";

        detnoDropped.text = "null";
        mineSweeps.text = "null";
        impulseAirShots.text = "null";
        phxKillAssists.text = "null";

        // The header labels keep their prefixes here. UpdateStatSheeet later writes "Overall
        // Rank:" rather than "Rank:".
        handleName.text = $"Handle: null";
        totalScore.text = "null";
        totalRank.text = $"Rank: null";
        teamName.text = $"Team: None";

        // Every child is hidden, including child 0, the no-emblem image. After UpdateStatSheeet,
        // exactly one child per group is active.
        foreach (Transform emblemTypes in _emblems)
        {
            for (int i = 0; i < emblemTypes.childCount; i++)
                emblemTypes.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Writes a whole stat record to the panel. Each kill and death pair gets a ratio and each
    /// score a rank title. Each weapon or mine gets a count and a hit percentage. Each emblem group
    /// gets one active tier child. It does not activate playerStatSheet itself; its callers do that
    /// after it returns.
    /// </summary>
    public void UpdateStatSheeet(StatSheetInfo stats)
    {
        // Without this reset, emblem children switched on for a previously shown player would stay
        // visible beside the new ones.
        ResetStatSheet();

        // Counts use the plain int ToString, so they show with no group separators.
        regularKills.text = stats.kills_regular.ToString();
        regularDeaths.text = stats.deaths_regular.ToString();
        regularScore.text = stats.score_regular.ToString();
        regularRatio.text = GetRatio(stats.kills_regular, stats.deaths_regular);
        regularRank.text = GetRank(stats.score_regular);

        phoenixKills.text = stats.kills_phoenix.ToString();
        phoenixDeaths.text = stats.deaths_phoenix.ToString();
        phoenixScore.text = stats.score_phoenix.ToString();
        phoenixRatio.text = GetRatio(stats.kills_phoenix, stats.deaths_phoenix);
        phoenixRank.text = GetRank(stats.score_phoenix);

        forceKills.text = stats.kills_force.ToString();
        forceDeaths.text = stats.deaths_force.ToString();
        forceScore.text = stats.score_force.ToString();
        forceRatio.text = GetRatio(stats.kills_force, stats.deaths_force);
        forceRank.text = GetRank(stats.score_force);

        lasersKills.text = stats.kills_lasers.ToString();
        lasersDeaths.text = stats.deaths_lasers.ToString();
        lasersScore.text = stats.score_lasers.ToString();
        lasersRatio.text = GetRatio(stats.kills_lasers, stats.deaths_lasers);
        lasersRank.text = GetRank(stats.score_lasers);

        jackalKills.text = stats.kills_jackal.ToString();
        jackalDeaths.text = stats.deaths_jackal.ToString();
        jackalScore.text = stats.score_jackal.ToString();
        jackalRatio.text = GetRatio(stats.kills_jackal, stats.deaths_jackal);
        jackalRank.text = GetRank(stats.score_jackal);

        liteKills.text = stats.kills_lite.ToString();
        liteDeaths.text = stats.deaths_lite.ToString();
        liteScore.text = stats.score_lite.ToString();
        liteRatio.text = GetRatio(stats.kills_lite, stats.deaths_lite);
        liteRank.text = GetRank(stats.score_lite);

        chamKills.text = stats.kills_cham.ToString();
        chamDeaths.text = stats.deaths_cham.ToString();
        chamScore.text = stats.score_cham.ToString();
        chamRatio.text = GetRatio(stats.kills_cham, stats.deaths_cham);
        chamRank.text = GetRank(stats.score_cham);

        mammothKills.text = stats.kills_mammoth.ToString();
        mammothDeaths.text = stats.deaths_mammoth.ToString();
        mammothScore.text = stats.score_mammoth.ToString();
        mammothRatio.text = GetRatio(stats.kills_mammoth, stats.deaths_mammoth);
        mammothRank.text = GetRank(stats.score_mammoth);

        fallingDeaths.text = stats.deaths_falling.ToString();
        flagCaptures.text = stats.flag_captures.ToString();
        flagsLost.text = stats.flags_lost.ToString();
        reconCaptures.text = stats.recon_captures.ToString();
        droneKills.text = stats.kills_drone.ToString();
        reconGunKills.text = stats.kills_recon_gun.ToString();
        reconGunReplacements.text = stats.guns_replaced.ToString();
        // maxBountyHeld shows max_bounty, and maxBountyReceived on the next line shows
        // max_bounty_received.
        maxBountyHeld.text = stats.max_bounty.ToString();
        maxBountyReceived.text = stats.max_bounty_received.ToString();

        pack1Fired.text = stats.pack1_fired.ToString();
        // The hit label receives the percentage from GetPercentage, not the raw number of hits.
        pack1Hit.text = GetPercentage(stats.pack1_fired, stats.pack1_hit);

        pack2Fired.text = stats.pack2_fired.ToString();
        pack2Hit.text = GetPercentage(stats.pack2_fired, stats.pack2_hit);

        pack4Fired.text = stats.pack4_fired.ToString();
        pack4Hit.text = GetPercentage(stats.pack4_fired, stats.pack4_hit);

        lancerFired.text = stats.lancer_fired.ToString();
        lancerHit.text = GetPercentage(stats.lancer_fired, stats.lancer_hit);

        ionFired.text = stats.ion_fired.ToString();
        ionHit.text = GetPercentage(stats.ion_fired, stats.ion_hit);

        batteryFired.text = stats.battery_fired.ToString();
        batteryHit.text = GetPercentage(stats.battery_fired, stats.battery_hit);

        deactFired.text = stats.deact_fired.ToString();
        deactHit.text = GetPercentage(stats.deact_fired, stats.deact_hit);

        flashFired.text = stats.flash_fired.ToString();
        flashHit.text = GetPercentage(stats.flash_fired, stats.flash_hit);

        impulseFired.text = stats.impulse_fired.ToString();
        impulseHit.text = GetPercentage(stats.impulse_fired, stats.impulse_hit);

        phoenixFired.text = stats.phoenix_fired.ToString();
        phoenixHit.text = GetPercentage(stats.phoenix_fired, stats.phoenix_hit);

        scorpionFired.text = stats.scorpion_fired.ToString();
        scorpionHit.text = GetPercentage(stats.scorpion_fired, stats.scorpion_hit);

        apFired.text = stats.ap_fired.ToString();
        apHit.text = GetPercentage(stats.ap_fired, stats.ap_hit);

        deactMineDropped.text = stats.deact_mine_dropped.ToString();
        // For mines, the number dropped takes the place of shots fired as the denominator of the
        // hit rate.
        deactMineHit.text = GetPercentage(stats.deact_mine_dropped, stats.deact_mine_hit);

        impulseMineDropped.text = stats.impulse_mine_dropped.ToString();
        impulseMineHit.text = GetPercentage(stats.impulse_mine_dropped, stats.impulse_mine_hit);

        proxDropped.text = stats.prox_dropped.ToString();
        proxHit.text = GetPercentage(stats.prox_dropped, stats.prox_hit);

        // The remaining counters are shown raw, with no percentage label.
        detnoDropped.text = stats.detno_dropped.ToString();
        mineSweeps.text = stats.mine_sweeps.ToString();
        impulseAirShots.text = stats.impulse_air_shots.ToString();
        phxKillAssists.text = stats.phx_kill_assists.ToString();
        rezNetKills.text = stats.reznet_kills.ToString();

        handleName.text = $"Handle: {stats.user_name}";
        // The overall total adds only the four game-mode scores; the tank scores are left out. For
        // example, 300000 + 50000 + 0 + 20000 = 370000, which ranks as "Private". The sum is int
        // arithmetic, so in the default unchecked context it wraps if it passes int.MaxValue.
        int totalCombinedScore = stats.score_regular + stats.score_phoenix + stats.score_force + stats.score_lasers;
        totalScore.text = totalCombinedScore.ToString();
        totalRank.text = $"Overall Rank: {GetRank(totalCombinedScore)}";

        // A null, empty or whitespace-only team name is shown as "None", the same text
        // ResetStatSheet uses.
        string teamNameStr = string.IsNullOrWhiteSpace(stats.team_name) ? "None" : stats.team_name;
        teamName.text = $"Team: {teamNameStr}";

        // The tier id picks which child of the emblem parent to show, and the color id indexes
        // LobbyPlayerList.Singleton.emblemColors. Both are computed from the same score, so they
        // stay consistent with each other.
        int embIndex = RankConversion.scoreToEmblemTierId(totalCombinedScore);
        int embColorsIndex = RankConversion.scoreToEmblemColorId(totalCombinedScore);
        // The overall emblem uses the same combined four-mode total that the overall rank uses.
        Transform emb = embSummary.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];


        // Each per-mode and per-tank emblem below repeats the overall pattern, using that single
        // score instead of the total.
        embIndex = RankConversion.scoreToEmblemTierId(stats.score_regular);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_regular);
        emb = embRegular.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.scoreToEmblemTierId(stats.score_phoenix);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_phoenix);
        emb = embPhoenix.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.scoreToEmblemTierId(stats.score_force);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_force);
        emb = embForce.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.scoreToEmblemTierId(stats.score_lasers);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_lasers);
        emb = embLasers.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.scoreToEmblemTierId(stats.score_jackal);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_jackal);
        // The jackal score drives the embVan emblem group.
        emb = embVan.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.scoreToEmblemTierId(stats.score_lite);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_lite);
        emb = embLite.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.scoreToEmblemTierId(stats.score_cham);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_cham);
        emb = embCham.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.scoreToEmblemTierId(stats.score_mammoth);
        embColorsIndex = RankConversion.scoreToEmblemColorId(stats.score_mammoth);
        emb = embMammoth.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        // The counter-based emblems use amountToEmblemTierId with a second float argument that
        // differs by stat: 2.5 here, 0.1 for flag captures, 10 for mine sweeps. The tier call and
        // the color call must get the same value for their results to agree.
        embIndex = RankConversion.amountToEmblemTierId(stats.kills_drone, 2.5f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.kills_drone, 2.5f);
        emb = embDroneKills.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.amountToEmblemTierId(stats.flag_captures, 0.1f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.flag_captures, 0.1f);
        emb = embFlagCaptures.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.amountToEmblemTierId(stats.kills_recon_gun, 1f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.kills_recon_gun, 1f);
        emb = embGunKills.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.amountToEmblemTierId(stats.guns_replaced, 1.25f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.guns_replaced, 1.25f);
        emb = embGunReplacements.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.amountToEmblemTierId(stats.impulse_air_shots, 0.1f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.impulse_air_shots, 0.1f);
        emb = embImpulseAirShots.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.amountToEmblemTierId(stats.mine_sweeps, 10f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.mine_sweeps, 10f);
        emb = embMineSweeps.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.amountToEmblemTierId(stats.phx_kill_assists, 1f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.phx_kill_assists, 1f);
        emb = embPhxKillAssists.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        // The recon_captures counter drives the embStationCaptures group. Its text label is
        // reconCaptures.
        embIndex = RankConversion.amountToEmblemTierId(stats.recon_captures, 1f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.recon_captures, 1f);
        emb = embStationCaptures.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];

        embIndex = RankConversion.amountToEmblemTierId(stats.reznet_kills, 1f);
        embColorsIndex = RankConversion.amountToEmblemColorId(stats.reznet_kills, 1f);
        emb = embRezNetKills.GetChild(embIndex);
        emb.gameObject.SetActive(true);
        if (embIndex > 0) // 0 index is no emblem, only 1 color for not having an emblem
            emb.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[embColorsIndex];
    }

    /// <summary>
    /// On a cache hit the sheet is filled and shown in the same frame. On a miss with an id above
    /// zero, the fetch is started and the panel appears later. An uncached id of zero or below does
    /// nothing, so no panel is shown.
    /// </summary>
    public void RequestStatSheet(int playerId)
    {
        if (DataCache.Singleton.statSheets.ContainsKey(playerId))
        {
            // The cache stores the raw JSON string, so it is parsed again on every request.
            StatSheetInfo stats = StatSheetInfo.CreateFromJSON(DataCache.Singleton.statSheets[playerId]);
            // The team id is handed to TeamDataHandler before the sheet is updated. The network
            // path follows the same order.
            TeamDataHandler.Singleton.SetTeamId(stats.team_id);
            // Update and display go through Singleton rather than this, so the shared instance's
            // panel is the one filled.
            Singleton.UpdateStatSheeet(stats);
            Singleton.playerStatSheet.SetActive(true);
        }
        else if(playerId > 0)
            StartCoroutine(GetUserStatSheet(playerId));
    }

    /// <summary>
    /// Fetches one player's stat JSON from the game server's stats endpoint on port 3001. The host
    /// is NetworkManager.Singleton.ip and the path ends in the player id. A success shows the sheet
    /// and caches the JSON. Every failure only logs, so the panel stays hidden and a later request
    /// tries the network again.
    /// </summary>
    IEnumerator GetUserStatSheet(int userPlayerId)
    {
        string requestUrl = "http://" + NetworkManager.Singleton.ip + ":3001/stats/" + userPlayerId;
        // The using block disposes the request once the coroutine leaves it, after the response
        // has been read.
        using (UnityWebRequest webRequest = UnityWebRequest.Get(requestUrl))
        {
            // Execution pauses here until the request completes, so the switch below only sees a
            // finished result.
            yield return webRequest.SendWebRequest();

            // Each error case just logs; nothing is shown or cached.
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                    {
                        Debug.LogError("GetUserStatSheet WebRequest Error!");
                    }
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    {
                        Debug.LogError("GetUserStatSheet Error: " + webRequest.error);
                    }
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    {
                        Debug.LogError("GetUserStatSheet HTTP Error: " + webRequest.error);
                    }
                    break;
                case UnityWebRequest.Result.Success:
                    {
                        // The body is kept as text, both for parsing now and for storing in the
                        // cache below.
                        string data = webRequest.downloadHandler.text;
                        StatSheetInfo stats = StatSheetInfo.CreateFromJSON(data);
                        TeamDataHandler.Singleton.SetTeamId(stats.team_id);
                        Singleton.UpdateStatSheeet(stats);
                        Singleton.playerStatSheet.SetActive(true);
                        // The cache is written last. If parsing or UpdateStatSheeet throws, the
                        // coroutine stops before this line, so a response that could not be shown
                        // is never cached and RequestStatSheet fetches again next time.
                        DataCache.Singleton.statSheets[userPlayerId] = data;
                    }
                    break;
            }
        }
    }
}
