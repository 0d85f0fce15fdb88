/*
 * An asset that groups a named style's property values and required components as two serialized
 * lists, with a serialized flag stored beside each list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinnerScriptableObject : ScriptableObject
{
    [SerializeField] public string styleName;
    [SerializeField] public bool propertiesToggled = true;
    [SerializeField] List<SkinnerProperty> _properties = new List<SkinnerProperty>();

    [SerializeField] public bool requirementsToggled = true;
    [SerializeField] List<SkinnerRequiredComponent> _requirements = new List<SkinnerRequiredComponent>();

    public List<SkinnerProperty> properties
    {
        get { return _properties; }
    }

    public List<SkinnerRequiredComponent> requirements
    {
        get { return _requirements; }
    }
}
