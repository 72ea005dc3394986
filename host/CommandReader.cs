// Host: does the Unity player's part of the player's input: runs one input command a line (clicks, typing, keys, waits, what the screen shows).
using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Commands, one a line, PATH an object path "/A/B/C" that reaches inactive objects too:
/// click PATH, dclick PATH (a double click), rdclick PATH (with the right button), type PATH TEXT, submit PATH, key NAME[+NAME], hold NAME SECONDS, wait SECONDS, show PATH, quit.
/// step runs one frame of the loop; the host runs it in real time, a test may step with a fixed frame time.
/// </summary>
public class CommandReader
{
    readonly Action step;
    readonly TextWriter output;

    public CommandReader(Action step, TextWriter output)
    {
        this.step = step;
        this.output = output;
    }

    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
            return;
        output.WriteLine("> " + line);
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        // As in Unity, an exception in an input event is logged and the loop goes on.
        try
        {
            switch (words[0])
            {
                case "click":
                    Click(rest);
                    break;
                case "dclick":
                    DoubleClick(rest, PointerEventData.InputButton.Left);
                    break;
                case "rdclick":
                    DoubleClick(rest, PointerEventData.InputButton.Right);
                    break;
                case "type":
                    Type(rest);
                    break;
                case "submit":
                    Submit(rest);
                    break;
                case "key":
                    Key(rest);
                    break;
                case "set":
                    Set(rest);
                    break;
                case "hold":
                    string[] hold = rest.Split(' ');
                    KeyCode held = ParseKey(hold[0]);
                    Input.SetKey(held, true);
                    Wait(ParseSeconds(hold[1]));
                    Input.SetKey(held, false);
                    break;
                case "wait":
                    Wait(ParseSeconds(rest));
                    break;
                case "show":
                    GameObject shown = Find(rest);
                    if (shown == null)
                        output.WriteLine("no object at " + rest);
                    else
                        Show(shown.transform, rest, "", !shown.activeInHierarchy);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Runs the loop until the engine's real time has moved on by seconds, or the program quits.
    /// </summary>
    public void Wait(float seconds)
    {
        float end = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < end - 0.0001f && !Engine.quitRequested)
            step();
    }

    /// <summary>
    /// The object at "/A/B/C", active or not.
    /// </summary>
    public static GameObject Find(string path)
    {
        string[] parts = path.Trim('/').Split('/', 2);
        foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            if (root.name != parts[0])
                continue;
            Transform found = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
            if (found != null)
                return found.gameObject;
        }
        return null;
    }

