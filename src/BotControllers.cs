/*
 * Applies server messages about the practice arena's bots on this client and runs their respawn
 * timers. Each static handler reads a fixed bit layout from a Riptide message and drops it unless
 * the local player is in the same practice-wars arena. It then acts on the bot found by its child
 * index under the arena's bot container. Kills hide the bot and start a respawn coroutine on the
 * singleton. Spawn, engage and periodic update messages reactivate bots or push engagement and
 * health into their EnemyController.
 */
using System.Collections;
using Riptide;
using UnityEngine;
using MessageSendMode = Riptide.MessageSendMode;

public class BotControllers : MonoBehaviour
{
    // Runtime variables
    public int localEngagedToBotId;
    
    // Singleton
    private static BotControllers _singleton;

    public static BotControllers Singleton
    {
        get => _singleton;
        // The first instance registered wins; a later, different instance has its component
        // destroyed, so the static handlers reach one object.
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"BotControllers instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    // Lifecycle
    private void Awake()
    {
        Singleton = this;
    }

    private void OnDisable()
    {
        // The engaged bot is stored as its index + 1; 0 counts as "not engaged".
        if (localEngagedToBotId > 0)
        {
            transform.GetChild(localEngagedToBotId - 1).GetComponent<EnemyController>().DisEngage();
        }

        // Every bot child is reactivated, including bots still hidden after a kill.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    // Respawn control
    public void RespawnBot(int botId)
    {
        StartCoroutine(_RespawnBot(botId));
    }
    
    private IEnumerator _RespawnBot(int botId)
    {
        // The bot is reset to its spawn pose once after 5 seconds while still hidden, and is made
        // visible after 32 seconds unless a botSpawn message activated it sooner.
        var maxRespawnTimer = 32;
        var spawnPositionSet = false;
        var botTransform = transform.GetChild(botId);
        
        float counter = 0;
        while (counter < maxRespawnTimer)
        {
            counter += Time.deltaTime;
            if (counter > 5) // move during invisibility then turn it on
            {
                if (!spawnPositionSet)
                {
                    botTransform.GetComponent<BasicMovementController>().Respawn();
                    spawnPositionSet = true;
                }
            }
            yield return null;
        }
        if (!botTransform.gameObject.activeSelf) botTransform.gameObject.SetActive(true);
                
    }
    
    [MessageHandler((ushort)ServerToClientId.botKill)]
    private static void BotKill(Riptide.Message message)
    {
        // Layout: 12-bit killer client id, then 5-bit bot index. The location is not sent; it is
        // taken from the killer's known player info.
        message.GetBits(12, out ushort clientId);
        var fromSelf = NetworkManager.Singleton.client.Id == clientId;
        var location = fromSelf
            ? NetworkManager.Singleton.playerController.config.info.location
            : PlayerPool.Singleton.players[clientId].info.location;
        
        // only affect players on the same map!
        if (NetworkManager.Singleton.playerController.config.info.location == location &&
            ArenaPool.Singleton.IsPracticeWarsArena(location))
        {
            // The bot index is read only after the location check passes; 5 bits allow indices 0
            // to 31.
            message.GetBits(5, out ushort botId);
            var botTransform = ArenaPool.Singleton.ArenaBots().GetChild(botId);
            // Explosion pool entry 15 is spawned at the bot's position before the bot is hidden.
            ExplosionPool.Singleton.SpawnObject(15, botTransform.position, 0);
            
            var enemyController = botTransform.GetComponent<EnemyController>();
            enemyController.isDestroyed = true;
            enemyController.DisEngage();

            botTransform.gameObject.SetActive(false);

            // The respawn is scheduled on the singleton because this handler is static and has no
            // instance of its own.
            Singleton.RespawnBot(botId);
            
            // If the radar was locked on this bot, the selection moves to the next bot so it does
            // not stay on a hidden one.
            if (BotTargetBox.Singleton.currentRadarBotId == botId) 
            {
                BotTargetBox.Singleton.AutoSwitchToNextBot();
            }

            if (fromSelf)
            {
                // Only the killer's own client credits itself: score gains the full bounty and the
                // player's bounty gains half of it, truncated; for example, bounty 25 adds 25
                // score and 12 bounty.
                var bounty = (uint) enemyController.bounty;
                PlayerPool.Singleton.localPlayerManager.stats.botKills += 1;
                PlayerPool.Singleton.localPlayerManager.stats.score += bounty;
                PlayerPool.Singleton.localPlayerManager.stats.bounty +=  bounty / 2;
                PlayerPool.Singleton.localPlayerManager.stats.updated = true;
            }
        }
    }

    [MessageHandler((ushort)ServerToClientId.botSpawn)]
    private static void BotSpawn(Riptide.Message message)
    {
        // Layout: 8-bit arena location, then 5-bit bot index.
        message.GetBits(8, out ushort location);
        
        // only affect players on the same map!
        if (NetworkManager.Singleton.playerController.config.info.location == location &&
            ArenaPool.Singleton.IsPracticeWarsArena(location))
        {
            message.GetBits(5, out ushort botId);
            ArenaPool.Singleton.ArenaBots().GetChild(botId).gameObject.SetActive(true);
        }
    }
    
    [MessageHandler((ushort)ServerToClientId.botEngage)]
    private static void BotEngage(Riptide.Message message)
    {
        message.GetBits(12, out ushort clientId);
        var fromSelf = NetworkManager.Singleton.client.Id == clientId;
        var location = fromSelf
            ? NetworkManager.Singleton.playerController.config.info.location
            : PlayerPool.Singleton.players[clientId].info.location;
        
        // only affect players on the same map!
        if (NetworkManager.Singleton.playerController.config.info.location == location &&
            ArenaPool.Singleton.IsPracticeWarsArena(location))
        {
            message.GetBits(5, out ushort botIndex);
            var enemyController = ArenaPool.Singleton.ArenaBots().GetChild(botIndex).GetComponent<EnemyController>();
            if (enemyController != null)
            {
                message.GetBits(5, out ushort weaponId);
                // Engagements by the local player are passed with client id 0; others keep the
                // sender's id.
                ushort fromClientId = (ushort)(fromSelf ? 0 : clientId);
                enemyController.Engage(weaponId, fromClientId);
            }
        }
    }
    
    [MessageHandler((ushort)ServerToClientId.botUpdate)]
    private static void BotsUpdate(Riptide.Message message)
    {
        message.GetBits(8, out ushort location);
        
        // only affect players on the same map!
        if (NetworkManager.Singleton.playerController.config.info.location == location &&
            ArenaPool.Singleton.IsPracticeWarsArena(location))
        {
            Transform botArena = ArenaPool.Singleton.ArenaBots();
            
            // The loop reads 16 bot slots, each a flag bit followed by 31 bits of data: 12 client
            // id, 5 weapon, 4 seconds and 10 health.
            for (int i = 0; i < 16; i ++) {
                if (message.GetBool()) {
                    var enemyController = botArena.GetChild(i).GetComponent<EnemyController>();
                    if (enemyController != null)
                    {
                        message.GetBits(12, out ushort engagedClientId);
                        message.GetBits(5, out ushort weaponId);
                        message.GetBits(4, out ushort engagedSeconds);
                        // Engagement lasts 10 seconds, but the 4-bit counter can reach 15, so
                        // negative results become 0.5 seconds. For example, 12 gives -2, which is
                        // replaced by 0.5, while 10 gives exactly 0.
                        var timeRemaining = 10f - engagedSeconds;
                        if (timeRemaining < 0)
                        {
                            timeRemaining = .5f;
                        }
                        message.GetBits(10, out ushort hp);

                        enemyController.UpdateState(weaponId, engagedClientId, timeRemaining, hp);
                    }
                    else
                    {
                        // Skipping exactly 31 bits keeps the reader aligned with the next slot
                        // when a bot has no controller or no data.
                        message.SkipBits(31);
                    }
                }
                else
                {
                    message.SkipBits(31);
                }
            }
        }
    }
}
