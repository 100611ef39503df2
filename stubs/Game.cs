// Stand-in for the game's own types that the plug-in uses, which no registry serves: the members it
// calls, with the game's plain behaviour behind them (holding, dropping and destroying items, a vine
// grown by stretching its origin, line checks against the terrain's box colliders).
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

namespace Zorro.Core
{
    public struct Optionable<T>
    {
        public bool IsSome;
        public T Value;
        public static Optionable<T> None => default;
        public static Optionable<T> Some(T value) => new Optionable<T> { IsSome = true, Value = value };
    }
}

namespace Peak
{
    public class PhotonCleanupHelper : MonoBehaviour { }
}

public class Item : MonoBehaviour { }

public class MagicBean : MonoBehaviour
{
    public MagicBeanVine plantPrefab;
}

public class MagicBeanVine : MonoBehaviour
{
    public float growingSpeed = 1f;
    public float maxWidth = 1f;
    public float maxLength = 10f;
    public Transform vineOriginTransform;

    /// <summary>Grows the vine to the length at once: its origin is stretched to it along y, maxWidth wide.</summary>
    public void RPC_GrowVine(float length, float time, PhotonMessageInfo info)
    {
        vineOriginTransform.localScale = new Vector3(maxWidth, length, maxWidth);
    }
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    void Awake() => instance = this;
}

public class CharacterData
{
    public bool dead;
    public Item currentItem;
}

public class CharacterInput
{
    public bool dropWasPressed;
    public bool dropWasReleased;
}

public class Player : MonoBehaviour
{
    public Item[] itemSlots = new Item[3];

    public void EmptySlot(Optionable<byte> slot, bool isLocal)
    {
        if (slot.IsSome) itemSlots[slot.Value] = null;
    }
}

/// <summary>Needs the object's PhotonView and Player added before it; the one whose view is mine is the local character.</summary>
public class Character : MonoBehaviour
{
    public static Character localCharacter;
    public CharacterData data = new CharacterData();
    public CharacterInput input = new CharacterInput();
    public Player player;
    public PhotonView photonView => GetComponent<PhotonView>();
    public bool IsLocal => photonView != null && photonView.IsMine;

    void Awake()
    {
        player = GetComponent<Player>();
        if (IsLocal) localCharacter = this;
    }
}

public class CharacterItems : MonoBehaviour
{
    Character character;
    bool pressedDrop;
    float throwChargeLevel;
    public Optionable<byte> currentSelectedSlot;

    void Awake() => character = GetComponent<Character>();

    void Update() => DoDropping();

    /// <summary>A drop press starts charging a throw; the release after it drops the held item out of its slot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void DoDropping()
    {
        if (character.input.dropWasPressed)
        {
            pressedDrop = true;
            throwChargeLevel = 0f;
        }
        if (character.input.dropWasReleased && pressedDrop)
        {
            pressedDrop = false;
            character.player.EmptySlot(currentSelectedSlot, character.IsLocal);
            EquipSlot(Optionable<byte>.None);
        }
    }

    public void DestroyHeldItemRpc()
    {
        if (character.data.currentItem != null) Object.Destroy(character.data.currentItem.gameObject);
        character.data.currentItem = null;
    }

    public void EquipSlot(Optionable<byte> slot)
    {
        currentSelectedSlot = slot;
        character.data.currentItem = slot.IsSome ? character.player.itemSlots[slot.Value] : null;
    }
}

public static class HelperFunctions
{
    /// <summary>A value is the layer number that objects of that kind carry.</summary>
    public enum LayerType { Terrain = 6 }

    /// <summary>The nearest hit on the line, or a hit without a collider when there is none.</summary>
    public static RaycastHit LineCheck(Vector3 from, Vector3 to, LayerType layerType, float radius = 0f, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Ignore)
    {
        var hits = new RaycastHit[64];
        int count = LineCheckAll(from, to, layerType, hits, radius, triggerInteraction);
        return hits.Take(count).OrderBy(h => h.distance).FirstOrDefault();
    }

    /// <summary>Fills results with the line's hits on the layer's box colliders and returns their count; the line is thin whatever the radius.</summary>
    public static int LineCheckAll(Vector3 from, Vector3 to, LayerType layerType, RaycastHit[] results, float radius = 0f, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Ignore)
    {
        Vector3 line = to - from;
        int count = 0;
        foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
        {
            if (count < results.Length && box.gameObject.layer == (int)layerType && box.Raycast(from, line.normalized, line.magnitude, out results[count])) count++;
        }
        return count;
    }
}
