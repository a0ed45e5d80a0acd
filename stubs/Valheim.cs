// Stand-in for Valheim's own game classes (assembly_valheim, global namespace): the fields and methods that CameraMod patches
// and reads, with the plainest bodies that let its patches run and their effect be seen. No input, physics, rendering or network.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public Transform m_eye;
    public Transform m_head;
    public Rigidbody m_body;
    public LODGroup m_lodGroup;
    public Vector3 m_originalLocalRef;
    public bool m_lodVisible = true;
    public bool m_swimming;
    public bool m_inDodge;

    public bool IsPlayer()
    {
        return this is Player;
    }

    public Vector3 GetHeadPoint()
    {
        return m_head.position;
    }

    public bool IsSwiming()
    {
        return m_swimming;
    }

    public bool InDodge()
    {
        return m_inDodge;
    }

    // No movement in the stand-in: the body keeps the way it faces.
    public void UpdateRotation(float turnSpeed, float dt)
    {
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public VisEquipment m_visEquipment;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_helmetItem;
    public string m_hairItem;
    public bool m_attack;
    public Ship m_controlledShip;
    public long m_playerID;

    public void Awake()
    {
        m_eye = new GameObject("Eye").transform;
        m_eye.position = new Vector3(0f, 1.7f, 0f);
        m_head = new GameObject("Head").transform;
        m_head.position = new Vector3(0f, 1.8f, 0f);
        m_body = gameObject.AddComponent<Rigidbody>();
        m_lodGroup = gameObject.AddComponent<LODGroup>();
        m_originalLocalRef = m_lodGroup.localReferencePoint;
        m_visEquipment = gameObject.AddComponent<VisEquipment>();
        m_visEquipment.m_isPlayer = true;
    }

    /// <summary>
    /// Empty here; the game's Player.Update runs the player's per-frame logic.
    /// </summary>
    public void Update()
    {
    }

    // The body is hidden from the own camera while m_lodVisible is off.
    public void FixedUpdate()
    {
        m_lodGroup.localReferencePoint = m_lodVisible ? m_originalLocalRef : new Vector3(0f, 10000f, 0f);
        UpdateRotation(300f, Time.deltaTime);
    }

    public void LateUpdate()
    {
    }

    /// <summary>
    /// Only attack is kept; movedir and attackHold are ignored, where the game stores them for
    /// movement and held attacks.
    /// </summary>
    public void SetControls(Vector3 movedir, bool attack, bool attackHold)
    {
        m_attack = attack;
    }

    public Ship GetControlledShip()
    {
        return m_controlledShip;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public string GetPlayerName()
    {
        return gameObject.name;
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public enum ItemType
        {
            Shield,
            Bow
        }

        public class SharedData
        {
            public ItemType m_itemType;
        }
    }
}

public class VisEquipment : MonoBehaviour
{
    public bool m_isPlayer;
    public Transform m_leftHand = new GameObject("LeftHand").transform;
    public SkinnedMeshRenderer m_bodyModel;
    public Transform m_helmet = new GameObject("Helmet_attach").transform;
    public string m_helmetItem = "";
    public GameObject m_helmetItemInstance;
    public int m_currentHelmetItemHash;
    public bool m_helmetHideHair;
    public GameObject m_leftItemInstance;
    public string m_hairItem = "";
    public List<GameObject> m_shoulderItemInstances;
    public CapsuleCollider[] m_clothColliders;

    private void Awake()
    {
        m_bodyModel = new GameObject("body").AddComponent<SkinnedMeshRenderer>();
        m_bodyModel.bones = new Transform[] { new GameObject("Hips").transform, new GameObject("Spine").transform, m_helmet };
    }

    public void Update()
    {
        SetHelmetEquiped(m_helmetItem.GetHashCode(), m_hairItem.GetHashCode());
    }

    public void SetHelmetEquiped(int hash, int hairHash)
    {
        if (m_currentHelmetItemHash == hash)
            return;
        m_currentHelmetItemHash = hash;
        GameObject prefab = ObjectDB.instance.GetItemPrefab(hash);
        m_helmetItemInstance = prefab ? Object.Instantiate(prefab) : null;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(int hash)
    {
        // Matches on string.GetHashCode of the prefab name; the game's ObjectDB keys its items by
        // its own stable string hash.
        return m_items.Find(item => item.name.GetHashCode() == hash);
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_fov = 65f;
    public float m_distance = 4f;
    public float m_minDistance = 1f;
    public float m_maxDistance = 6f;
    public float m_nearClipPlaneMin = 0.2f;
    public float m_nearClipPlaneMax = 0.5f;
    public Camera m_camera;

    private void Awake()
    {
        instance = this;
        m_camera = gameObject.AddComponent<Camera>();
    }

    public void UpdateCamera(float dt)
    {
        m_distance = System.Math.Clamp(m_distance, m_minDistance, m_maxDistance);
        GetCameraPosition(dt, out Vector3 pos, out Quaternion rot);
        m_camera.transform.position = pos;
        m_camera.transform.rotation = rot;
        m_camera.fieldOfView = m_fov;
        Player.m_localPlayer.m_lodVisible = m_distance > 0f;
    }

    private void GetCameraPosition(float dt, out Vector3 pos, out Quaternion rot)
    {
        Transform eye = Player.m_localPlayer.m_eye;
        rot = eye.rotation;
        pos = eye.position + rot * new Vector3(0f, 0f, -m_distance);
    }
}

public static class Utils
{
    public static Camera GetMainCamera()
    {
        return GameCamera.instance ? GameCamera.instance.m_camera : null;
    }
}

public class PlayerController : MonoBehaviour
{
    public static float m_mouseSens = 1f;
}

public class Settings : MonoBehaviour
{
    public float m_mouseSensitivity = 1f;

    public void SaveSettings()
    {
        PlayerPrefs.SetFloat("MouseSensitivity", m_mouseSensitivity);
        PlayerController.m_mouseSens = m_mouseSensitivity;
    }
}

public class Ship : MonoBehaviour
{
}

public class Hud : MonoBehaviour
{
    public GameObject m_shipControlsRoot = new GameObject("ShipControls");

    public void UpdateShipHud(Player player, float dt)
    {
        Camera mainCamera = Utils.GetMainCamera();
        if (player.GetControlledShip() == null)
            return;
        m_shipControlsRoot.transform.position = new Vector3(mainCamera.pixelWidth * 0.5f, mainCamera.pixelHeight * 0.5f, 0f);
    }
}

public class DamageText : MonoBehaviour
{
    public float m_textDuration = 1.5f;
    public float m_maxTextDistance = 30f;
    public float m_smallFontDistance = 10f;
    public int m_largeFontSize = 16;
    public int m_smallFontSize = 8;
    public List<WorldTextInstance> m_worldTexts = new List<WorldTextInstance>();

    public enum TextType
    {
        Normal,
        Blocked
    }

    public class WorldTextInstance
    {
        public Vector3 m_worldPos;
        public string m_text;
        public int m_fontSize;
        public float m_timer;
    }

    private void Awake()
    {
    }

    public void AddInworldText(TextType type, Vector3 pos, float distance, float dmg, bool mySelf)
    {
        if (distance > m_maxTextDistance)
            return;
        m_worldTexts.Add(new WorldTextInstance { m_worldPos = pos, m_text = dmg.ToString(), m_fontSize = distance > m_smallFontDistance ? m_smallFontSize : m_largeFontSize });
    }

    public void UpdateWorldTexts(float dt)
    {
        m_worldTexts.ForEach(text => text.m_timer += dt);
        m_worldTexts.RemoveAll(text => text.m_timer > m_textDuration);
    }
}

public class Game : MonoBehaviour
{
    private void Awake()
    {
    }
}
