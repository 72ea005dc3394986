/*
 * Each frame, colours the player's tank icon by health, then by armour, against the tank's base
 * values. The first band that matches wins: red, orange, yellow, yellow-green, green, or blue at
 * full armour. Alpha drops to 0.2 while cloaked. The controller is found by path in Start, so
 * Update depends on it existing by then.
 */
using UnityEngine;
using UnityEngine.UI;

public class TankIconColorUI : MonoBehaviour
{
    public Image tankIcon;

    private Controller playerController;

    public Color blueColor;
    public Color greenColor;
    public Color yellowColor;
    public Color yellowGreenColor;
    public Color orangeColor;
    public Color redColor;

    // Start is called before the first frame update
    void Start()
    {
        playerController = GameObjectHelper.GetGameObjectFromPath<Controller>(Constants.PLAYER_CONTROLLER_PATH);
    }

    // Update is called once per frame
    void Update()
    {
        // With baseHealth 300, health 150 is not below 100 but is below 200, so the icon is
        // orange. Armour is only checked once health is at two thirds or more.
        if (playerController.playerHealth.currentHealth < (playerController.tankProps.baseHealth / 3f))
        {
            // The alpha is written into the public colour field itself, so the value set in the
            // inspector changes at runtime.
            redColor.a = playerController.tankModules.cloakEnabled ? 0.2f : 1f;
            tankIcon.color = redColor;
        }
        else if (playerController.playerHealth.currentHealth < ((playerController.tankProps.baseHealth * 2f) / 3f))
        {
            orangeColor.a = playerController.tankModules.cloakEnabled ? 0.2f : 1f;
            tankIcon.color = orangeColor;
        }
        else if (playerController.playerHealth.currentArmor <= 0)
        {
            yellowColor.a = playerController.tankModules.cloakEnabled ? 0.2f : 1f;
            tankIcon.color = yellowColor;
        }
        else if (playerController.playerHealth.currentArmor < (playerController.tankProps.baseArmor / 2f))
        {
            yellowGreenColor.a = playerController.tankModules.cloakEnabled ? 0.2f : 1f;
            tankIcon.color = yellowGreenColor;
        }
        else if (playerController.playerHealth.currentArmor < playerController.tankProps.baseArmor)
        {
            greenColor.a = playerController.tankModules.cloakEnabled ? 0.2f : 1f;
            tankIcon.color = greenColor;
        }
        else
        {
            blueColor.a = playerController.tankModules.cloakEnabled ? 0.2f : 1f;
            tankIcon.color = blueColor;
        }
    }
}
