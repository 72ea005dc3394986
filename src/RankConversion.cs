using UnityEngine;

/// <summary>
/// Converts rank ids and scores into rank names and emblem colour and tier ids.
/// </summary>
public static class RankConversion {
  #region Rank Tags
  // Rank Tags are as follows:
  /*
  *   -3: Staff
  *   -2: Sr. Battleop
  *   -1: Battleop
  *   00: Newbie (Unused)
  *   01: Cadet
  *
  *   02: Private
  *   03: Private SC
  *   04: Private FC
  *
  *   05: Lance Corporal
  *   06: Corporal
  *   07: Sergeant
  *   08: Staff Sgt
  *   09: Gunnery Sgt
  *   10: Master Sgt
  *   11: 2nd Sgt
  *   12: 1st Sgt
  *   13: Master Gunnery Sgt
  *   14: Sergeant Major
  *
  *   15: 2nd Lieutenant
  *   16: 1st Lieutenant
  *   17: Captain
  *   18: Major
  *   19: Lt. Colonel
  *   20: Colonel
  *   21: Brigadier General
  *   22: Major General
  *   23: Lieutenant General
  *   24: General
  */

  // Returns a string of the rank depending on the given ID
  public static string IdToRank(int rankId) {
    // Negative ids are staff ranks. Ids outside -3..24 return "Null".
    switch (rankId) {
      // Staff and BattleOps are ranked at different places because of accessibility.
      case -3: return "Rezarus Staff";
      case -2: return "Senior BattleOp";
      case -1: return "BattleOp";
      case 00: return "Newbie";
      case 01: return "Cadet";
      case 02: return "Private";
      case 03: return "Private SC";
      case 04: return "Private FC";
      case 05: return "Lance Corporal";
      case 06: return "Corporal";
      case 07: return "Sergeant";
      case 08: return "Staff Sergeant";
      case 09: return "Gunnery Sgt";
      case 10: return "Master Sergeant";
      case 11: return "Second Sergeant";
      case 12: return "First Sergeant";
      case 13: return "Master Gunnery Sgt";
      case 14: return "Sergeant Major";
      case 15: return "2nd Lieutenant";
      case 16: return "1st Lieutenant";
      case 17: return "Captain";
      case 18: return "Major";
      case 19: return "Lieutenant Colonel";
      case 20: return "Colonel";
      case 21: return "Brigadier General";
      case 22: return "Major General";
      case 23: return "Lieutenant General";
      case 24: return "General";
      default: return "Null";
    }
  }

  /// <summary>
  /// Thresholds scale with modifier. With modifier 2, a score of 150 is still below 200 and returns
  /// 0.
  /// </summary>
  public static int amountToEmblemColorId(int score, float modifier = 1) {
    // Score Calculation
    // Cadet, Metallic
    if (score < 100*modifier) return 0;
    // Private, Bronze (100) *
    if (score < 1000*modifier) return 1;
    // Private SC+, Silver (1000) *
    if (score < 10000*modifier) return 2;
    // Private FC+, Gold (10000) *
    if (score < 50000*modifier) return 3;
    // Lieutenants, Soldier (50000) *
    if (score < 150000*modifier) return 4;
    // Colonel and above, if they have enough score calculated
    return 0;
  }
  /// <summary>
  /// Each band of five tiers restarts at 1. For example, 150 gives 1 and 950 gives 5.
  /// </summary>
  public static int amountToEmblemTierId(int score, float modifier = 1) {
    // The default emblem for anything below one
    if (score < 1) return 0;
    // Tier = Silver - Color = Metallic
    if (score < 10*modifier) return 1;
    // Tier = Silver - Color = Metallic
    if (score < 25*modifier) return 2;
    // Tier = Silver - Color = Metallic
    if (score < 50*modifier) return 3;
    // Tier = Silver - Color = Metallic
    if (score < 75*modifier) return 4;
    // Colonel scores
    if (score < 100*modifier) return 5;

    // Tier = Gold - Color = Bronze
    if (score < 200*modifier) return 1;
    // Tier = Gold - Color = Bronze
    if (score < 300*modifier) return 2;
    // Tier = Gold - Color = Bronze
    if (score < 500*modifier) return 3;
    // Tier = Gold - Color = Bronze
    if (score < 750*modifier) return 4;
    // Brigadier General scores
    if (score < 1000*modifier) return 5;

    // Tier = Ruby - Color = Silver
    if (score < 2000*modifier) return 1;
    // Tier = Ruby - Color = Silver
    if (score < 3000*modifier) return 2;
    // Tier = Ruby - Color = Silver
    if (score < 5000*modifier) return 3;
    // Tier = Ruby - Color = Silver
    if (score < 7500*modifier) return 4;
    // Major General scores
    if (score < 10000*modifier) return 5;

    // Tier = Sapphire - Color = Gold
    if (score < 20000*modifier) return 1;
    // Tier = Sapphire - Color = Gold
    if (score < 30000*modifier) return 2;
    // Tier = Sapphire - Color = Gold
    if (score < 50000*modifier) return 3;
    // Tier = Sapphire - Color = Gold
    if (score < 75000*modifier) return 4;
    // Lieutenant General
    if (score < 100000*modifier) return 5;

    // Tier = Diamond
    // Remainder of high score
    return 0;
  }

