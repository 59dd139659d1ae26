/// <summary>
/// Category enums for pickups, bonuses, drops, equipment and equipment events; their order fixes
/// each member's int value.
/// </summary>
public enum PickupTypes { Key, Orbitor, Weapon, Consumable, Drone, Drive, Upgrade, Bonus }

public enum BonusTypes { Hull, Data, Matter, Credits, Power, Shield, Fuel, Ammo, Gold, Key }

public enum DropTypes { Random, Data, Credits }

public enum EquipmentTypes { EscapePod }

public enum EquipmentEventTypes { Equipped, Unequipped, Upgraded, Degraded, PickedUp, Dropped, Despawned }
