/*
 * Ensures a GameObject carries the component mapped to a stored component kind, adding it only
 * when it is absent; render reports no change.
 */
using UnityEngine;
using System;

[Serializable]
public class SkinnerRequiredComponent
{    
	[SerializeField]private SkinnerDefinitions.ComponentType _componentType;

	public SkinnerRequiredComponent(){}
	public void apply(GameObject g){
		if (g.GetComponent (SkinnerDefinitions._definitionMap [_componentType].type) == null) {
			g.AddComponent (SkinnerDefinitions._definitionMap [_componentType].type);
		}
	}
	public SkinnerProperty.RenderResult render(){
		return SkinnerProperty.RenderResult.None;
	}
}
