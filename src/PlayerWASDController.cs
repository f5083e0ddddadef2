/*
 * Moves and turns the player's transform with W, S, A and D, and drives the current avatar's
 * legacy Animation either as a looping walk or as a frozen pose. Each Update reads
 * CurrentAvatarObject from PlayerAvatarManager. When that object changes, SetupAvatar picks the
 * walk clip, chosen by whether the avatar's name contains "female". wasMoving holds the previous
 * frame's state, so PlayWalk and HoldIdlePose run only when movement starts or stops. SetMounted
 * stops all input handling and holds the pose until it is cleared.
 */
using UnityEngine;

public class PlayerWASDController : MonoBehaviour
{
    [Header("References")]
    public PlayerAvatarManager avatarManager;

    [Header("Movement")]
    public float moveSpeed = 4f;
    public float rotationSpeed = 120f;

    [Header("Animation Clips")]
    public string maleWalkClip = "Take 001";
    public string femaleWalkClip = "mixamo.com";

    [Header("Animation Timing")]
    [Tooltip("Seconds to skip at the beginning of the walk clip.")]
    [Min(0f)]
    public float walkStartTime = 0.2f;

    [Tooltip("Time in seconds of the pose to hold when standing still.")]
    [Min(0f)]
    public float idlePoseTime;

    /// <summary>
    /// Compared with CurrentAvatarObject every frame to notice when the avatar has been replaced.
    /// </summary>
    private GameObject cachedAvatar;
    private Animation activeAnimation;
    private AnimationState walkState;
    private bool wasMoving;
    private bool isMounted;

    void Start()
    {
        if (avatarManager == null)
        {
            avatarManager = GetComponent<PlayerAvatarManager>();
        }

        if (avatarManager == null)
        {
            Debug.LogError("WASD: PlayerAvatarManager not found!");
        }
    }

    void Update()
    {
        if (avatarManager == null)
        {
            return;
        }

        GameObject newAvatar = avatarManager.CurrentAvatarObject;

        if (newAvatar == null)
        {
            return;
        }

        if (newAvatar != cachedAvatar)
        {
            // Resetting this keeps a new avatar from inheriting the old avatar's walking state.
            wasMoving = false;
            SetupAvatar(newAvatar);
        }

        // While mounted there is no input or movement; the pose is frozen once, on the frame
        // movement ends.
        if (isMounted)
        {
            if (wasMoving)
            {
                HoldIdlePose();
            }

            wasMoving = false;
            return;
        }

        /* ================= INPUT ================= */

        float move = 0f;
        // W and S cancel each other out when both are held, as do A and D.
        float rotate = 0f;

        if (Input.GetKey(KeyCode.W))
            move += 1f;

        if (Input.GetKey(KeyCode.S))
            move -= 1f;

        if (Input.GetKey(KeyCode.A))
            rotate -= 1f;

        if (Input.GetKey(KeyCode.D))
            rotate += 1f;

        /* ================= ROTATION ================= */

        if (rotate != 0f)
        {
            // Turns about the Y axis. At 120 degrees per second and 60 frames per second, that is
            // 2 degrees per frame.
            transform.Rotate(
                0f,
                rotate * rotationSpeed * Time.deltaTime,
                0f
            );
        }

        /* ================= MOVEMENT ================= */

        if (move != 0f)
        {
            // Moves the transform directly along its facing, outside the physics system; at 4
            // units per second and 60 fps, that is about 0.067 units per frame.
            Vector3 movement = transform.forward * move;

            transform.position += movement *
                moveSpeed *
                Time.deltaTime;
        }

        // Turning alone does not count as moving, so turning in place keeps the idle pose.
        bool isMoving = move != 0f;

        /* ================= ANIMATION ================= */

        if (isMoving && !wasMoving)
        {
            PlayWalk();
        }

        if (!isMoving && wasMoving)
        {
            HoldIdlePose();
        }

        wasMoving = isMoving;
    }

