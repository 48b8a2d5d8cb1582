// Stand-in for the RainWorld host game, not the game itself: rooms, creatures and weapons doing the
// plain game work under the methods the plugin hooks (damage lowers health and sets the kill tag,
// health gone means death). Hooked methods are kept out of line so that their patches always run.
// The methods with IL hooks hold the instruction runs that the plugin looks for.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Models only health damage, kill tags, death and removal from rooms for the methods the plugin
/// hooks. In the game, creatures are also stunned, knocked back and drawn, and none of that happens
/// here.
/// </summary>
public class RainWorld : MonoBehaviour
{
    public static Color[] PlayerObjectBodyColors = { new Color(1f, 1f, 1f), new Color(1f, 1f, 0.45f), new Color(1f, 0.45f, 0.45f), new Color(0.1f, 0.1f, 0.1f) };
    public GameOptions options = new GameOptions();
    public ProcessManager processManager;
    public bool modsInitialized;

    /// <summary>Where mods set themselves up, once the game has loaded them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnModsInit() => modsInitialized = true;
}

namespace RWCustom
{
    public static class Custom
    {
        public static RainWorld rainWorld;
    }
}

public class GameOptions
{
    public Vector2 ScreenSize = new Vector2(1366f, 768f);
}

public class ProcessManager
{
    public MainLoopProcess currentMainLoop;
}

public class MainLoopProcess
{
    public ProcessManager manager;
}

public class RainWorldGame : MainLoopProcess
{
    public RoomCamera[] cameras;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RainWorldGame(ProcessManager manager)
    {
        this.manager = manager;
        manager.currentMainLoop = this;
        cameras = new[] { new RoomCamera() };
    }
}

public class ArenaGameSession
{
    public HUD.HUD hud;
}

public class RoomCamera
{
    public Room room;
    public HUD.HUD hud;
}

public struct WorldCoordinate
{
    public int room;
    public WorldCoordinate(int room) { this.room = room; }
}

public class ModManager
{
    public static bool CoopAvailable;
}

public class AbstractRoom
{
    public List<AbstractCreature> creatures = new List<AbstractCreature>();
}

public class Room
{
    public List<PhysicalObject>[] physicalObjects = { new List<PhysicalObject>(), new List<PhysicalObject>() };
    public List<UpdatableAndDeletable> updateList = new List<UpdatableAndDeletable>();
    public AbstractRoom abstractRoom { get; } = new AbstractRoom();
    /// <summary>The height of a lethal liquid, such as acid, filling the room from below.</summary>
    public float lethalLiquidLevel = float.NegativeInfinity;

    public void AddObject(UpdatableAndDeletable obj)
    {
        obj.room = this;
        updateList.Add(obj);
        if (obj is PhysicalObject p) physicalObjects[p is Creature ? 1 : 0].Add(p);
        if (obj is Creature c) abstractRoom.creatures.Add(c.abstractCreature);
    }

    public void RemoveObject(UpdatableAndDeletable obj)
    {
        updateList.Remove(obj);
        if (obj is PhysicalObject p) physicalObjects[p is Creature ? 1 : 0].Remove(p);
        if (obj is Creature c) abstractRoom.creatures.Remove(c.abstractCreature);
        obj.room = null;
    }

    /// <summary>One game update: everything in the room updates.</summary>
    public void Update()
    {
        foreach (var obj in updateList.ToArray()) obj.Update(false);
    }
}

public class UpdatableAndDeletable
{
    public Room room;
    public virtual void Update(bool eu) { }
}

public class BodyChunk
{
    public PhysicalObject owner;
    public Vector2 pos;
    public BodyChunk(PhysicalObject owner, Vector2 pos) { this.owner = owner; this.pos = pos; }
}

public static class SharedPhysics
{
    public struct CollisionResult
    {
        public PhysicalObject obj;
        public BodyChunk chunk;
        public CollisionResult(PhysicalObject obj, BodyChunk chunk) { this.obj = obj; this.chunk = chunk; }
    }
}

public class AbstractPhysicalObject
{
    public enum AbstractObjectType { Creature, Spear, Rock }

