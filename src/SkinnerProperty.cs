/*
 * Stores one serialized value for a single property of a component kind and writes it onto a
 * GameObject. The constructor and apply both look up the same definition in
 * SkinnerDefinitions._definitionMap by component type and property id, and both branch on its
 * propType in the same order. Colors go in _color; ints, bools and enums go in _int; floats go in
 * _float; Vector2 goes in _vector; anything else goes in _object. Render always reports no change.
 */
using UnityEngine;
using System;

[Serializable]
public class SkinnerProperty
{    
    /// <summary>
    /// Together with _propertyId this selects the definition, so changing either after construction
    /// makes apply read whichever field the new definition's type points at.
    /// </summary>
    [SerializeField]private SkinnerDefinitions.ComponentType _componentType;
    [SerializeField]private int _propertyId;

	[SerializeField]private UnityEngine.Object _object;
    [SerializeField]private int _int;
    [SerializeField]private float _float;
    [SerializeField]private Vector3 _vector;
    [SerializeField]private Color _color = Color.white;

	public SkinnerProperty(){}
	public SkinnerProperty(SkinnerDefinitions.ComponentType componentType,int propertyId,object value)
    {
		_componentType = componentType;
        _propertyId = propertyId;
        SkinnerDefinitions.SkinnerPropertyDefinition prop = SkinnerDefinitions._definitionMap[_componentType].componentProps[_propertyId];
        if (prop.propType == typeof(Color))
        {
            _color = (Color)value;
        }
        else if (prop.propType == typeof(int))
        {
            _int = (int)value;
        }
        else if (prop.propType == typeof(bool))
        {
            // Bools are kept as 1 or 0 in _int, and apply turns any non-zero value back into true.
            _int = Convert.ToInt32((bool)value);
        }
        else if (prop.propType.BaseType == typeof(Enum))
        {
            _int = Mathf.Clamp(_int, 0, Enum.GetValues(prop.propType).Length - 1);
            _int = (int)value;
        }
        else if (prop.propType == typeof(float))
        {
            _float = (float)value;
        }
        else if (prop.propType == typeof(Vector2))
        {
            // A Vector2 is widened into the Vector3 field with a z of 0, and apply drops z again.
            _vector = (Vector2)value;
        }
        else
        {
            _object = (UnityEngine.Object)value;
        }
    }
    public SkinnerDefinitions.ComponentType componentType
    {
        get{ return _componentType; }
        set { _componentType = value; }
    }
    public int propertyId
    {
        get { return _propertyId; }
        set { _propertyId = value; }
    }
    public void apply(GameObject g)
    {
        Type componentType = SkinnerDefinitions._definitionMap[_componentType].type;
        // Nothing is written when the object lacks the component, so applying a property never
        // adds one.
        if(g.GetComponent(componentType) == null){
            return;
        }
        SkinnerDefinitions.SkinnerPropertyDefinition prop = SkinnerDefinitions._definitionMap[_componentType].componentProps[_propertyId];
        if(prop.propType == typeof(Color)){
            prop.setValue(g, _color);
        }
        else if (prop.propType == typeof(int))
        {
            prop.setValue(g, _int);
        }
        else if (prop.propType == typeof(bool))
        {
            prop.setValue(g, _int != 0);
        }
        else if (prop.propType.BaseType == typeof(Enum))
        {
            // Out-of-range enum values are pulled into range and written back to the field, e.g. 5
            // for a three-member enum becomes 2.
            _int = Mathf.Clamp(_int, 0, Enum.GetValues(prop.propType).Length - 1);
            prop.setValue(g, _int);
        }
        else if (prop.propType == typeof(float))
        {
            prop.setValue(g, _float);
        }
        else if (prop.propType == typeof(Vector2))
        {
            prop.setValue(g, (Vector2)_vector);
        }
        else if (_object != null)
        {
            prop.setValue(g, _object);
        }
    }
    public RenderResult render(){
        return RenderResult.None;
	}
    public enum RenderResult {None, Delete}
}
