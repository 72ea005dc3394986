using UnityEngine;

/// <summary>
/// Colour tag lookups for each kind of object. Every table falls back to white for ids it does not
/// list.
/// </summary>
public static class ColorConversion {
  #region Color Tags

  /* Colors tags are as follows:
  *   0: Yellow
  *   1: Red
  *   2: Green
  *   3: Blue
  *   4: Grey
  *   5: Gold
  *   6-9: Unused, set to default in legacy (white)
  */

  // Returns a color based off of an inputted color tag
  // UI OBJECTS (Text, Crosshair). For more immersive colors, see the Tank and Shields.
  public static Color getRGBColor(int color) {
    // Tag 0 has no case here and falls to white, even though the tag list names it Yellow.
    switch (color) {
      case 1: return new Color(1.0f, 0f, 0f);                 //Red
      case 2: return new Color(0f, 1.0f, 0);                  //Green
      case 3: return new Color(0f, 0f, 1.0f);                 //Blue
      case 4: return Color.grey;
      case 5: return new Color(1.0f, 0.88f, 0f);              //Gold
      default: return Color.white;
    }
  }

  // For Tank. Ids are so that the same id is used for tanks, shields, and mines.
  // 6 and 7 are for team colors primarily.
  public static Color getRGBTankColor(int color) {
    // Tags 6 and 7 are used for team colours. Tag 8 is a full-intensity red, unlike tag 1.
    switch (color) {
      case 1: return new Color(0.86f, 0.0f, 0.0f, 1.0f);                                  // Red
      case 2: return new Color(0.25f, 1.0f, 0.25f, 1.0f);                                 // Green
      case 3: return Color.blue;                                                         // Blue
      case 4: return new Color(0.65f, 0.65f, 0.65f, 1.0f);                                // Grey/White
      case 5: return new Color(1.0f, 0.88f, 0.0f, 1.0f);                                  // Gold
      case 6: return new Color(1.0f, 0.75f, 1.0f, 1.0f);                                  // Pink (6)
      case 7: return new Color(0.86f, 0.375f, 1.0f, 1.0f);                                // Purple (7)
      case 8: return new Color(1.0f, 0.0f, 0.0f, 1.0f);                             // Solid Red
      default: return Color.white;                                                       // White
    }
  }

  // For Control Pad. Ids bullshittness that's a little outdated.
  public static Color getPadColor(int color) {
    // Pad colours list 0 explicitly and use the plain Unity constants for 1 to 4.
    switch (color) {
      case 0: return Color.white;
      case 1: return Color.red;
      case 2: return Color.green;
      case 3: return Color.blue;
      case 4: return Color.grey;
      case 5: return new Color(1.0f, 0.88f, 0.0f, 1.0f);                                 // Gold
      case 6: return new Color(1.0f, 0.5f, 1.0f, 1.0f);                                 // Pink
      case 7: return new Color(0.375f, 0.125f, 1.0f, 1.0f);                               // Purple
      default: return Color.white;
    }
  }

  // For Control Pad Cross
  public static Color getPadCrossColor(int color) {
    // The cross is black on white, gold, pink and purple pads, so it stays visible against them.
    switch (color) {
      case 0: return Color.black;
      case 1: return Color.red;
      case 2: return Color.green;
      case 3: return Color.blue;
      case 4: return Color.grey;
      case 5: return Color.black;
      case 6: return Color.black;
      case 7: return Color.black;
      default: return Color.white;
    }
  }

  // For Shields
  public static Color getRGBShieldColor(int color, float opacity) {
    // The alpha comes from the caller. Only the hue depends on the tag.
    switch (color) {
      case 1: return new Color(1.0f, 0.5f, 0.5f, opacity);                                // Red
      case 2: return new Color(0.5f, 1.0f, 0.5f, opacity);                                // Green
      case 3: return new Color(0.5f, 0.5f, 1.0f, opacity);                                // Blue
      case 4: return new Color(0.75f, 0.75f, 0.75f, opacity);                             // Grey/White
      case 5: return new Color(1.0f, 0.88f, 0.0f, opacity);                               // Gold
      case 6: return new Color(1.0f, 0.75f, 1.0f, opacity);                               // Pink (6)
      case 7: return new Color(0.8f, 0.625f, 1.0f, opacity);                              // Purple (7)
      // Unknown tags still keep the given opacity.
      default: return new Color(1.0f, 1.0f, 1.0f, opacity);                               // White
    }
  }

  // For Drones
  public static Color getRGBDroneColor(int color) {
    // Drones, mines and teleporters have no pink or purple entry, so tags 6 and 7 show white.
    switch (color) {
      case 1: return Color.red;                                                          // Red
      case 2: return new Color(0.33f, 1.0f, 0.33f);                                       // Green
      case 3: return Color.blue;                                                         // Blue
      case 4: return new Color(0.75f, 0.75f, 0.75f);                                      // Grey/White
      case 5: return new Color(1.0f, 0.88f, 0.0f);                                        // Gold
      default: return Color.white;                                                       // White
    }
  }

  // For Mines
  public static Color getRGBMineColor(int color) {
    switch (color) {
      case 1: return new Color(0.73f, 0.0f, 0.0f);                                        // Red
      case 2: return new Color(0.0f, 0.6f, 0.0f);                                         // Green
      case 3: return new Color(0.0f, 0.0f, 0.85f);                                        // Blue
      case 4: return Color.grey;                                                          // Grey/White
      case 5: return new Color(1.0f, 0.88f, 0.0f);                                        // Gold
      default: return Color.white;                                                        // White
    }
  }

  // For Radar. *doubles as team colors*
  public static Color getRGBRadarColor(int color) {
    // Radar shades are also used as team colours, so changing one changes both.
    switch (color) {
      case 1: return Color.red;                                                          // Red
      case 2: return Color.green;                                                        // Green
      case 3: return new Color(0.0f, 0.375f, 1.0f);                                      // Blue
      case 4: return new Color(0.65f, 0.65f, 0.65f);                                     // Grey/White
      case 5: return new Color(1.0f, 0.88f, 0.0f);                                       // Gold
      case 6: return new Color(1.0f, 0.85f, 1.0f);                                       // Pink (6)
      case 7: return new Color(0.625f, 0.5f, 1.0f);                                    // Purple (7)
      default: return Color.white;                                                       // White
    }
  }

  // For Teleporter
  public static Color getRGBTeleColor(int color) {
    switch (color) {
      case 1: return new Color(1.0f, 0.5f, 0.5f);                                        // Red
      case 2: return new Color(0.5f, 1.0f, 0.5f);                                        // Green
      case 3: return new Color(0.5f, 0.5f, 1.0f);                                        // Blue
      case 4: return new Color(0.5f, 0.5f, 0.5f);                                        // Grey/White
      case 5: return new Color(1.0f, 0.88f, 0.0f);                                       // Gold
      default: return new Color(1.0f, 1.0f, 1.0f);                                       // White
    }
  }

  /// <summary>
  /// Names follow the tag list above. Tags 6 and up return "Null".
  /// </summary>
  public static string colorIdToString(int color) {
    switch (color) {
      case 0: return "Yellow";
      case 1: return "Red";
      case 2: return "Green";
      case 3: return "Blue";
      case 4: return "Grey";
      case 5: return "Gold";
      default: return "Null";
    }
  }
  #endregion
}
