/*
 * Tags a field with a method name and a button width, which starts at kDefaultButtonWidth as read
 * when the attribute is created.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field)]
public class InspectorButtonAttribute : PropertyAttribute
{
    public static float kDefaultButtonWidth = 80;
    public readonly string MethodName;

    private float _buttonWidth = kDefaultButtonWidth;

    public InspectorButtonAttribute(string MethodName)
    {
        this.MethodName = MethodName;
    }

    public float ButtonWidth
    {
        get { return _buttonWidth; }
        set { _buttonWidth = value; }
    }
}
