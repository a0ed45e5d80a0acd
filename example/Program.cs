// The host's part: loads the plug-in as BepInEx does, sets up the game stand-in and plays one short session frame by frame
// in the engine's order, printing what the player sees. Its only input is BepInEx/config/CameraMod.Renrara_.cfg.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static Player player;
    public static GameCamera gameCamera;
    public static Hud hud;
    public static DamageText damageText;
    public static Settings settings;
    public static Material sky;

    public static void Main()
    {
        Start();
        // Read after Start has added the plug-in, so it shows what is left of the 1 that Start set
        // once the plug-in has started.
        Console.WriteLine("sky material _CamCull: " + sky.GetFloat("_CamCull"));
        // SaveSettings copies the value into PlayerPrefs and into PlayerController.m_mouseSens,
        // the figure each printed line reports.
        settings.m_mouseSensitivity = 2f;
        settings.SaveSettings();
        // VisEquipment looks the prefab up in ObjectDB by the hash of this name, so it must match
        // the GameObject name Start registered; any other name prints the helmet as none.
        player.m_visEquipment.m_helmetItem = "HelmetBronze";
        Play("third person, wearing a helmet", 1);
        // GameCamera clamps m_distance to the range m_minDistance to m_maxDistance (1 to 6 as
        // declared) on each frame, so 0 holds only if that minimum has been lowered.
        gameCamera.m_distance = 0f;
        Play("scrolled all the way in: first person", 2);
        player.m_eye.rotation = Quaternion.Euler(0f, 30f, 0f);
        Play("looking 30 degrees aside", 1);
        player.m_eye.rotation = Quaternion.Euler(0f, 90f, 0f);
        Play("looking 90 degrees aside", 1);
        // ItemData starts as Shield, the enum's first value, so the type is set to Bow after the
        // item is created.
        player.m_leftItem = new ItemDrop.ItemData();
        player.m_leftItem.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Bow;
        // Nine frames of 0.25 s hold the attack for 2.25 s; the flag reaches Player.SetControls as
        // attackHold.
        Play("drawing the bow", 9, true);
        Play("bow released", 9);
        // Distance 20 is within m_maxTextDistance 30 but above m_smallFontDistance 10, so this
        // text gets font size 8; the next one, at distance 0, gets 16.
        damageText.AddInworldText(DamageText.TextType.Normal, new Vector3(20f, 1.5f, 0f), 20f, 35f, false);
        damageText.AddInworldText(DamageText.TextType.Normal, player.transform.position, 0f, 12f, true);
        // Each frame adds 0.25 s to a text's timer and drops the text once the timer passes
        // m_textDuration 1.5, so both texts print on 6 of these 13 frames and are gone at 1.75 s.
        Play("a hit on an enemy and one on yourself", 13);
        // Any non-null Ship lets Hud.UpdateShipHud place the ship controls and adds their position
        // to the printed line.
        player.m_controlledShip = new GameObject("Karve").AddComponent<Ship>();
        Play("steering a ship", 1);
        gameCamera.m_distance = 4f;
        Play("scrolled out: third person", 2);
    }

    /// <summary>
    /// The sky material is made first, so it is already in Object.live when the plug-in starts. The
    /// plug-in goes in before the game objects below, and since AddComponent runs Awake at once,
    /// none of them exist yet while it wakes.
    /// </summary>
    public static void Start()
    {
        sky = new Material();
        sky.SetFloat("_CamCull", 1f);
        new GameObject("BepInEx_Manager").AddComponent<CameraMod.CameraMod>();
        new GameObject("_GameMain").AddComponent<Game>();
        settings = new GameObject("Settings").AddComponent<Settings>();
        // Each of the two children carries a Renderer; Play prints the first renderer found in the
        // clone, which is the one on its attach child.
        GameObject helmet = new GameObject("HelmetBronze");
        foreach (string part in new[] { "attach", "attach_skin" })
        {
            GameObject child = new GameObject(part);
            child.AddComponent<Renderer>();
            child.transform.SetParent(helmet.transform);
        }
        new GameObject("ObjectDB").AddComponent<ObjectDB>().m_items.Add(helmet);
        gameCamera = new GameObject("GameCamera").AddComponent<GameCamera>();
        hud = new GameObject("Hud").AddComponent<Hud>();
        damageText = new GameObject("DamageText").AddComponent<DamageText>();
        player = new GameObject("Player").AddComponent<Player>();
        // Must be set before the first Frame, because GameCamera reads Player.m_localPlayer for
        // the eye and to set m_lodVisible.
        Player.m_localPlayer = player;
    }

    /// <summary>
    /// Time.deltaTime is fixed at 0.25 s. The camera runs last so it sees this frame's player
    /// state; the m_lodVisible it sets is only read by FixedUpdate on the next frame.
    /// </summary>
    public static void Frame(bool attackHold = false, Vector3 movedir = default)
    {
        float dt = Time.deltaTime = 0.25f;
        player.SetControls(movedir, false, attackHold);
        player.Update();
        player.m_visEquipment.Update();
        hud.UpdateShipHud(player, dt);
        player.FixedUpdate();
        player.LateUpdate();
        damageText.UpdateWorldTexts(dt);
        gameCamera.UpdateCamera(dt);
    }

    private static void Play(string step, int frames, bool attackHold = false)
    {
        Console.WriteLine("== " + step);
        for (int i = 0; i < frames; i++)
        {
            Frame(attackHold);
            // Null when no prefab matched the helmet name; Object's implicit bool conversion then
            // prints none.
            GameObject helmet = player.m_visEquipment.m_helmetItemInstance;
            Console.WriteLine($"camera {gameCamera.m_camera.transform.position} fov {gameCamera.m_camera.fieldOfView:0.#}, mouse sensitivity {PlayerController.m_mouseSens}, "
                + $"body yaw {player.transform.rotation.eulerAngles.y:0.#}, spine yaw {player.m_visEquipment.m_bodyModel.bones[1].rotation.eulerAngles.y:0.#}, scale {player.transform.localScale}, "
                + "helmet " + (helmet ? helmet.GetComponentsInChildren<Renderer>()[0].shadowCastingMode.ToString() : "none")
                + (player.GetControlledShip() ? ", ship controls " + hud.m_shipControlsRoot.transform.position : "")
                + string.Concat(damageText.m_worldTexts.Select(t => $", text {t.m_text} size {t.m_fontSize} at {t.m_worldPos} for {t.m_timer} s")));
        }
    }
}
