// Stand-in for the stickfight host game, not the game itself: the characters, weapons and blasts
// that the plugin patches, each doing the plain game work under the patched method.
// Patched methods are kept out of line so that Harmony's patches always run.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public enum DamageType { Other, PUNCH }

public class Controller : MonoBehaviour
{
    public int playerID;
    public bool isAI;
    /// <summary>The last player who hurt this one; hits from the level leave it as it was.</summary>
    public Controller damager;

    /// <summary>Leaving the level kills.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnFallOut() => GetComponent<HealthHandler>().TakeDamage(float.MaxValue, null, DamageType.Other, false, transform.position, Vector3.zero);
}

public class CharacterInformation : MonoBehaviour
{
    public bool isDead;
}

public class HealthHandler : MonoBehaviour
{
    public float health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(float damage, Controller damager, DamageType dmgType, bool particles, Vector3 position, Vector3 direction)
    {
        var info = GetComponent<CharacterInformation>();
        if (info.isDead) return;
        var me = GetComponent<Controller>();
        if (damager != null) me.damager = damager;
        health -= damage;
        if (health > 0f) return;
        info.isDead = true;
        GameManager.Instance.KillPlayer(me);
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static bool stillInMenu;
    public int deaths;

    void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayer(Controller playerToKill) => deaths++;
}

public class ControllerHandler : MonoBehaviour
{
    public static ControllerHandler Instance;
    public List<Controller> players = new List<Controller>();

    void Awake() => Instance = this;
}

public class Weapon : MonoBehaviour
{
    public bool isGun;
    public float cd;
    public float damage = 25f;
}

/// <summary>The scene's weapon list: its children, in weapon id order.</summary>
public class Weapons : MonoBehaviour { }

public class Fighting : MonoBehaviour
{
    public Weapon weapon;
    public float counter;
    /// <summary>The body part the shot or swing lands on, as the game's physics finds it.</summary>
    public BodyPart aim;

    void Update() => counter += Time.deltaTime;

    /// <summary>A gun fires once its cooldown has passed; anything else, or empty hands, swings as a punch.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attack()
    {
        if (aim == null) return;
        bool gun = weapon != null && weapon.isGun;
        if (gun && counter <= weapon.cd) return;
        counter = 0f;
        aim.TakeDamageWithParticle(weapon != null ? weapon.damage : 10f, aim.transform.position, Vector3.zero, GetComponent<Controller>(), gun ? DamageType.Other : DamageType.PUNCH);
    }
}

public class BodyPart : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamageWithParticle(float damage, Vector3 position, Vector3 direction, Controller damager, DamageType type) =>
        GetComponentInParent<HealthHandler>().TakeDamage(damage, damager, type, true, position, direction);
}

public class Head : MonoBehaviour { }

/// <summary>A weapon in flight; each frame it hits the first character within a unit of it, other than its thrower.</summary>
public class ThrownWeapon : MonoBehaviour
{
    public int weaponID;
    public Controller thrower;
    public float damage = 40f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void LateUpdate()
    {
        foreach (var h in FindObjectsOfType<HealthHandler>())
            if (h.GetComponent<Controller>() != thrower && (h.transform.position - transform.position).sqrMagnitude < 1f)
            {
                h.TakeDamage(damage, thrower, DamageType.Other, true, transform.position, Vector3.zero);
                Destroy(gameObject);
                return;
            }
    }
}

public class WeaponPickUp : MonoBehaviour
{
    public int id;
    public Controller thrower;
    public float damage = 40f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter(Collision collision) =>
        collision.gameObject.GetComponentInParent<HealthHandler>()?.TakeDamage(damage, thrower, DamageType.Other, true, transform.position, Vector3.zero);
}

public class IsBeingThrown : MonoBehaviour
{
    public Controller thrower;
    public float damage = 40f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter(Collision collision) =>
        collision.gameObject.GetComponentInParent<HealthHandler>()?.TakeDamage(damage, thrower, DamageType.Other, true, transform.position, Vector3.zero);
}

public class DamagerHolder : MonoBehaviour
{
    public Controller damager;
}

public class TeamHolder : MonoBehaviour
{
    public int team;
}

/// <summary>A rocket: GO sets off an ownerless blast where it is.</summary>
public class SpawnObject : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GO()
    {
        var blast = new GameObject("Explosion");
        blast.transform.position = transform.position;
        blast.AddComponent<Explosion>().Explode();
        Destroy(gameObject);
    }
}

public class Explosion : MonoBehaviour
{
    public Controller damager;
    public float radius = 3f, damage = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Explode()
    {
        foreach (var h in FindObjectsOfType<HealthHandler>())
            if ((h.transform.position - transform.position).sqrMagnitude < radius * radius)
                h.TakeDamage(damage, damager, DamageType.Other, true, transform.position, Vector3.zero);
    }
}

/// <summary>Damage dealt by whatever this sits on (a rocket's body) to what it runs into; it names no damager.</summary>
public class CollisionDamage : MonoBehaviour
{
    public float damage = 60f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter(Collision collision) =>
        collision.gameObject.GetComponentInParent<HealthHandler>()?.TakeDamage(damage, null, DamageType.Other, true, transform.position, Vector3.zero);
}

/// <summary>The wins tally in the corner: one text a player, shown between rounds.</summary>
public class WinCounterUI : MonoBehaviour
{
    TextMeshProUGUI[] mPlayerWinTexts;

    void Awake()
    {
        mPlayerWinTexts = new TextMeshProUGUI[4];
        for (int i = 0; i < 4; i++)
        {
            var text = new GameObject("Wins " + (i + 1), typeof(RectTransform));
            text.transform.SetParent(transform);
            text.SetActive(false);
            mPlayerWinTexts[i] = text.AddComponent<TextMeshProUGUI>();
        }
    }

    public void Show(bool showing)
    {
        foreach (var t in mPlayerWinTexts) t.gameObject.SetActive(showing);
    }
}

public static class PauseManager
{
    public static bool isPaused;
}

namespace InControl
{
    public class InputDevice { }
}
