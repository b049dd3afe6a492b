using Core.Enums;

/// <summary>
/// Spreads a new total of a stored resource (gold, food, oil) over the storages that hold it; returns the part of the new total that no storage could hold.
/// </summary>
public delegate int ResourceStoragesUpdatedDelegate(TagEnum resource, int newTotal);
