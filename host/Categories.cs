// The physics categories of the baked content (PhysicsCategoryTags bits); ECSManager's filters use them too.
using Unity.Physics.Authoring;

public static class Categories
{
    public const uint Player = 1 << 0;
    public const uint Enemy = 1 << 1;
    /// <summary>Weapon projectiles, weapon hit areas and the auto-aim sensor.</summary>
    public const uint Weapon = 1 << 2;
    /// <summary>Pickups (bomb, health, collect-all, mutation): triggers the player touches.</summary>
    public const uint Pickup = 1 << 3;
    public const uint Wall = 1 << 4;
    public const uint Fragment = 1 << 5;
    /// <summary>The player while Phasing: passes through enemies.</summary>
    public const uint PlayerPhased = 1 << 6;

    public const uint PlayerCollidesWith = Enemy | Pickup | Wall;
    public const uint PlayerPhasedCollidesWith = Pickup | Wall;
    /// <summary>Enemies push each other and meet the player and weapons; they cross walls (walkers come from outside).</summary>
    public const uint EnemyCollidesWith = Player | Enemy | Weapon;
    public const uint WeaponCollidesWith = Enemy;
    public const uint PickupCollidesWith = Player | PlayerPhased;
    public const uint WallCollidesWith = Player | PlayerPhased;
    public const uint FragmentCollidesWith = 0;

    public static PhysicsCategoryTags Tags(uint bits) => new PhysicsCategoryTags { Value = bits };
}