    // A Button's click or a Toggle's flip, through the UI's click handler; the UI ignores clicks on hidden controls.
    void Click(string path, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
    {
        GameObject target = Find(path);
        if (target == null)
        {
            output.WriteLine("no object at " + path);
            return;
        }
        IPointerClickHandler[] handlers = target.GetComponents<IPointerClickHandler>();
        if (handlers.Length == 0)
            output.WriteLine("nothing to click at " + path);
        // The press selects the control under it, so a focused field loses the focus, as Unity's input module does.
        else if (target.activeInHierarchy)
            EventSystem.current?.SetSelectedGameObject(target);
        foreach (IPointerClickHandler handler in handlers)
            handler.OnPointerClick(new PointerEventData { button = button });
    }

    // Two clicks a frame apart, which the code reads as a double click (rdclick: with the right button); not on a hidden
    // control.
    void DoubleClick(string path, PointerEventData.InputButton button)
    {
        GameObject target = Find(path);
        if (target != null && !target.activeInHierarchy)
        {
            output.WriteLine("not on screen: " + path);
            return;
        }
        Click(path, button);
        step();
        Click(path, button);
    }

    // A slider's value, or a dropdown's option by its text or index; the control takes the focus, as a drag does.
    void Set(string rest)
    {
        string[] words = rest.Split(' ', 2);
        GameObject target = Find(words[0]);
        if (target == null || !target.activeInHierarchy)
        {
            output.WriteLine("no control on screen at " + words[0]);
            return;
        }
        EventSystem.current?.SetSelectedGameObject(target);
        string value = words.Length > 1 ? words[1].Trim() : "";
        if (target.GetComponent<Slider>() is Slider slider)
            slider.value = float.Parse(value, CultureInfo.InvariantCulture);
        else if (target.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
        {
            int index = dropdown.options.FindIndex(option => option.text == value);
            dropdown.value = index >= 0 ? index : int.Parse(value);
        }
        else
            output.WriteLine("nothing to set at " + words[0]);
    }

    // Clicks into the field and types the text over what it held.
    void Type(string rest)
    {
        string[] words = rest.Split(' ', 2);
        TMP_InputField field = VisibleField(words[0]);
        if (field == null)
            return;
        field.ActivateInputField();
        field.text = words.Length > 1 ? words[1] : "";
    }

    // Enter in the field: it submits its text, and Return is down for that frame.
    void Submit(string path)
    {
        TMP_InputField field = VisibleField(path);
        if (field == null)
            return;
        field.ActivateInputField();
        field.onSubmit.Invoke(field.text);
        Key("Return");
    }

    TMP_InputField VisibleField(string path)
    {
        GameObject target = Find(path);
        TMP_InputField field = target != null ? target.GetComponent<TMP_InputField>() : null;
        if (field == null)
            output.WriteLine("no input field at " + path);
        else if (!target.activeInHierarchy)
        {
            output.WriteLine("input field not on screen: " + path);
            return null;
        }
        return field;
    }

    // Pressed for one frame; the release shows in the next.
    void Key(string names)
    {
        KeyCode[] keys = Array.ConvertAll(names.Split('+'), ParseKey);
        foreach (KeyCode key in keys)
            Input.SetKey(key, true);
        step();
        foreach (KeyCode key in keys)
            Input.SetKey(key, false);
    }

    static KeyCode ParseKey(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name.Trim(), true);

    static float ParseSeconds(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    // One line an object: its texts and controls; inactive objects are marked and, unless the shown root is hidden
    // itself, not opened. Runs of hidden siblings of one name are counted on one line.
    void Show(Transform t, string name, string indent, bool all)
    {
        GameObject go = t.gameObject;
        string state = !go.activeSelf ? " (inactive)" : indent.Length == 0 && !go.activeInHierarchy ? " (parent inactive)" : "";
        output.WriteLine(indent + name + Describe(go) + state);
        if (!go.activeSelf && !all && indent.Length > 0)
            return;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            int same = 1;
            while (!child.gameObject.activeSelf && i + same < t.childCount && t.GetChild(i + same).name == child.name
                && !t.GetChild(i + same).gameObject.activeSelf)
                same++;
            if (same > 1)
            {
                output.WriteLine(indent + "  " + child.name + " (inactive) x" + same);
                i += same - 1;
                continue;
            }
            Show(child, child.name, indent + "  ", all);
        }
    }

    static string Describe(GameObject go)
    {
        string text = "";
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is TMP_Text label)
                text += " \"" + label.text.Replace("\n", "\\n") + "\"" + (label.color != Color.white ? " [color " + label.color + "]" : "");
            else if (c is TMP_InputField field)
                text += " [input \"" + field.text + "\"" + (field.isFocused ? ", focused" : "") + "]";
            else if (c is Button button)
                text += button.interactable ? " [button]" : " [button, not interactable]";
            else if (c is Toggle toggle)
                text += toggle.isOn ? " [toggle on]" : " [toggle off]";
            else if (c is Slider slider)
                text += " [slider " + slider.value.ToString(CultureInfo.InvariantCulture) + "]";
            else if (c is Image image)
                text += " [image " + image.color + "]";
            else if (c is ScrollRect scroll)
                text += " [scroll " + scroll.normalizedPosition.y.ToString(CultureInfo.InvariantCulture) + "]";
            else if (c is TMP_Dropdown dropdown)
                text += " [dropdown " + dropdown.value + ": " + string.Join(", ", dropdown.options.ConvertAll(option => option.text)) + "]";
            else if (c is NetworkManager network)
                text += " [ServerTick " + network.ServerTick + "]";
            else if (c is AudioSource audio)
                text += (audio.isPlaying ? " [playing" : " [stopped") + ", volume " + audio.volume.ToString(CultureInfo.InvariantCulture) + "]";
            else if (c is Rigidbody body)
                text += $" [at {body.position}, speed {body.linearVelocity.magnitude.ToString("0.0", CultureInfo.InvariantCulture)}]";
            else if (c is MineBehavior mine)
                text += $" [{ColorConversion.colorIdToString(mine.colorId)} mine {mine.mineId}]";
            else if (c is EnemyController bot)
                text += $" [bot hp {bot.currentHealth.ToString(CultureInfo.InvariantCulture)}{(bot.isEngaged ? ", engaged" : "")}]";
            else if (c is PlayerInterpolator remote)
                text += $" [at {remote.transform.position}, heading {remote.transform.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture)}, turret {remote.turret.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture)}]";
            else if (c is FlagManager flag)
                text += $" [at {flag.transform.position}]";
            else if (c is ShotBehavior shot)
                text += $" [shot speed {shot.speed.ToString(CultureInfo.InvariantCulture)}, force {shot.force.ToString(CultureInfo.InvariantCulture)}]";
            else if (c is AudioListener)
                text += " [listener volume " + AudioListener.volume.ToString(CultureInfo.InvariantCulture) + "]";
            else if (c is UnityEngine.Rendering.Volume volume)
                text += volume.enabled ? " [volume on]" : " [volume off]";
            else if (c is Renderer renderer && !renderer.enabled)
                text += " [hidden]";
            else if (c is DroneGun drone)
                text += $" [drone at {drone.transform.position}{(drone.isRespawning ? ", down" : "")}]";
            else if (c is BaseConController station)
                text += $" [station colour {station.colorId}{(station.isBeingCaptured ? ", being captured" : "")}]";
            else if (c is ReconGun gun)
                text += $" [gun colour {gun.colorId}, {(gun.isActive ? "on" : "off")}]";
            else if (c is UserPrefs)
                text += $" [screen {Screen.width}x{Screen.height}{(Screen.fullScreen ? " full screen" : " windowed")}]";
        }
        return text;
    }
}
