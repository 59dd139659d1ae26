/// <summary>
/// Pairs an equipment reference with the kind of event that happened to it.
/// </summary>
public class EquipmentEventArgs
{
    public Equipment equipment;
    public EquipmentEventTypes type;
    
    public EquipmentEventArgs (Equipment equipment, EquipmentEventTypes type)
    {
        this.equipment = equipment;
        this.type = type;
    }
}
