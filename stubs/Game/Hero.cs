// Stand-in for the game: the hero, the camera that follows it, and the interaction blocker.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GlobalEnums;
using InControl;
using UnityEngine;

/// <summary>The hero: health, silk and geo live in PlayerData. X attacks (while the game isn't paused).</summary>
public class HeroController : MonoBehaviour
{
    static HeroController _instance;
    public static HeroController instance => _instance;
    public static HeroController UnsafeInstance => _instance;

    public Rigidbody2D rb2d;
    public Collider2D col2d;
    public bool doubleJumped;
    public bool acceptingInput = true;
    public bool facingRight = true;
    public Vector2 velocity;

    public Bounds Bounds => col2d.bounds;

    /// <summary>The tools the save has equipped, by name.</summary>
    public static HashSet<string> equippedTools = new();
    public static bool IsToolEquipped(string toolName) => toolName != null && equippedTools.Contains(toolName);

    void Awake() => _instance = this;

    void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    void Update()
    {
        if (acceptingInput && !GameManager.instance.isPaused && StandIns.GameInput.WasPressed(Key.X))
            Attack(AttackDirection.normal);
    }

    public void AddGeo(int amount) => PlayerData.instance.geo += amount;
    public void AddHealth(int amount) => PlayerData.instance.health = Mathf.Min(PlayerData.instance.maxHealth, PlayerData.instance.health + amount);
    public void RefillSilkToMax() => PlayerData.instance.silk = PlayerData.instance.silkMax;

    public void RefillAll()
    {
        PlayerData.instance.health = PlayerData.instance.maxHealth;
        RefillSilkToMax();
    }

    /// <summary>A hit of the given size: health falls, and each carried courier item takes the hit.</summary>
    public void TakeHit(int amount)
    {
        PlayerData.instance.health = Mathf.Max(0, PlayerData.instance.health - amount);
        foreach (var item in DeliveryQuestItem.ActiveItems.ToArray()) DeliveryQuestItem.TakeHitForItem(item, true, amount);
    }

    public void RegainControl() => acceptingInput = true;
    public void RelinquishControl() => acceptingInput = false;

    public void ResetVelocity()
    {
        velocity = Vector2.zero;
    }

    static readonly Collider2D[] hits = new Collider2D[16];

    /// <summary>A swing in front of (or above/below) the hero hits the geo rocks and breakables and kills the enemies it overlaps.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attack(AttackDirection attackDir)
    {
        var offset = attackDir switch
        {
            AttackDirection.upward => new Vector2(0f, 1.5f),
            AttackDirection.downward => new Vector2(0f, -1.5f),
            _ => new Vector2(facingRight ? 1.5f : -1.5f, 0f),
        };
        var count = Physics2D.OverlapBoxNonAlloc((Vector2)transform.position + offset, new Vector2(2f, 2f), 0f, hits);
        for (var i = 0; i < count; i++)
        {
            var target = hits[i] ? hits[i].gameObject : null;
            if (!target) continue;
            if (target.TryGetComponent<GeoRock>(out var rock)) rock.Hit();
            if (target.TryGetComponent<BreakableHolder>(out var holder)) holder.Hit();
            if (target.TryGetComponent<Breakable>(out var breakable)) breakable.Break();
            if (target.TryGetComponent<HealthManager>(out var enemy)) enemy.Die();
        }
    }
}

/// <summary>The game camera; it follows the hero.</summary>
public class CameraController : MonoBehaviour
{
    public void PositionToHeroInstant(bool forceDirect)
    {
        var hero = HeroController.UnsafeInstance;
        if (hero) transform.position = new Vector3(hero.transform.position.x, hero.transform.position.y, transform.position.z);
    }

    void LateUpdate() => PositionToHeroInstant(false);
}

public static class InteractManager
{
    /// <summary>The interactable (a conversation, a bench) that holds the hero; null when none.</summary>
    public static MonoBehaviour BlockingInteractable;
}