    public class AbstractObjectStick
    {
        public AbstractPhysicalObject A, B;
        public AbstractObjectStick(AbstractPhysicalObject a, AbstractPhysicalObject b) { A = a; B = b; }
    }

    public AbstractObjectType type;
    public PhysicalObject realizedObject;
    public List<AbstractObjectStick> stuckObjects = new List<AbstractObjectStick>();
}

public class CreatureTemplate
{
    public enum Type { Slugcat, GreenLizard, Centipede, Vulture, Scavenger }
    public Type type;
}

public class CreatureState
{
    public bool dead;
}

public class HealthState : CreatureState
{
    public float health { get; set; } = 1f;
}

public class PlayerState : HealthState
{
    public int playerNumber;
    public bool permaDead;
}

public class AbstractCreature : AbstractPhysicalObject
{
    public CreatureTemplate creatureTemplate;
    public CreatureState state;
    public Creature realizedCreature => realizedObject as Creature;

    public AbstractCreature(CreatureTemplate.Type type, CreatureState state)
    {
        this.type = AbstractObjectType.Creature;
        creatureTemplate = new CreatureTemplate { type = type };
        this.state = state;
    }

    /// <summary>Going into a den, with whatever is stuck to this creature; the creatures among those die there.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IsEnteringDen(WorldCoordinate den)
    {
        foreach (var stick in stuckObjects) (stick.B.realizedObject as Creature)?.Die();
    }
}

public class PhysicalObject : UpdatableAndDeletable
{
    public AbstractPhysicalObject abstractPhysicalObject;
    public BodyChunk[] bodyChunks { get; set; }
    public BodyChunk firstChunk => bodyChunks[0];

    public PhysicalObject(AbstractPhysicalObject abstractPhysicalObject, Vector2 pos)
    {
        this.abstractPhysicalObject = abstractPhysicalObject;
        abstractPhysicalObject.realizedObject = this;
        bodyChunks = new[] { new BodyChunk(this, pos) };
    }
}

public class Creature : PhysicalObject
{
    public class Grasp
    {
        public PhysicalObject grabbed;
        public Grasp(PhysicalObject grabbed) { this.grabbed = grabbed; }
    }

    public AbstractCreature killTag;
    public Grasp[] grasps = new Grasp[2];
    public AbstractCreature abstractCreature => abstractPhysicalObject as AbstractCreature;
    public CreatureState State => abstractCreature.state;
    public bool dead => State.dead;
    public BodyChunk mainBodyChunk => bodyChunks[0];

    public Creature(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos) { }

    public virtual Color ShortCutColor() => new Color(1f, 1f, 1f);

    public void SetKillTag(AbstractCreature killer) => killTag = killer;

    /// <summary>A hit: a creature's hit sets the kill tag; damage lowers health, and at -1 the creature dies.</summary>
    public virtual void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, float damage, float stunBonus)
    {
        // Here directionAndMomentum and stunBonus are ignored, and damage is not scaled by any
        // resistance of the creature's kind, so a hit never stuns or pushes as the game's Violence
        // does.
        if (source?.owner is Creature attacker) SetKillTag(attacker.abstractCreature);
        if (!(State is HealthState health)) return;
        health.health -= damage;
        if (health.health <= -1f) Die();
    }

    public virtual void Die() => State.dead = true;

    /// <summary>A lethal liquid hurts, a wound past zero health bleeds out, and falling out of the room kills.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update(bool eu)
    {
        float fallLine = -100f;
        if (!dead && mainBodyChunk.pos.y < room.lethalLiquidLevel)
            Violence(null, new Vector2(0f, 5f), mainBodyChunk, 0.5f, 0f);
        if (!dead && State is HealthState && (State as HealthState).health < 0f)
        {
            (State as HealthState).health -= 0.05f;
            if ((State as HealthState).health <= -1f) Die();
        }
        if (bodyChunks[0].pos.y < fallLine)
        {
            if (ModManager.CoopAvailable && State is PlayerState)
                (State as PlayerState).permaDead = true;
            Die();
            for (int i = 0; i < bodyChunks.Length; i++)
                bodyChunks[i].pos = new Vector2(bodyChunks[i].pos.x, fallLine);
            for (int i = 0; i < grasps.Length; i++)
                grasps[i] = null;
            foreach (var stick in abstractCreature.stuckObjects)
                (stick.B.realizedObject as Creature)?.Die();
            abstractCreature.stuckObjects.Clear();
            room.RemoveObject(this);
        }
    }
}

