/// <summary>
/// A UIObject holding only a homing alert frequency constant of 20.
/// </summary>
public class PlayerAudio : UIObject {

    public const float homingAlertFreq = 20;
}
