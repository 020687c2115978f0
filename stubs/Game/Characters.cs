// Stand-in for the game's characters: the player, the ragdoll a character leaves when it dies, and
// VisEquipment, which dresses every character in the game's player body (see PlayerBody).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";

    // Dying leaves a ragdoll with a network object of its own, owned here, dressed as the character.
    public Ragdoll OnDeath()
    {
        var fallen = new GameObject(m_name + " (ragdoll)");
        fallen.AddComponent<ZNetView>().m_zdo = new ZDO();
        fallen.GetComponent<ZNetView>().m_owner = true;
        var ragdoll = fallen.AddComponent<Ragdoll>();
        fallen.AddComponent<VisEquipment>();
        OnRagdollCreated(ragdoll);
        return ragdoll;
    }

    protected virtual void OnRagdollCreated(Ragdoll ragdoll)
    {
    }
}

public class Humanoid : Character
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnRagdollCreated(Ragdoll ragdoll)
    {
    }
}

public class Player : Humanoid
{
    // The character played on this machine, while it is in a world.
    public static Player m_localPlayer;

    // Saved with the character.
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    public string GetPlayerName() => m_name;
}

public class Ragdoll : MonoBehaviour
{
}

// Add it after the Player component, as the game's prefab has it.
public class VisEquipment : MonoBehaviour
{
    public Player m_playerComponent;
    public SkinnedMeshRenderer m_bodyModel;

    private void Awake()
    {
        m_playerComponent = GetComponent<Player>();
        m_bodyModel = PlayerBody.Dress(transform);
    }

    private void LateUpdate()
    {
        UpdateVisuals();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateVisuals()
    {
    }
}