public class Player : Creature
{
    public PlayerState playerState => State as PlayerState;
    /// <summary>Set while the player holds the button that gnaws at what it holds, or rolls into others.</summary>
    public bool gnawing, rolling, ascending;

    public Player(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos) { }

    public override Color ShortCutColor() => RainWorld.PlayerObjectBodyColors[playerState.playerNumber];

    /// <summary>A roll into a creature bashes it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Collide(PhysicalObject otherObject, int myChunk, int otherChunk)
    {
        if (rolling && otherObject is Creature creature) creature.Violence(mainBodyChunk, null, creature.bodyChunks[otherChunk], 1f, 0f);
    }

    /// <summary>Gnaws at the creature held in the first grasp.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GrabUpdate(bool eu)
    {
        Creature held = grasps[0]?.grabbed as Creature;
        if (gnawing && held != null)
        {
            held.SetKillTag(abstractCreature);
            held.Violence(mainBodyChunk, null, held.mainBodyChunk, 0.5f, 0f);
        }
    }

    /// <summary>Ascending kills every other creature within 100 units.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClassMechanicsSaint()
    {
        if (!ascending) return;
        foreach (var layer in room.physicalObjects)
            foreach (PhysicalObject obj in layer.ToArray())
            {
                if (obj is Creature && obj != this && (obj.firstChunk.pos - firstChunk.pos).sqrMagnitude < 10000f)
                    (obj as Creature).Die();
            }
    }

    /// <summary>Hitting the ground fast enough kills.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TerrainImpact(int chunk, float speed)
    {
        if (speed > 60f) Die();
    }
}

public class Lizard : Creature
{
    public Lizard(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Bite(BodyChunk chunk)
    {
        if (chunk?.owner is Creature creature) creature.Violence(mainBodyChunk, null, chunk, 1.5f, 0f);
    }
}

public class Centipede : Creature
{
    public Centipede(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shock(PhysicalObject shockObj)
    {
        if (shockObj is Creature creature) creature.Violence(mainBodyChunk, null, creature.mainBodyChunk, 2f, 0f);
    }
}

public class Vulture : Creature
{
    public Vulture(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos) { }

    /// <summary>Flies off through the sky, taking what it holds out of the room.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AccessSkyGate(WorldCoordinate start, WorldCoordinate dest)
    {
        // Here start and dest go unused, so the vulture and what it holds simply leave the room,
        // whereas the game carries them on toward dest.
        foreach (var grasp in grasps)
            if (grasp != null) room.RemoveObject(grasp.grabbed);
        room.RemoveObject(this);
    }
}

public class Weapon : PhysicalObject
{
    public Creature thrownBy;
    public Vector2 thrownPos;

    public Weapon(AbstractPhysicalObject abstractPhysicalObject, Vector2 pos) : base(abstractPhysicalObject, pos) { }

    /// <summary>Two weapons in flight knock each other down.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HitAnotherThrownWeapon(Weapon obj) => thrownPos = obj.thrownPos = firstChunk.pos;
}

public class Spear : Weapon
{
    public PhysicalObject stuckInObject;
    public float spearDamage = 1f;

    public Spear(AbstractPhysicalObject abstractPhysicalObject, Vector2 pos) : base(abstractPhysicalObject, pos) { }

