/// <summary>
/// An empty UIObject subclass that adds no members of its own.
/// </summary>
public class Shakeable : UIObject {

}