  /// <summary>
  /// Bands match the five-tier groups of scoreToEmblemTierId. For example, 1000000 to 9999999 gives
  /// 1.
  /// </summary>
  public static int scoreToEmblemColorId(int score) {
    // Invalid
    if (score < 1000000) return 0;
    // Silver
    if (score < 10000000) return 1;
    // Gold
    if (score < 50000000) return 2;
    // Sapphire
    if (score < 150000000) return 3;
    // Remainder of high score (invalid)
    return 4;
  }
  /// <summary>
  /// Use together with scoreToEmblemColorId: the colour picks the band and this picks the step
  /// within it. For example, 3500000 gives colour 1 and tier 3.
  /// </summary>
  public static int scoreToEmblemTierId(int score) {
    // Tier = Silver - Color = Metallic
    if (score == 0) return 0;

    // Tier = Silver - Color = Bronze
    if (score < 100000) return 1;
    // Tier = Silver - Color = Bronze
    if (score < 250000) return 2;
    // Tier = Silver - Color = Bronze
    if (score < 500000) return 3;
    // Tier = Silver - Color = Bronze
    if (score < 750000) return 4;
    // Private FC scores
    if (score < 1000000) return 5;

    // Tier = Gold - Color = Bronze
    if (score < 2000000) return 1;
    // Tier = Gold - Color = Bronze
    if (score < 3000000) return 2;
    // Tier = Gold - Color = Bronze
    if (score < 5000000) return 3;
    // Tier = Gold - Color = Bronze
    if (score < 7500000) return 4;
    // Gunnery Sergeant scores
    if (score < 10000000) return 5;

    // Tier = Ruby - Color = Silver
    if (score < 15000000) return 1;
    // Tier = Ruby - Color = Silver
    if (score < 22500000) return 2;
    // Tier = Ruby - Color = Silver
    if (score < 30000000) return 3;
    // Tier = Ruby - Color = Silver
    if (score < 40000000) return 4;
    // Sergeant Major scores
    if (score < 50000000) return 5;

    // Tier = Sapphire - Color = Gold
    if (score < 62500000) return 1;
    // Tier = Sapphire - Color = Gold
    if (score < 75000000) return 2;
    // Tier = Sapphire - Color = Gold
    if (score < 90000000) return 3;
    // Tier = Sapphire - Color = Gold
    if (score < 115000000) return 4;
    // Lieutenant Colonel scores
    if (score < 150000000) return 5;

    // Tier = Diamond
    // Unobtainable without Admin tomfoolery
    if (score < 200000000) return 1;
    // Tier = Diamond
    // Unobtainable without Admin tomfoolery
    if (score < 300000000) return 2;
    // Tier = Diamond
    // Unobtainable without Admin tomfoolery
    if (score < 500000000) return 3;
    // Tier = Diamond
    // Unobtainable without Admin tomfoolery
    if (score < 750000000) return 4;
    // Tier = Diamond
    if (score < 1000000000) return 5;

    // Will never be reached unless you are double-elite
    return 0;
  }

  /// <summary>
  /// Thresholds line up with the tier steps above, so a rank change always coincides with a tier
  /// change.
  /// </summary>
  public static string ScoreToRank(int score) {
    // Negative scores also return "Newbie".
    if (score < 100000) return "Newbie";
    if (score < 250000) return "Cadet";
    if (score < 500000) return "Private";
    if (score < 750000) return "Private SC";
    if (score < 1000000) return "Private FC";
    if (score < 2000000) return "Lance Corporal";
    if (score < 3000000) return "Corporal";
    if (score < 5000000) return "Sergeant";
    if (score < 7500000) return "Staff Sergeant";
    if (score < 10000000) return "Gunnery Sergeant";
    if (score < 15000000) return "Master Sergeant";
    if (score < 22500000) return "Second Sergeant";
    if (score < 30000000) return "First Sergeant";
    if (score < 40000000) return "Master Gunnery Sgt";
    if (score < 50000000) return "Sergeant Major";
    if (score < 62500000) return "2nd Lieutenant";
    if (score < 75000000) return "1st Lieutenant";
    if (score < 90000000) return "Captain";
    if (score < 115000000) return "Major";
    if (score < 150000000) return "Lieutenant Colonel";
    if (score < 200000000) return "Colonel";
    if (score < 300000000) return "Brigadier General";
    if (score < 500000000) return "Major General";
    if (score < 750000000) return "Lieutenant General";
    if (score < 1000000000) return "General";
    // Reached only for scores of 1000000000 and above.
    return "Error";
  }

  #endregion
}
