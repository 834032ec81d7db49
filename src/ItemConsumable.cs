/// <summary>
/// Abstract base for consumable items; it adds nothing to Item.
/// </summary>
public abstract class ItemConsumable : Item
{
}
