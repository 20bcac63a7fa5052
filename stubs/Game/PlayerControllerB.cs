// Stand-in for the game's player controller: only what this plug-in calls, plain behaviour. Awake builds the body
// the plug-in reads; Update walks, sprints, crouches, jumps, falls, applies external forces and shoves a player
// right in front, for the local player.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.HighDefinition;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public const int PlayersLayer = 3;
        const float Gravity = 30f;

        public bool isPlayerControlled = true, isPlayerDead, isClimbingLadder, inTerminalMenu, isTypingChat, inSpecialInteractAnimation;
        public bool isCrouching, isSprinting, isExhausted, isJumping, alreadyOnSlipperyFloor, isHoldingObject, disableMoveInput;
        public bool isInElevator, isInHangarShipRoom, isInsideFactory;
        public QuickMenuManager quickMenuManager;
        public CharacterController thisController;
        public SkinnedMeshRenderer thisPlayerModel, thisPlayerModelArms;
        public Animator playerBodyAnimator;
        public AudioSource movementAudio, slimeSlipAudio;
        public Camera gameplayCamera;
        public Transform localVisor, localVisorTargetPoint;
        public float slimeOnFace;
        public DecalProjector[] slimeOnFaceDecals;
        public Vector3 externalForceAutoFade, slipperyForce, slipperyForceLerpTo;
        public float slipperyFloor, jumpForce = 13f, fallValue, sprintMeter = 1f, carryWeight = 1f, cameraUp;
        public float movementSpeed = 4f, sprintMultiplier = 1.75f;
        public Coroutine jumpCoroutine;
        public int health = 100, currentFootstepSurfaceIndex;
        public ulong playerClientId, actualClientId;
        public CauseOfDeath causeOfDeath;
        // host side: calls that only tell the other peers, in order
        public readonly List<string> rpcsSent = new List<string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Awake()
        {
            if (thisController != null) return;
            gameObject.layer = PlayersLayer;
            thisController = gameObject.AddComponent<CharacterController>();
            thisController.height = 2.4f;
            thisController.radius = 0.4f;
            thisController.stepOffset = 0.4f;
            var body = gameObject.AddComponent<BoxCollider>();
            body.center = new Vector3(0, 1.2f, 0);
            body.size = new Vector3(0.7f, 2.4f, 0.7f);
            quickMenuManager = gameObject.AddComponent<QuickMenuManager>();
            movementAudio = gameObject.AddComponent<AudioSource>();
            slimeSlipAudio = Part("SlimeSlipAudio", transform, Vector3.zero).gameObject.AddComponent<AudioSource>();

            Transform camera = Part("PlayerEye", transform, new Vector3(0, 2.2f, 0));
            gameplayCamera = camera.gameObject.AddComponent<Camera>();
            camera.gameObject.AddComponent<HDAdditionalCameraData>();
            localVisorTargetPoint = Part("VisorTarget", camera, new Vector3(0, 0, 0.1f));
            localVisor = Part("ScavengerHelmet", transform, new Vector3(0, 2.2f, 0.1f));
            thisPlayerModelArms = Part("ScavengerModelArms", camera, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
            slimeOnFaceDecals = new DecalProjector[2];
            for (int i = 0; i < 2; i++)
            {
                slimeOnFaceDecals[i] = Part("SlimeDecal", transform, new Vector3(0, 2f, 0.2f)).gameObject.AddComponent<DecalProjector>();
                slimeOnFaceDecals[i].gameObject.SetActive(false);
            }

            // The rig: hips, a spine up to the head, arms, and legs whose feet and toes stand on the ground.
            Transform model = Part("ScavengerModel", transform, Vector3.zero);
            thisPlayerModel = model.gameObject.AddComponent<SkinnedMeshRenderer>();
            playerBodyAnimator = model.gameObject.AddComponent<Animator>();
            var bones = new List<Transform>();
            Transform Bone(string name, Transform parent, float x, float y, float z)
            {
                Transform bone = Part(name, parent, new Vector3(x, y, z));
                bones.Add(bone);
                return bone;
            }
            Transform spine = Bone("spine", Part("metarig", model, Vector3.zero), 0, 1f, 0);
            Transform chest = Bone("spine.003", Bone("spine.002", Bone("spine.001", spine, 0, 0.2f, 0), 0, 0.2f, 0), 0, 0.25f, 0);
            Bone("spine.004", chest, 0, 0.35f, 0);
            foreach (var (side, x) in new[] { ("L", -1f), ("R", 1f) })
            {
                Bone("hand." + side, Bone("arm." + side + "_lower", chest, 0.3f * x, -0.3f, 0), 0, -0.35f, 0);
                Transform foot = Bone("foot." + side, Bone("shin." + side, Bone("thigh." + side, spine, 0.15f * x, -0.05f, 0), 0, -0.45f, 0), 0, -0.45f, 0);
                Bone("toe." + side, foot, 0, -0.04f, 0.15f);
            }
            thisPlayerModel.bones = bones.ToArray();
        }

        static Transform Part(string name, Transform parent, Vector3 localPosition)
        {
            Transform part = new GameObject(name).transform;
            part.SetParent(parent, false);
            part.localPosition = localPosition;
            return part;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Update()
        {
            if (!isPlayerControlled || isPlayerDead || this != GameNetworkManager.Instance.localPlayerController) return;
            float dt = Time.deltaTime;
            InputActionAsset actions = InputSystem.actions;
            Vector2 move = disableMoveInput ? default : actions.FindAction("Move").ReadValue<Vector2>();
            isSprinting = !disableMoveInput && actions.FindAction("Sprint").IsPressed() && move.y > 0f && !isExhausted;
            if (!disableMoveInput && actions.FindAction("Crouch").WasPressedThisFrame() && thisController.isGrounded) Crouch(!isCrouching);
            Vector3 walk = (transform.forward * move.y + transform.right * move.x) * movementSpeed * (isSprinting ? sprintMultiplier : isCrouching ? 0.5f : 1f);

            // Walking into a player right in front shoves them.
            if (walk.sqrMagnitude > 0.01f && Physics.Raycast(transform.position + Vector3.up * 1.2f, transform.forward, out RaycastHit hit, 0.8f, 1 << PlayersLayer, QueryTriggerInteraction.Ignore))
            {
                PlayerControllerB nearbyPlayer = hit.collider.GetComponent<PlayerControllerB>();
                if (nearbyPlayer != null)
                {
                    nearbyPlayer.externalForceAutoFade += transform.forward * 3f;
                    ShovePlayerRpc(true);
                }
            }

            if (!disableMoveInput && actions.FindAction("Jump").WasPressedThisFrame() && thisController.isGrounded && !isJumping)
            {
                isJumping = true;
                jumpCoroutine = StartCoroutine(PlayerJump());
            }
            fallValue = thisController.isGrounded && !isJumping ? -1f : Mathf.Max(fallValue - Gravity * dt, -50f);
            thisController.Move((walk + externalForceAutoFade) * dt + Vector3.up * fallValue * dt);
            externalForceAutoFade = Vector3.Lerp(externalForceAutoFade, Vector3.zero, 2f * dt);
        }

        public IEnumerator PlayerJump()
        {
            fallValue = jumpForce;
            do yield return null; while (!thisController.isGrounded);
            isJumping = false;
            jumpCoroutine = null;
        }

        public void Crouch(bool crouch) => isCrouching = crouch;
        public void PlayerJumpedServerRpc() => rpcsSent.Add("PlayerJumped");
        public void ShovePlayerRpc(bool playerHit) => rpcsSent.Add("Shove:" + playerHit);
        public void CancelSpecialTriggerAnimations() => inSpecialInteractAnimation = false;

        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, bool fallDamage = false, Vector3 force = default)
        {
            health -= damageNumber;
            if (health > 0) return;
            health = 0;
            isPlayerDead = true;
            this.causeOfDeath = causeOfDeath;
        }

        public void DamagePlayerFromOtherClientServerRpc(int damageAmount, Vector3 hitDirection, int playerWhoHit) =>
            DamagePlayer(damageAmount, true, true, CauseOfDeath.Bludgeoning);

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f, bool allowInteractTrigger = false, bool enableController = true) =>
            transform.position = pos;

        // Reads the tag of the ground below into currentFootstepSurfaceIndex; unknown ground keeps the last one.
        public void GetCurrentMaterialStandingOn(bool forceSet = false)
        {
            if (!Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 6f, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)) return;
            int index = System.Array.FindIndex(StartOfRound.Instance.footstepSurfaces, s => s.surfaceTag == hit.collider.tag);
            if (index >= 0) currentFootstepSurfaceIndex = index;
        }
    }
}
