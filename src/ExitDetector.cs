/*
 * Keeps a stage exit hidden until the level ends in neither death nor mission loss, then enables
 * the player detector, draws its first area and activates the animator. Once the players inside
 * the detector match both the living players and all players, it reports the exit to LevelManager.
 * Without a LevelManager the exit stays hidden and no level result is listened to.
 */
using UnityEngine;

/// <summary>
/// For each stage (story mode or random mission), players must exit to a different location to start a new mission.
/// ExitDetector listens to the proper message and shows an exit once the mission has been completed.
/// </summary>
public class ExitDetector : MonoBehaviour
{
    [SerializeField]
    protected PlayerDetector detector;
    [Tooltip("Used to delimit the area where the players must stand to leave the stage")]
    [SerializeField]
    protected ZonePlotter zonePlotter;
    [SerializeField]
    protected Animator animator;

    public PlayerDetector playerDetector
    {
        get
        {
            return detector;
        }
        // With no equality check, reassigning the same detector removes and then re-adds the
        // handler, so Start's self-assignment leaves it subscribed exactly once.
        set
        {
            if (detector != null)
            {
                detector.listeners -= OnPlayerDetected;
            }
            detector = value;
            if (detector != null)
            {
                detector.listeners += OnPlayerDetected;
            }
        }
    }


    private void Start ()
    {
        playerDetector = detector;
        bool levelManagerAvailable = LevelManager.instanceAvailable;
        if (!levelManagerAvailable)
        {
            HideExit();
            return;
        }
        LevelManager levelManager = LevelManager.instance;
        // A level that had already ended when this starts shows the exit at once, whatever its
        // result.
        if (levelManager.isEnded)
        {
            ShowExit();
        }
        else
        {
            levelManager.goalResultListeners += OnLevelEnded;
            HideExit();
        }
	}

    private void OnDestroy()
    {
        // Setting the property to null unsubscribes from the detector.
        playerDetector = null;
        if (LevelManager.instanceAvailable)
        {
            LevelManager.instance.goalResultListeners -= OnLevelEnded;
        }
    }

    private void OnLevelEnded(LevelManager levelManager, LevelManager.CompletionType completionType)
    {
        if (completionType == LevelManager.CompletionType.DEAD || completionType == LevelManager.CompletionType.MISSION_LOST)
        {
            return;
        }
        ShowExit();
    }

    protected void HideExit()
    {
        if (playerDetector != null)
        {
            playerDetector.enabled = false;
        }
        if (zonePlotter != null)
        {
            zonePlotter.Hide();
        }
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_ACTIVE, false);
        }
    }

    protected void ShowExit()
    {
        if (playerDetector != null)
        {
            playerDetector.enabled = true;
            if (zonePlotter != null)
            {
                zonePlotter.ShowZone(playerDetector.GetBoundsForFirstArea());
            }
        }
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_ACTIVE, true);
        }
    }

    private void OnPlayerDetected(PlayerDetector detector)
    {
        int numPlayersInExit = detector.numberOfPlayersDetected;
        // Returning here also rules out a match of zero against zero when there are no players.
        if (numPlayersInExit == 0)
        {
            return;
        }

        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        int numPlayersAlive = 0;
        for (int i = 0; i < players.Length; i++)
        {
            PlayerActionManager actor = players[i];
            // Players without a damageable component count as alive.
            if (actor.damageable == null || !actor.damageable.isDead)
            {
                numPlayersAlive++;
            }
        }

        // With 2 players of whom one is dead, one player in the exit matches the 1 alive but not
        // the 2 in total, so any dead player keeps the exit from triggering.
        if (numPlayersInExit == numPlayersAlive && numPlayersInExit == players.Length)
        {
            OnPlayersReachedExit();
        }
    }

    protected void OnPlayersReachedExit()
    {
        LevelManager levelManager = LevelManager.instance;
        if(LevelManager.instanceAvailable)
        {
            LevelManager.instance.OnExitReached();
        }
    }
}
