/*
 * Shows one gameplay tip, a title and a body, picked from a per-arena subset of a shared tip list.
 * OnEnable takes the subset size from the ArenaPool arena flags, seeds the position from the
 * server tick and fills the text. NextTip steps that position with wraparound and refreshes the
 * text. _SetText tests the same flags in the same order as OnEnable, so the index fits the list it
 * reads while the flags stay unchanged. The on-screen toggle is loaded from a UserPrefs toggle,
 * and SetGameTips writes it back and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameTipsUI : MonoBehaviour
{
    private static GameTipsUI _singleton;
    /// <summary>
    /// The first instance assigned is kept. A later, different instance logs a message and has its
    /// GameTipsUI component destroyed, since the component is what Destroy receives; its GameObject
    /// stays.
    /// </summary>
    public static GameTipsUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(GameTipsUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    /// <summary>
    /// Each body sits at the same position as its title in _tipTitles, and the numbered comments
    /// give that position.
    /// </summary>
    private List<string> _gameTips = new List<string>
    {
// 0 - Aimming Preciesly at Lites
        "Lites have a low front profile that can make them more difficult to hit. Using precision aim, considering adjusting your turret slightly down to increase the chance of hitting an enemy Lite. This tactic can be applied to all other tanks as well.",
// 1 - Mixing it up, path of least resistance
        "You don't always have to go face-to-face with an enemy to earn a kill. Other methods such as laying a stack of prox mines, pulling an enemy flag, or lauching HEAT rounds from distance all have the potential to award enemy kills.",
// 2 - Blocking
        "Force in numbers! A battle can quickly become lopsided if you are down a player. Thus keeping a friendly alive is just as important as staying alive yourself. If you a notice a friendly low on shields or health, try to get in the way of incoming fire so that friendly may regenerate some shields and stay in battle.",
// 3 - Bouncing
        "While your tank is in mid-air disengage thruster while close to the ground. Immediately upon landing engage the thrusters again. When performed properly, your tank will seem to bounce off the ground. This can be an effective evasive tactic - however be careful not too land too hard to avoid taking fall damage!",
// 4 - Capturing a Flag
        "To successfully capture an enemy flag, teamwork is critical. Consider designating different roles to team members for getting the flag out of enemy base, relaying the flag back to your own base, and fighting off enemies that will be in pursuit. A successful capture grants every team members a number of kills equal to that of the opponents.",
// 5 - Impulse Wars Specific
        "Impulse missiles are much more effective when striking an opponent on or very near a ramp.",
// 6 - Gold Reload Pads
        "Gold reload pads are permanently neutral meaning any color can use them and they can never be captured. They provide positive battery feed for all colors.",
// 7 - Keyboard Aiming
        "Keyboard aiming is tough at first. Utilizing precision aim (by holding down Left Shift while aiming) may help, and precision aim speeds may be adjusted per tank in the user [F4] settings. Aiming ultimately ends up a combination of not just your turret's orientation, but tank itself as well. And last but not least, controllers are supported too!",
// 8 - Maximizing Shields Regen
        "Shifting shields properly enables both sides to recharge simultaneously maximizing your shields regen rate keeping you alive longer in battle. A common tactic to achieve this is to shift shields from and to the side with less shields (by pressing Q or E) promptly followed by allocations equalize (Right Ctrl).",
// 9 - Impulse Wars Specific
        "Receive 2000 bonus points for hitting an enemy that's mid-air with a missile!",
// 10 - Non-Lethal Scoring
        "There are ways to earn score in Rezarus besides kills. Capturing reload pads, destroying enemy drones and reload station guns, and hitting other players with non-lethal weapons such as flash missiles and deact mines awards points. But note that non-lethal missiles only take effect when the other player's shields are low enough.",
// 11 - Phoenix Wars Specific
        "Phoenix missiles deal 50 damage, meaning it only takes two to destroy an unshielded Lite!",
// 12 - Pink Reload Pads, Entering, Hotswaps, Impulse Wars Specific
        "Pink reload pads only appear in impulse wars. They may be entered, but also instantly refill your inventory and heal passively. You may also hotswap configurations while making contact with one. Hotswaps configs will display on the right of the screen when available.",
// 13 - Scorpion, Impulse Wars Specific
        "Use a scorpion missile to pull an enemy tank in your direction. This is effective at pulling an enemy tank up a ramp, into a pit or into a more vulnerable position!",
// 14 - Practice Bots
        "If you're having trouble against players consider practicing against stationary and moving bots in the practice arena.\r\n\r\nPractice bots may be destroyed for points that count towards your score under the Total Wars category in your stat sheet.",
// 15 - Targeting
        "During battle a team should try to concentrate fire on the same enemy tank to more efficiently eliminate opponents.",
    };

    private List<string> _tipTitles = new List<string>
    {
        "Aiming at Lites",
        "Alternative Kill Methods",
        "Blocking",
        "Bouncing",
        "Capturing a Flag",
        "Impulse Missiles",
        "Gold Reload Pads",
        "Keyboard Aiming",
        "Maximizing Shield Regen",
        "Moonshots",
        "Non-Lethal Scoring",
        "Phoenix Missiles",
        "Pink Reload Pads",
        "Scorpion Missiles",
        "Target Practice",
        "Targeting",
    };

    /// <summary>
    /// The four arena subsets hold positions into both _gameTips and _tipTitles, and their order is
    /// the order NextTip walks.
    /// </summary>
    private List<int> _gameTipsReg = new List<int>
    {
        0,1,2,4,7,8,10,14,15
    };

    private List<int> _gameTipsImpulse = new List<int>
    {
        0,5,7,9,12,13,14
    };

    private List<int> _gameTipsPhoenix = new List<int>
    {
        0,3,7,11,14
    };

    private List<int> _gameTipsLasers = new List<int>
    {
        2,6,7,8,14,15
    };

    /// <summary>
    /// Length of the active subset and the modulus for currentIdx; OnEnable sets it to 1 when no
    /// arena flag is set, which keeps the index at 0.
    /// </summary>
    private int modCount;
    public int currentIdx;

    public TMP_Text tipTitle;
    public TMP_Text tipText;
    public Toggle gameTipsToggle;

    private void Awake()
    {
        Singleton = this;
    }

    private void OnEnable()
    {
        modCount = 1;
        if (ArenaPool.Singleton.isTotalWarsArena)
        {
            modCount = _gameTipsReg.Count;
        }
        if (ArenaPool.Singleton.isImpulseWarsArena)
        {
            modCount = _gameTipsImpulse.Count;
        }
        if (ArenaPool.Singleton.isPhoenixWarsArena)
        {
            modCount = _gameTipsPhoenix.Count;
        }
        // Each matching flag overwrites modCount, so when several flags are set the last one
        // checked (laser wars) wins; _SetText resolves flags in the same order.
        if (ArenaPool.Singleton.isLaserWarsArena)
        {
            modCount = _gameTipsLasers.Count;
        }
        // The starting tip follows the server tick. For example, tick 1003 in an impulse arena
        // gives 1003 % 7 = 2, and _gameTipsImpulse[2] = 7 shows "Keyboard Aiming".
        currentIdx = (int)NetworkManager.Singleton.ServerTick % modCount;
        _SetText();
        // Loads the saved toggle state into the on-screen toggle; SetGameTips copies it back the
        // other way.
        gameTipsToggle.isOn = UserPrefs.Singleton.toggleGameTips.isOn;
        // The first child's visibility comes from userOptions.GameTips, which is read separately
        // from the toggle state above.
        transform.GetChild(0).gameObject.SetActive(UserPrefs.Singleton.userOptions.GameTips);
    }

    /// <summary>
    /// Adds direction and wraps the result into 0..modCount-1. The C# remainder keeps the sign of
    /// the dividend, so stepping back from 0 with modCount 9 gives -1 % 9 = -1, which the next line
    /// corrects to 8.
    /// </summary>
    public void NextTip(int direction)
    {
        currentIdx += direction;
        currentIdx %= modCount;
        if (currentIdx < 0)
            currentIdx += modCount;
        _SetText();
    }
    /// <summary>
    /// Maps currentIdx through the active subset to a tip position, then writes the matching title
    /// and body. With no arena flag set, tip stays 0 and the first tip shows.
    /// </summary>
    private void _SetText()
    {
        int tip = 0;
        if (ArenaPool.Singleton.isTotalWarsArena)
        {
            tip = _gameTipsReg[currentIdx];
        }
        if (ArenaPool.Singleton.isImpulseWarsArena)
        {
            tip = _gameTipsImpulse[currentIdx];
        }
        if (ArenaPool.Singleton.isPhoenixWarsArena)
        {
            tip = _gameTipsPhoenix[currentIdx];
        }
        if (ArenaPool.Singleton.isLaserWarsArena)
        {
            tip = _gameTipsLasers[currentIdx];
        }
        tipTitle.text = _tipTitles[tip];
        tipText.text = _gameTips[tip];
    }

    /// <summary>
    /// Reverses the loading done in OnEnable: pushes the on-screen toggle into UserPrefs and
    /// persists it.
    /// </summary>
    public void SetGameTips()
    {
        UserPrefs.Singleton.toggleGameTips.isOn = gameTipsToggle.isOn;
        UserPrefs.Singleton.Save(false);
    }
}