    /// <summary>Sticks into a creature it hits, with its thrower's kill tag.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        if (!(result.obj is Creature creature)) return false;
        if (thrownBy != null) creature.SetKillTag(thrownBy.abstractCreature);
        creature.Violence(firstChunk, null, result.chunk, spearDamage, 0f);
        stuckInObject = creature;
        return true;
    }
}

public class ExplosiveSpear : Spear
{
    public ExplosiveSpear(AbstractPhysicalObject abstractPhysicalObject, Vector2 pos) : base(abstractPhysicalObject, pos) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Explode() => (stuckInObject as Creature)?.Violence(firstChunk, null, stuckInObject.firstChunk, 3f, 0f);
}

namespace MoreSlugcats
{
    public class ElectricSpear : Spear
    {
        public ElectricSpear(AbstractPhysicalObject abstractPhysicalObject, Vector2 pos) : base(abstractPhysicalObject, pos) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Electrocute(PhysicalObject shockObj) => (shockObj as Creature)?.Violence(firstChunk, null, shockObj.firstChunk, 2f, 0f);
    }
}

/// <summary>A blast: every creature within its radius takes damage, more the nearer it is.</summary>
public class Explosion : UpdatableAndDeletable
{
    public PhysicalObject sourceObject;
    public Creature killTagHolder;
    public Vector2 pos;
    public float rad, damage, stun;

    public Explosion(Vector2 pos, float rad, float damage, float stun, PhysicalObject sourceObject, Creature killTagHolder)
    {
        (this.pos, this.rad, this.damage, this.stun, this.sourceObject, this.killTagHolder) = (pos, rad, damage, stun, sourceObject, killTagHolder);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update(bool eu)
    {
        // Here killTagHolder is never read, so blast victims keep their old kill tag, whereas the
        // game's explosion tags them with it.
        float reach = rad;
        Vector2 center = pos;
        for (int i = 0; i < room.physicalObjects.Length; i++)
            for (int j = 0; j < room.physicalObjects[i].Count; j++)
            {
                float near = 1f - Mathf.Sqrt((room.physicalObjects[i][j].firstChunk.pos - center).sqrMagnitude) / reach;
                if (room.physicalObjects[i][j] is Creature && near > 0f)
                    (room.physicalObjects[i][j] as Creature).Violence(null, room.physicalObjects[i][j].firstChunk.pos - center, room.physicalObjects[i][j].firstChunk, damage * near / (float)room.physicalObjects[i][j].bodyChunks.Length, near * stun);
            }
        room.RemoveObject(this);
    }
}

/// <summary>A live socket or cable: every creature within its reach is shocked, and each shock drains it.</summary>
public class ElectricDeath : UpdatableAndDeletable
{
    public Vector2 pos;
    public float rad = 60f, intensity = 2f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update(bool eu)
    {
        float reach = rad;
        Vector2 center = pos;
        float shock = intensity;
        int shocked = 0;
        for (int i = 0; i < room.physicalObjects.Length; i++)
            for (int j = 0; j < room.physicalObjects[i].Count; j++)
            {
                if (room.physicalObjects[i][j] is Creature && (room.physicalObjects[i][j].firstChunk.pos - center).sqrMagnitude < reach * reach)
                {
                    (room.physicalObjects[i][j] as Creature).Violence(null, null, room.physicalObjects[i][j].firstChunk, shock, shock);
                    shocked++;
                }
            }
        if (shocked > 0) intensity *= 0.5f;
    }
}

/// <summary>A shock through water: every creature within its reach takes damage, once.</summary>
public class UnderwaterShock : UpdatableAndDeletable
{
    public Vector2 pos;
    public float rad, damage;
    public Creature killTagHolder;

    public UnderwaterShock(Vector2 pos, float rad, float damage, Creature killTagHolder)
    {
        (this.pos, this.rad, this.damage, this.killTagHolder) = (pos, rad, damage, killTagHolder);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update(bool eu)
    {
        float reach = rad;
        for (int i = 0; i < room.abstractRoom.creatures.Count; i++)
        {
            if (room.abstractRoom.creatures[i].realizedCreature is Creature && (room.abstractRoom.creatures[i].realizedCreature.mainBodyChunk.pos - pos).sqrMagnitude < reach * reach)
                room.abstractRoom.creatures[i].realizedCreature.Violence(null, null, room.abstractRoom.creatures[i].realizedCreature.mainBodyChunk, damage, 0f);
        }
        room.RemoveObject(this);
    }
}
