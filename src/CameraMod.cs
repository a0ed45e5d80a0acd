/*
 * Adds a first-person camera to the game and adapts the body, helmet, HUD and damage text to it
 * through Harmony patches on game methods. Awake binds the config entries, copies them into static
 * fields with updatefromConfig, and then applies the patches; saving the game's settings runs that
 * copy again. Each frame the GetCameraPosition postfix decides whether the camera is at zero
 * distance and sets the shared fpv flag, which the other patches read to switch their behaviour.
 * The Player patches record input, turn the body once the look direction drifts past a limit, keep
 * the spine turned while a bow is drawn and count down aimingTime. getFov uses that countdown to
 * ease the field of view toward the bow zoom value. All state is static and shared between the
 * patches, and the SetControls, Update, LateUpdate and FixedUpdate patches return early unless
 * they are called for the local player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine.Rendering;

namespace CameraMod
{
    /// <summary>
    /// BepInEx loads this class as the plugin, and BepInProcess limits loading to the named
    /// executable. Every field and method is static, so the nested patch classes share this state
    /// without needing a plugin instance.
    /// </summary>
    [BepInPlugin("CameraMod.Renrara_", "CameraMod", "0.0.8.7")]
    [BepInProcess("valheim.exe")]
    public class CameraMod : BaseUnityPlugin
    {
        //bowzoom
        private static ConfigEntry<bool> BowZoomOnConfig;
        /// <summary>
        /// Bow zoom entries. updatefromConfig copies their values into bowzoomON, bowzoomFOV and
        /// bowzoomSpeed, and the patches read only those copies.
        /// </summary>
        private static ConfigEntry<int> BowZoomFOVConfig;
        private static ConfigEntry<float> BowZoomSpeedConfig;
        /// <summary>
        /// Seconds that getFov takes to go from the first-person FOV to the bow zoom FOV, and back
        /// again.
        /// </summary>
        private static float bowzoomSpeed;
        private static bool bowzoomON;
        private static int bowzoomFOV;
        private static bool smoothCam;
        private static bool LvlUpMove;

        //config options
        private static ConfigEntry<int> nexusID;
        /// <summary>
        /// Bound in Awake and re-read by updatefromConfig, which copies each value into the plain
        /// fields below.
        /// </summary>
        private static ConfigEntry<int> fov;
        private static ConfigEntry<int> fov2;
        private static ConfigEntry<float> DamageText_delay;
        private static ConfigEntry<int> DamageText_size;
        private static ConfigEntry<float> nearClipPlaneMin;
        private static ConfigEntry<float> FPVmouseSensitivityConfig;
        private static ConfigEntry<float> nearClipPlaneMax;
        private static ConfigEntry<float> faceoff;
        private static ConfigEntry<bool> slightlyTallerConfig;
        private static ConfigEntry<bool> FPVmouseSensitivityONConfig;
        private static bool FPVmouseSensitivityON;
        private static bool slightlyTaller;
        private static ConfigEntry<bool> LvlUpconfig;
        private static ConfigEntry<bool> smoothCamConfig;
        //general
        private static int fpfov;
        private static int thirdPfov;
        private static float damagetext_delayMult;
        private static float FPVmouseSensitivity;
        private static float nearClipMin;
        private static float nearClipMax;
        private static float faceoffset;
        private static int DT_fontsize;

        //config file object
        private static ConfigFile config;

        /// <summary>
        /// Target body rotation built by the Player Update patch. The UpdateRotation prefix applies
        /// it while forcedrotation and fpv are both true.
        /// </summary>
        private static Quaternion rotPlay;
        private static Rigidbody mybod;
        /// <summary>
        /// Spine bone found by name in the Player Awake patch and turned toward the view by the
        /// LateUpdate patch while aiming.
        /// </summary>
        private static Transform spine;
        //not moving
        private static bool notmoving;
        //make body face directions independent of head/camera
        private static bool forcedrotation;
        private static bool fpvold;
        /// <summary>
        /// Seconds of aiming left. The LateUpdate patch sets it to 0.75 while the attack is held
        /// with a bow and counts it down afterward. While it is positive, the bow zoom and the
        /// spine turn stay active and smooth camera stops keeping the game's height.
        /// </summary>
        private static float aimingTime;
        private static float aimingnewy;
        private static bool attackingHold;
        /// <summary>
        /// Camera position for the current frame, placed 0.15 up and faceoffset forward in the
        /// eye's own space.
        /// </summary>
        private static Vector3 headPos;
        private static Quaternion relaxedback;
        //bow zoom progress
        public static float lerptime;
        /// <summary>
        /// Zoom fraction from 0 to 1 after SmoothStep, used as the blend factor between fpfov and
        /// bowzoomFOV.
        /// </summary>
        public static float lerp;
        /// <summary>
        /// Local scale captured in the Player Awake patch. The FixedUpdate patch restores it
        /// outside first person when slightlyTaller is on.
        /// </summary>
        private static Vector3 oldscale;
        private static Player thisplayer;
        /// <summary>
        /// True while the current helmet's prefab has been switched to shadows only for first
        /// person.
        /// </summary>
        private static bool helmetVisRemoved;
        /// <summary>
        /// True once the SetHelmetEquiped postfix has put the prefab's renderers back to normal
        /// shadow casting.
        /// </summary>
        private static bool helmetVisRemoved_prefabrestored;
        private static Transform head;

        /// <summary>
        /// Runs once when BepInEx loads the plugin.
        /// </summary>
        void Awake()
        {
            ConfigFile nconfig = new ConfigFile(Path.Combine(BepInEx.Paths.ConfigPath, "CameraMod.Renrara_.cfg"), true);

            //moved them to Camera section
            fov = Config.Bind("Camera Options", "First Person FOV:", 85, "First person field of view, game's default is 65");
            fov2 = Config.Bind("Camera Options", "Third Person FOV:", 65, "Third person field of view, game's default is 65");

            // The bow zoom only does something when its FOV is below the first-person FOV, because
            // getFov blends from fpfov toward this value.
            BowZoomOnConfig = Config.Bind("Camera Options", "Bow Zoom :", false, "(true/false) Change FOV when aiming with the bow, make it lower than the 1st person FOV for a zoom effect.");
            BowZoomFOVConfig = Config.Bind("Camera Options", "Bow Zoom FOV:", 65, "make it lower than the 1st person FOV for a zoom effect");
            BowZoomSpeedConfig = Config.Bind("Camera Options", "Bow Zoom Speed:", 2f, "time in seconds for zoom in/out effect");

            smoothCamConfig = Config.Bind("Camera Options", "Smooth camera", false, "(true/false) Smooth camera, Smoother vertical motion, removes most natural head bobbing ");
            nearClipPlaneMax = Config.Bind("Camera Options", "nearClipPlaneMax", 0.1F, "Increase if you have issues with sun rays flickering. game's default is .5");

            faceoff = Config.Bind("Camera Options", "faceoffset", 0.071F, "How far away from your face the camera is. increase it if for some reason you see part of your face. .07 works pretty good and is pretty small, .1 should never have issues.");

            DamageText_delay = Config.Bind("GUI Options", "DamageText delay", 1.0F, "A multiplier to make the damage text display longer in first person. (.5 will make the text display twice as long, .25 would be 4x as long. etc.)");
            DamageText_size = Config.Bind("GUI Options", "DamageText font size", 28, "Font size of damagetext in first person mode. game's defualt is 16. anything bigger than 32 seems to have issues appearing sometimes");
            LvlUpconfig = Config.Bind("GUI Options", "Move level up notification:", false, "(true/false) attempts to move the halo effect around your head to the top of the screen, so you can see it.");

            slightlyTallerConfig = Config.Bind("Other Options", "Slightly Taller", false, "(true/false) Slightly Taller: Experimental, Makes you slightly taller in first person ( its +6%, anymore and you start to get stuck on stuff.), expect to clip into the top of smaller doors, you are physically taller including your hit box.");
            nexusID = Config.Bind<int>("General", "NexusID", 44, "Nexus mod ID for updates from update mod mod");
            nearClipPlaneMin = Config.Bind("Options", "nearClipPlaneMin", 0.1F,
                " .1 game default, should not need to be modified.");
            FPVmouseSensitivityONConfig = Config.Bind("Camera Options", "Change FPV mouse sensitivity", false,
                " ");
            FPVmouseSensitivityConfig = Config.Bind("Camera Options", "FPV mouse sensitivity", 1.0F,
                "Default 1, for reference the ingame slider in the settings ranges from  0.5 to 3  ");

            // Stored so that the static updatefromConfig, which also runs from the SaveSettings
            // patch, can reach the plugin's config file.
            config = Config;

            // Copying the values before patching means the patches never read unset fields.
            updatefromConfig();
            DoPatching();
        }
        /// <summary>
        /// PatchAll applies every class marked with HarmonyPatch in this assembly, under the given
        /// Harmony id.
        /// </summary>
        public static void DoPatching()
        {
            var harmony = new Harmony("MyCameraMod.Renrara");
            harmony.PatchAll();
        }
        /// <summary>
        /// Returns the signed shortest turn from angle1 to angle2. For example, (350, 10) gives
        /// (10-350+180)%360-180 = -340, which is below -180, so 360 is added for 20. The reverse,
        /// (10, 350), gives 160-180 = -20. C# % keeps the sign of the left side, which is why the
        /// correction step is needed. For inputs in 0 to 360, the result falls in [-180, 180).
        /// </summary>
        public static float AngleDifference(float angle1, float angle2)
        {
            float difference = (angle2 - angle1 + 180) % 360 - 180;
            return difference < -180 ? difference + 360 : difference;
        }
        /// <summary>
        /// Re-reads the config file and refreshes every static copy. It runs at startup and after
        /// each save of the game settings.
        /// </summary>
        public static void updatefromConfig()
        {
            // Reload reads the file from disk again, so edits made outside the game take effect
            // the next time settings are saved.
            config.Reload();
            fpfov = fov.Value;
            thirdPfov = fov2.Value;
            damagetext_delayMult = DamageText_delay.Value;
            DT_fontsize = DamageText_size.Value;
            nearClipMin = nearClipPlaneMin.Value;
            nearClipMax = nearClipPlaneMax.Value;
            faceoffset = faceoff.Value;
            smoothCam = smoothCamConfig.Value;
            slightlyTaller = slightlyTallerConfig.Value;
            LvlUpMove = LvlUpconfig.Value;
            bowzoomON = BowZoomOnConfig.Value;
            bowzoomFOV = BowZoomFOVConfig.Value;
            bowzoomSpeed = BowZoomSpeedConfig.Value;
            FPVmouseSensitivity = FPVmouseSensitivityConfig.Value;
            FPVmouseSensitivityON = FPVmouseSensitivityONConfig.Value;
            Debug.Log("1ST FOV:" + fpfov.ToString());
            Debug.Log("3RD FOV:" + thirdPfov.ToString());
            Debug.Log("bowzoomON:" + bowzoomON.ToString());
            Debug.Log("bowzoomFOV:" + bowzoomFOV.ToString());
            Debug.Log("bowzoomSpeed:" + bowzoomSpeed.ToString());
            Debug.Log("smoothCam: " + smoothCam.ToString());
            Debug.Log("FPVmouseSensitivityON: " + FPVmouseSensitivityON.ToString());
            Debug.Log("FPVmouseSensitivity: " + FPVmouseSensitivity.ToString());
            Debug.Log("LvlUpMove: " + LvlUpMove.ToString());
            Debug.Log("slightlyTaller: " + slightlyTaller.ToString());
            Debug.Log("DamageText_delay: " + damagetext_delayMult.ToString());
            Debug.Log("DamageText_size: " + DT_fontsize.ToString());
            Debug.Log("nearClipMin: " + nearClipMin.ToString());
        }
        /// <summary>
        /// Compares names case-insensitively by upper-casing both sides, and returns the first
        /// match in array order, or null when no bone matches.
        /// </summary>
        private static Transform findBone(Transform[] bones, string bone2find)
        {
            foreach (Transform bone in bones)
                if (bone.name.ToUpper() == bone2find.ToUpper())
                {
                    return bone;
                }

            return null;
        }
        //bowzoom
        private static float necktwist = 0f, turnrange = 40f;
        /// <summary>
        /// Set each frame by the GetCameraPosition postfix. It is true when the camera distance is
        /// zero or less.
        /// </summary>
        private static bool fpv = false;
        //foot/head rotation
        private static Vector3 forcedrot = new Vector3(0f, 0f, 0f);
        public static int interpolationFramesCount = 0; // is the number of interpolation frames that you want
        public static int elapsedFrames = 0;
        /// <summary>
        /// Moves lerptime up by frame time while aiming with the attack held, and down otherwise,
        /// keeping it within 0 to bowzoomSpeed. It then maps that time to a FOV. For example, with
        /// bowzoomSpeed 2, fpfov 85 and bowzoomFOV 65, one second of holding gives lerp 0.5,
        /// SmoothStep leaves 0.5, and the result is 75.
        /// </summary>
        public static float getFov()
        {
            if (aimingTime > 0f && attackingHold)
            {
                if (lerptime == 0f)
                    lerptime = Time.deltaTime;
                else
                    lerptime += Time.deltaTime;

                // The ratio is taken before the clamp below, so it can pass 1 for a frame. Unity's
                // SmoothStep clamps its input to 0..1, so the FOV never overshoots.
                lerp = lerptime / bowzoomSpeed;

                if (lerptime > bowzoomSpeed)
                    lerptime = bowzoomSpeed;
            }
            else
            {
                // Zoom-out path: the same ratio is used before subtracting frame time, so leaving
                // the zoom takes up to bowzoomSpeed seconds as well.
                if (lerptime > 0f)
                {
                    if (lerptime > bowzoomSpeed)
                        lerptime = bowzoomSpeed;

                    lerp = lerptime / bowzoomSpeed;

                    lerptime -= Time.deltaTime;

                    // Clamping at zero makes the caller's lerptime > 0 test fail, which ends the
                    // zoom-out.
                    if (lerptime < 0f)
                        lerptime = 0f;
                }
            }

            // SmoothStep eases the start and end of the zoom. The smoothed value is stored back
            // into the shared lerp field.
            lerp = Mathf.SmoothStep(0, 1, lerp);

            return Mathf.Lerp(fpfov, bowzoomFOV, lerp);
        }

        /// <summary>
        /// Postfix on GetCameraPosition. By the time it runs, the game has produced a position and
        /// rotation, and this code overrides them in first person.
        /// </summary>
        [HarmonyPatch(typeof(GameCamera), "GetCameraPosition")]
        static class UpdateCamera_PatchGetCameraPosition
        {
            /// <summary>
            /// __1 and __2 are the method's second and third arguments, taken by position: the
            /// computed camera position and rotation.
            /// </summary>
            static void Postfix(GameCamera __instance, float dt, ref Vector3 __1, ref Quaternion __2, ref float ___m_distance, Camera ___m_camera)
            {
                Player player = Player.m_localPlayer;
                if (player)
                {
                    // A distance of zero or less counts as first person. The UpdateCamera prefix
                    // lowers m_minDistance to 0 so that zooming in can reach this state.
                    if (___m_distance <= 0.0f)
                    {
                        fpv = true;
                        //not sure why this sometimes gets the wrong fov when I mess with configs. I think it works now.
                        if (__instance.m_fov != fpfov)
                        {
                            __instance.m_fov = fpfov;
                        }
                        // getFov runs only while aiming or while a zoom-out is still in progress.
                        // Otherwise the FOV stays at fpfov, as set just above.
                        if (bowzoomON)
                        {
                            if(aimingTime > 0f || lerptime > 0f)
                            {
                                __instance.m_fov = getFov();
                            }
                        }
                        //first person head position
                        headPos = player.GetHeadPoint() + player.m_eye.transform.rotation * new Vector3(0f, .15f, faceoffset);
                        // The camera looks exactly along the eye's rotation.
                        __2 = player.m_eye.transform.rotation;

                        //prevents the game from applying some of the natrual headbob to the camera if smooth camera is on, somehow.
                        if (smoothCam && aimingTime <= 0f && !player.IsSwiming())
                        {
                            // Takes only the horizontal position from the head and keeps the
                            // height the game computed. Aiming or swimming falls through to the
                            // full head position.
                            __1 = new Vector3(headPos.x, __1.y, headPos.z);
                        }
                        else
                        {
                            __1 = headPos;
                        }
                    }
                    else //only run if we aren't in FPV
                    {
                        //third person FOV
                        //not sure why it would need to change, but it keeps getting stuck, probably due to me messing with things
                        __instance.m_fov = thirdPfov;

                        // Leaving first person clears the body turn and the zoom and aiming
                        // timers, so none of them carry over when returning to first person.
                        fpv = false;
                        forcedrotation = false;
                        lerptime = 0f;
                        aimingTime = 0f;
                    }
                }
            }
        }
        /// <summary>
        /// Prefix on UpdateCamera. Priority.Last orders it after other mods' prefixes on this
        /// method, but it still runs before the method body.
        /// </summary>
        [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
        static class UpdateCamera_PatchUpdateCamera
        {
            //Need to change this early before UpdateCamera runs
            [HarmonyPriority(Priority.Last)]
            static void Prefix(GameCamera __instance)
            {
                // Only changes cameras that have a zoom range. Setting the minimum distance to 0
                // is what lets the player scroll into first person.
                if (__instance.m_maxDistance != __instance.m_minDistance)
                {
                    //I don't think I can alter the max distance without it messing with the game a lot
                    __instance.m_minDistance = 0f;
                    // Near clip planes come from config. A smaller maximum lets the camera sit
                    // close to the face without cutting away nearby geometry.
                    __instance.m_nearClipPlaneMin = nearClipMin;
                    __instance.m_nearClipPlaneMax = nearClipMax;//.5 default
                }
            }
            static void Postfix(GameCamera __instance, Camera ___m_camera)
            {
            }
        }
        /// <summary>
        /// Postfix on Game.Awake. It sets the _CamCull float on every loaded material, including
        /// assets not placed in a scene.
        /// </summary>
        [HarmonyPatch(typeof(Game), "Awake")]
        static class UpdateGame_PatchAwake
        {
            static void Postfix(Game __instance)
            {
                //from Better first Person mod, probably don't need, but doesn't hurt.
                UnityEngine.Object[] materialsWithSky = Resources.FindObjectsOfTypeAll(typeof(Material));
                foreach (Material item in materialsWithSky)
                {
                    // Errors on a single material are swallowed so that the loop continues over
                    // the rest.
                    try { item.SetFloat("_CamCull", 0f); } catch { }
                }
            }
        }
        /// <summary>
        /// Prefix on SetControls. It records this frame's input for the other patches before the
        /// game processes it.
        /// </summary>
        [HarmonyPatch(typeof(Player), "SetControls")]
        static class UpdatePlayer_PatchSetControls
        {
            /// <summary>
            /// __2 is the method's third argument, taken by position, and it is kept as
            /// attackingHold.
            /// </summary>
            static void Prefix(Player __instance, Vector3 movedir, ref bool ___m_attack, ref bool __2)
            {
                if (Player.m_localPlayer != __instance)
                    return;
                // An exact zero move vector means no movement input. The Update patch snaps the
                // body only in that case.
                notmoving = movedir == Vector3.zero;
                // Read by getFov and by the LateUpdate aiming block.
                attackingHold = __2;
            }
        }
        /// <summary>
        /// Postfix on Player.Update. It switches mouse sensitivity and decides whether the body
        /// must turn to follow the view.
        /// </summary>
        [HarmonyPatch(typeof(Player), "Update")]
        static class UpdatePlayer_PatchUpdate
        {
            static void Postfix(Player __instance, Transform ___m_head, ref Rigidbody ___m_body, ref VisEquipment ___m_visEquipment, ItemDrop.ItemData ___m_rightItem, ItemDrop.ItemData ___m_leftItem, ItemDrop.ItemData ___m_helmetItem, string ___m_hairItem)
            {
                Player player = Player.m_localPlayer;
                if (player != __instance)
                    return;

                //first person eyes/body rotation.
                Vector3 eyeRot = __instance.m_eye.rotation.eulerAngles, leftRot = ___m_visEquipment.m_leftHand.rotation.eulerAngles;

                // With the option on, first person uses the configured sensitivity. Outside first
                // person, the game's saved MouseSensitivity preference is restored, falling back
                // to the current value when no preference exists.
                if (FPVmouseSensitivityON)
                {
                    if (fpv)
                    {
                        
                        PlayerController.m_mouseSens = CameraMod.FPVmouseSensitivity;
                    }
                    else
                    {
                        PlayerController.m_mouseSens = PlayerPrefs.GetFloat("MouseSensitivity", PlayerController.m_mouseSens);
                    }
                }

                // The body turn is skipped while steering a ship or dodging.
                if (fpv && player == __instance && __instance != null && ___m_body != null && __instance.GetControlledShip() == null && !__instance.InDodge())
                {

                    //units turned from default body position
                    necktwist = -AngleDifference(eyeRot.y, ___m_body.rotation.eulerAngles.y);

                    //if the diffrence between looking direction and body direction is greater than the turnrange, rotate body to match look
                    if (Math.Abs(necktwist) > turnrange)
                    {
                        // Turns the body only by the amount past the limit, leaving exactly
                        // turnrange of twist. For example, with eye yaw 100 and body yaw 40,
                        // AngleDifference(100, 40) is -60, so necktwist is 60. That is 20 past 40,
                        // giving newYrot = 40 + 20 = 60.
                        float newYrot = ___m_body.rotation.eulerAngles.y;
                        newYrot += (Math.Abs(necktwist) - turnrange) * Math.Sign(necktwist);//How much to rotate the body by if past the turn range
                        // Keeps the body's pitch and roll and changes only its yaw.
                        rotPlay = Quaternion.Euler(___m_body.rotation.eulerAngles.x, newYrot, ___m_body.rotation.eulerAngles.z);
                        mybod = ___m_body;

                        // While moving, the rotation is not set directly here. The UpdateRotation
                        // prefix still applies rotPlay whenever forcedrotation is true.
                        if (notmoving == true)
                            //stops you from spinning on your axis
                            mybod.rotation = rotPlay;

                        // Read by the UpdateRotation prefix and cleared when leaving first person.
                        forcedrotation = true;
                    }
                    else
                    {
                        forcedrotation = false;
                    }
                }
            }
        }
        /// <summary>
        /// Postfix on Player.LateUpdate. It runs after animation has posed the body, so the spine
        /// rotation set here overrides that pose for the frame.
        /// </summary>
        [HarmonyPatch(typeof(Player), "LateUpdate")]
        static class UpdatePlayer_PatchLateUpdate
        {
            static void Postfix(Player __instance, Transform ___m_head, ref Rigidbody ___m_body, ref VisEquipment ___m_visEquipment, ItemDrop.ItemData ___m_rightItem, ItemDrop.ItemData ___m_leftItem)
            {
                //spine certainly rotates as this is applied, but only aventj ally... I think. Head, spine does not update.
                //spine does not update to efforts to do so, sadly, tried in update and all, etc. it is a limitation of the animation system I believe.
                //ideas to fix this that involve the mods don't seem to be possible, so at best we can make the 3rd+ person body rotate oddly in first person...

                Player player = Player.m_localPlayer;
                if (player != __instance)
                    return;
                // Because && binds tighter than ||, this reads as (bow in left hand, attack held,
                // first person, body present) or aimingTime still positive. The second part keeps
                // the spine turned while the countdown runs after release.
                if (___m_leftItem != null && (___m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow) && attackingHold && (fpv && ___m_body != null) || (aimingTime > 0f))
                {
                    // The 90 degrees is added to the eye's yaw, and the eye's pitch goes into the
                    // spine's z axis.
                    aimingnewy = __instance.m_eye.transform.rotation.eulerAngles.y + 90f;
                    spine.rotation = Quaternion.Euler(spine.rotation.eulerAngles.x, aimingnewy, __instance.m_eye.transform.rotation.eulerAngles.x);
                    if (attackingHold == true)
                    {
                        // Holding resets the countdown to 0.75 s. After release it drains by frame
                        // time, so zoom and spine turn last about three quarters of a second
                        // longer.
                        aimingTime = .75f;
                    }
                    else
                    {
                        aimingTime -= Time.deltaTime;
                    }
                }
            }
        }
        /// <summary>
        /// Postfix on Player.FixedUpdate.
        /// </summary>
        [HarmonyPatch(typeof(Player), "FixedUpdate")]
        static class UpdatePlayer_SetVisible
        {
            static void Postfix(Player __instance, bool ___m_lodVisible, ref LODGroup ___m_lodGroup, Vector3 ___m_originalLocalRef, ItemDrop.ItemData ___m_leftItem, ref Rigidbody ___m_body)
            {
                Player player = Player.m_localPlayer;
                if (player != __instance)
                    return;

                if (fpv)
                {
                    // Resets the LOD reference point to the player's original local reference
                    // while in first person.
                    ___m_lodGroup.localReferencePoint = ___m_originalLocalRef;

                    if (slightlyTaller)
                    {
                        // Stretches only the height by 6%. The value returned outside first person
                        // is oldscale, as captured in the Player Awake patch.
                        __instance.transform.localScale = new Vector3(1.0f, 1.06f, 1.0f);
                    }
                }
                else
                {
                    if (slightlyTaller)
                        __instance.transform.localScale = new Vector3(oldscale.x, oldscale.y, oldscale.z);
                }
            }
        }
        /// <summary>
        /// Prefix on Character.UpdateRotation for any player character.
        /// </summary>
        [HarmonyPatch(typeof(Character), "UpdateRotation")]
        static class UpdateRotation_patchrotation
        {

            static bool Prefix(Character __instance, float turnSpeed, float dt)
            //extra rotation that rotates the body independently from the camera so that you can look around more naturaly and it doesn't look as odd in
            //first person without actively rotating your body more often.
            {
                if (!__instance.IsPlayer())
                    return true;

                if (forcedrotation == true && fpv == true)
                {
                    // Sets the turn computed in the Player Update patch before the game's own
                    // rotation step runs.
                    __instance.transform.rotation = rotPlay;
                }

                // Returning true lets the original UpdateRotation run afterward, starting from
                // rotPlay.
                return true;
            }
        }

        /// <summary>
        /// Helmet handling. The Prefix turns the helmet prefab's renderers to shadows only so that
        /// the equipped helmet is built invisible but still casts a shadow, and the Postfix sets
        /// them back on the prefab.
        /// </summary>
        [HarmonyPatch(typeof(VisEquipment), "SetHelmetEquiped")]
        static class UpdateVisEquipment_SetHelmetequiped2Nothing
        //Remove the helmet in FPV because it looks goofy.
        {
            /// <summary>
            /// Runs after SetHelmetEquiped, so the prefab is altered only for the length of that
            /// call.
            /// </summary>
            static void Postfix(VisEquipment __instance, bool ___m_isPlayer, int hash, int hairHash, ref int ___m_currentHelmetItemHash, ref GameObject ___m_helmetItemInstance, ref bool ___m_helmetHideHair, ref Transform ___m_helmet)
            {
                if (!__instance.m_isPlayer)
                {
                    return;
                }

                // Once restored, nothing more happens until the Prefix clears this flag on its
                // next change.
                if (helmetVisRemoved_prefabrestored == true)
                {
                    return;
                }

                //restores normal shadow casting on the helmet prefab
                GameObject helmet = ObjectDB.instance.GetItemPrefab(hash);

                if (helmet)
                {
                    // Only the direct children named attach or attach_skin are touched, together
                    // with every renderer beneath them.
                    int ChildCount = helmet.transform.childCount;
                    for (int i = 0; i < ChildCount; i++)
                    {
                        Transform child = helmet.transform.GetChild(i);
                        if (child.gameObject.name == "attach" || child.gameObject.name == "attach_skin")
                        {
                            foreach (Renderer r in child.gameObject.GetComponentsInChildren<Renderer>())
                            {
                                r.shadowCastingMode = ShadowCastingMode.On;
                            }
                        }
                    }

                    // The flag is set only when a prefab was found. Without one, the restore is
                    // tried again on the next call.
                    helmetVisRemoved_prefabrestored = true;
                }
            }

            /// <summary>
            /// Runs before SetHelmetEquiped and decides whether the helmet must be hidden or shown
            /// again.
            /// </summary>
            static void Prefix(VisEquipment __instance, bool ___m_isPlayer, int hash, int hairHash, ref int ___m_currentHelmetItemHash, ref GameObject ___m_helmetItemInstance, ref bool ___m_helmetHideHair, ref Transform ___m_helmet)
            {


                if (!___m_isPlayer)
                {
                    return;
                }

                // A different helmet hash means a new item, so its hiding has to be applied again.
                if (___m_currentHelmetItemHash != hash)
                {
                    helmetVisRemoved = false;
                }
                // When no prefab matches the hash, the Prefix changes nothing.
                GameObject helmet = ObjectDB.instance.GetItemPrefab(hash);
                if (!helmet)
                {
                    return;
                }
                // hiding the mesh kind of glitches out and disappears other parts so I have to turn on the shadow cast, that's why I didn't hide it instead
                if (fpv && helmetVisRemoved == false)
                {

                    int ChildCount = helmet.transform.childCount;
                    for (int i = 0; i < ChildCount; i++)
                    {
                        Transform child = helmet.transform.GetChild(i);
                        if (child.gameObject.name == "attach" || child.gameObject.name == "attach_skin")
                        {
                            foreach (Renderer r in child.gameObject.GetComponentsInChildren<Renderer>())
                            {
                                // ShadowsOnly keeps the shadow but draws no mesh, so the helmet
                                // does not block the first-person view.
                                r.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                            }
                        }
                    }

                    //reset to force a full update, because otherwise we don't get any visible helmet
                    ___m_currentHelmetItemHash = -1;
                    // Clearing the restored flag lets the Postfix of this same call put the prefab
                    // back once the helmet has been built.
                    helmetVisRemoved = true;
                    helmetVisRemoved_prefabrestored = false;
                    return;

                }
                else if (!fpv && helmetVisRemoved == true)
                {
                    // Leaving first person clears the flag and resets the hash, so the helmet is
                    // rebuilt with normal renderers.
                    helmetVisRemoved = false;
                    //reset to force a full update
                    ___m_currentHelmetItemHash = -1;
                }
            }
        }
        /// <summary>
        /// Prefix on VisEquipment.Update. For player equipment, it copies the current fpv flag into
        /// fpvold.
        /// </summary>
        [HarmonyPatch(typeof(VisEquipment), "Update")]
        static class UpdateVisEquipment_PatchUpdate
        {
            static void Prefix(VisEquipment __instance, ref GameObject ___m_helmetItemInstance, string ___m_helmetItem, ref Transform ___m_helmet, ref GameObject ___m_leftItemInstance, ref Transform ___m_leftHand, string ___m_hairItem, ref List<GameObject> ___m_shoulderItemInstances, ref CapsuleCollider[] ___m_clothColliders, int ___m_currentHelmetItemHash)
            {
                if (!__instance.m_isPlayer)
                {
                    return;
                }
                if (__instance.m_isPlayer)
                {
                    fpvold = fpv;
                }
            }
        }
        /// <summary>
        /// Postfix on Hud.UpdateShipHud.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "UpdateShipHud")]
        static class UpdateHud_fixshiphud
        {
            static void Postfix(Hud __instance)
            {
                if (fpv)
                {
                    Camera mainCamera = Utils.GetMainCamera();
                    if (mainCamera == null)
                    {
                        return;
                    }
                    // Moves the ship controls to the horizontal centre, 20% up from the bottom. On
                    // a 1920x1080 screen that is (960, 216).
                    __instance.m_shipControlsRoot.transform.position = new Vector3(mainCamera.pixelWidth * 0.5f, mainCamera.pixelHeight * 0.2f, 0.0f);
                }
            }
        }
        /// <summary>
        /// Prefix on DamageText.Awake. It raises the distances before the component starts using
        /// them.
        /// </summary>
        [HarmonyPatch(typeof(DamageText), "Awake")]
        static class changefloattextDistance
        {
            //Allow it to go farther before it changes size, otherwise makes it tiny/hard to read
            static void Prefix(DamageText __instance)
            {
                __instance.m_maxTextDistance = 100f;
                __instance.m_smallFontDistance = 35f;
            }
        }
        /// <summary>
        /// Prefix on AddInworldText. It sets font sizes for the view mode and can move the text
        /// position before the text is created.
        /// </summary>
        [HarmonyPatch(typeof(DamageText), "AddInworldText")]
        static class changefloattextSize
        {
            //Change font size and move it to the center-ish doesn't really help as when it first appears it is too small to really read anyway
            //size of text for 3rd Person
            static void Prefix(DamageText __instance, DamageText.TextType type, ref Vector3 pos, float distance, float dmg, bool mySelf)
            {
                // Without a main camera, the sizes and position are left as they were.
                Camera mainCamera = Utils.GetMainCamera();
                if (mainCamera == null)
                {
                    return;
                }

                if (!fpv)
                {
                    // Outside first person, the sizes are put back to 16 and 8 because the same
                    // DamageText instance keeps whatever was last set.
                    __instance.m_largeFontSize = 16;
                    __instance.m_smallFontSize = 8;
                    return;
                }
                else
                {
                    __instance.m_largeFontSize = DT_fontsize;// default 28 for now
                    // Integer division halves the size and rounds down, so 28 gives 14 and 29 also
                    // gives 14.
                    __instance.m_smallFontSize = DT_fontsize / 2;// default 14 for now
                    if (mySelf || type == DamageText.TextType.Blocked)
                    {
                        // Own damage and blocked hits are placed 1 unit in front of the camera, 50
                        // pixels left of centre and 10% up from the bottom. On a 1920x1080 screen
                        // that is screen point (910, 108).
                        pos = mainCamera.ScreenToWorldPoint(new Vector3(mainCamera.pixelWidth * 0.5f - 50f, mainCamera.pixelHeight * 0.1f, 1f));
                    }
                }
            }
        }
        /// <summary>
        /// Prefix on UpdateWorldTexts. It scales the time step the text timers receive.
        /// </summary>
        [HarmonyPatch(typeof(DamageText), "UpdateWorldTexts")]
        static class UpdateWorldTexts_patch
        {
            //I don't think the game applies normal "dt" to this method, so I increase manually to make damage values stick around a bit longer.
            //in first person. I added an option incase it is undesirable.
            static void Prefix(DamageText __instance, ref float dt)
            {
                if (fpv)
                {
                    // With a multiplier of 0.5, each frame advances the texts by half the real
                    // time, so they stay on screen about twice as long. A value of 1 leaves them
                    // unchanged.
                    dt = dt * damagetext_delayMult;
                }
            }
        }
        /// <summary>
        /// Postfix on Settings.SaveSettings.
        /// </summary>
        [HarmonyPatch(typeof(Settings), "SaveSettings")]
        static class SaveSettings_patch
        {
            static void Postfix()
            //so I can change the FPV/TPV fov from the settings menu in game if I want.
            {
                // Re-reads the config file so that values edited on disk apply without a restart.
                updatefromConfig();
            }
        }
        /// <summary>
        /// Postfix on Player.Awake. It logs the id and name, then sets up the shared state for one
        /// player object.
        /// </summary>
        [HarmonyPatch(typeof(Player), "Awake")]
        static class UpdatePlayer_PatchAwake
        {
            static void Postfix(Player __instance, VisEquipment ___m_visEquipment)
            {
                Debug.Log("id " + __instance.GetPlayerID());
                Debug.Log("name " + __instance.GetPlayerName());
                // Continues only when GetPlayerID returns 0.
                if (__instance.GetPlayerID() != 0)
                    return;
                // The spine bone is looked up by name among the body mesh bones. The LateUpdate
                // patch depends on this lookup.
                spine = findBone(___m_visEquipment.m_bodyModel.bones, "Spine");
                forcedrot = new Vector3(0f, 0f, 0f);
                notmoving = false;
                forcedrotation = false;
                fpvold = false;
                fpv = false;
                // Captured before any scaling, so the FixedUpdate patch can restore the original
                // size when slightlyTaller is on.
                oldscale = __instance.transform.localScale;
                //helmets
                helmetVisRemoved = false;
                helmetVisRemoved_prefabrestored = false;
            }
        }
    }
}