    void SetupAvatar(GameObject avatar)
    {
        cachedAvatar = avatar;
        activeAnimation = null;
        walkState = null;

        // Passing true includes Animation components on inactive children.
        Animation[] animations =
            avatar.GetComponentsInChildren<Animation>(true);

        string wantedClip = GetWantedClip(avatar.name);

        foreach (Animation animation in animations)
        {
            if (animation == null)
            {
                continue;
            }

            foreach (AnimationState state in animation)
            {
                if (state == null || state.clip == null)
                {
                    continue;
                }

                if (state.name == wantedClip || state.clip.name == wantedClip)
                {
                    activeAnimation = animation;
                    walkState = state;
                    break;
                }
            }

            // If this Animation has no wanted clip, its first state that has a clip becomes a
            // fallback.
            if (walkState == null)
            {
                foreach (AnimationState state in animation)
                {
                    if (state == null || state.clip == null)
                    {
                        continue;
                    }

                    activeAnimation = animation;
                    walkState = state;
                    break;
                }
            }

            // Only the wanted clip ends the search; a fallback can still be replaced by a later
            // Animation that has the wanted clip.
            if (walkState != null && (walkState.name == wantedClip || walkState.clip.name == wantedClip))
            {
                break;
            }
        }

        if (activeAnimation == null || walkState == null)
        {
            Debug.LogWarning(
                "WASD: No legacy Animation clip found on " + avatar.name
            );
            return;
        }

        // Turning off autoplay and stopping keeps the clip from running by itself until PlayWalk
        // starts it.
        activeAnimation.playAutomatically = false;
        activeAnimation.Stop();
        walkState.wrapMode = WrapMode.Loop;
        walkState.speed = 1f;
        HoldIdlePose();

        Debug.Log("WASD: Animation ready = " + walkState.name);
    }

    string GetWantedClip(string avatarName)
    {
        // The check ignores case. The avatar's name is "PlayerAvatar_" plus its id, so the id
        // decides which clip is used.
        if (avatarName.ToLowerInvariant().Contains("female"))
        {
            return femaleWalkClip;
        }

        return maleWalkClip;
    }

    void PlayWalk()
    {
        if (activeAnimation == null || walkState == null)
        {
            return;
        }

        activeAnimation.Stop();

        // Keeps the time just before the clip's end. For a 1.0 s clip the cap is 0.99, so a
        // walkStartTime of 0.2 stays 0.2; a clip shorter than 0.01 s gives 0.
        float maxTime = Mathf.Max(0f, walkState.length - 0.01f);
        walkState.time = Mathf.Clamp(walkStartTime, 0f, maxTime);
        walkState.speed = 1f;
        walkState.wrapMode = WrapMode.Loop;
        // The time is set both before and after Play so the start offset holds whatever Play does
        // to the state's time. Sample then applies the pose in this same frame.
        activeAnimation.Play(walkState.name);
        walkState.time = Mathf.Clamp(walkStartTime, 0f, maxTime);
        activeAnimation.Sample();
    }

    void HoldIdlePose()
    {
        if (activeAnimation == null || walkState == null)
        {
            return;
        }

        activeAnimation.Stop();

        float maxTime = Mathf.Max(0f, walkState.length - 0.01f);
        walkState.time = Mathf.Clamp(idlePoseTime, 0f, maxTime);
        // Speed 0 together with ClampForever keeps the frame fixed at idlePoseTime instead of
        // letting it advance or wrap.
        walkState.speed = 0f;
        walkState.wrapMode = WrapMode.ClampForever;
        activeAnimation.Play(walkState.name);
        walkState.time = Mathf.Clamp(idlePoseTime, 0f, maxTime);
        walkState.speed = 0f;
        activeAnimation.Sample();
    }

    public void SetMounted(bool mounted)
    {
        isMounted = mounted;

        // Unmounting starts nothing by itself. Because wasMoving is false, the next frame with W
        // or S held calls PlayWalk.
        if (mounted)
        {
            wasMoving = false;
            HoldIdlePose();
        }
    }
}
