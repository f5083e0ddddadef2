using UnityEngine;

/// <summary>
/// Seats a player who is inside the trigger onto a train, locks their physics while seated, and
/// puts them at one exit point on leaving.
/// </summary>
public class TrainDoorTrigger : MonoBehaviour
{
    [Header("Train")]
    public Transform train;

    [Header("Seats Inside Train")]
    public Transform[] seats;

    [Header("Exit Points")]
    public Transform[] exitPoints;

    [Header("Door ID")]
    public int selectedDoor = 0;

    public KeyCode interactKey = KeyCode.E;
    public KeyCode nextSeatKey = KeyCode.G;

    private GameObject player;
    private bool playerNear = false;
    private bool insideTrain = false;
    private int selectedSeat = 0;

    PlayerController playerController;
    StepClimber stepClimber;
    Rigidbody playerRB;
    RigidbodyConstraints originalConstraints;

    void Update()
    {
        // player is set from entering the trigger until leaving it unseated; E enters only while
        // playerNear and exits only while seated, so keys do nothing anywhere else.
        if (player == null)
            return;

        if (Input.GetKeyDown(interactKey))
        {
            if (playerNear && !insideTrain)
            {
                EnterTrain();
            }
            else if (insideTrain)
            {
                ExitTrain();
            }
        }

        if (insideTrain && Input.GetKeyDown(nextSeatKey))
        {
            NextSeat();
        }
    }

    void EnterTrain()
    {
        if (seats.Length == 0)
            return;

        // Entry is refused when selectedDoor has no exit point, so a seated player always has
        // somewhere valid to exit.
        if (exitPoints.Length <= selectedDoor)
            return;

        playerController = player.GetComponent<PlayerController>();
        stepClimber = player.GetComponent<StepClimber>();
        playerRB = player.GetComponent<Rigidbody>();

        if (stepClimber != null)
            stepClimber.enabled = false;

        if (playerRB != null)
        {
            playerRB.velocity = Vector3.zero;
            playerRB.angularVelocity = Vector3.zero;
            // Kinematic with everything frozen keeps physics from pulling the player off a moving
            // parent.
            playerRB.useGravity = false;
            playerRB.isKinematic = true;
            originalConstraints = playerRB.constraints;
            playerRB.constraints =
                RigidbodyConstraints.FreezeAll;
        }

        selectedSeat = 0;

        // Parenting makes the player ride with the train; keeping the world pose keeps the
        // player's size under a scaled train, and MoveToSeat then sets world position and rotation.
        player.transform.SetParent(train, true);
        MoveToSeat();

        insideTrain = true;

        Debug.Log("Enter Train Seat " + selectedSeat);
    }

    void NextSeat()
    {
        if (seats.Length == 0)
            return;

        selectedSeat++;

        if (selectedSeat >= seats.Length)
        {
            selectedSeat = 0;
        }

        MoveToSeat();

        Debug.Log("Change Seat : " + selectedSeat);
    }

    void MoveToSeat()
    {
        player.transform.position =
            seats[selectedSeat].position;

        player.transform.rotation =
            seats[selectedSeat].rotation;
    }

    void ExitTrain()
    {
        if (exitPoints.Length <= selectedDoor)
            return;

        // Unparent first, otherwise the exit position would be applied while the player still
        // moves with the train.
        player.transform.SetParent(null, true);

        player.transform.position =
            exitPoints[selectedDoor].position;

        player.transform.rotation =
            exitPoints[selectedDoor].rotation;

        if (stepClimber != null)
            stepClimber.enabled = true;

        if (playerRB != null)
        {
            playerRB.constraints =
                originalConstraints;

            playerRB.isKinematic = false;
            playerRB.useGravity = true;
        }

        insideTrain = false;

        Debug.Log("Exit Train");
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            player = other.gameObject;
            playerNear = true;

            Debug.Log("Press E To Enter Train");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerNear = false;

            // Leaving the trigger while seated keeps the reference to the seated player, so the
            // train moving away does not drop it; E then only exits, and enters again only after
            // the player comes back into the trigger.
            if (!insideTrain)
            {
                player = null;
            }
        }
    }
}
