/// <summary>
/// Absolute hierarchy paths to the local player object and its Controller child.
/// </summary>
public static class Constants
{
    public const string PLAYER_MANAGER_PATH = "/NetworkManager/PlayerPool/LocalPlayer";
    public const string PLAYER_CONTROLLER_PATH = "/NetworkManager/PlayerPool/LocalPlayer/Controller";
}
