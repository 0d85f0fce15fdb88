using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SkinnerComponent : MonoBehaviour
{
	[SerializeField]
	private List<SkinnerProperty> _localProperties = new List<SkinnerProperty>();

	[SerializeField]
	private List<string> _styles = new List<string>();
	
	/// <summary>
	/// Applies each named style (a SkinnerScriptableObject at that Resources path; only the given
	/// one when style is set): its required components, then its properties; the component's local
	/// properties come last, so they win.
	/// </summary>
	public static void apply( SkinnerComponent c, string style = "" ){
		// An empty style means all of the component's styles, applied in list order.
		foreach( string name in style == "" ? c._styles : new List<string>{ style } ){
			SkinnerScriptableObject s = Resources.Load<SkinnerScriptableObject>( name );
			// A style name with no asset at that Resources path is skipped without notice.
			if( s == null ) continue;
			foreach( SkinnerRequiredComponent r in s.requirements ) r.apply( c.gameObject );
			foreach( SkinnerProperty p in s.properties ) p.apply( c.gameObject );
		}
		// Local properties are applied even when a single style was asked for.
		foreach( SkinnerProperty p in c._localProperties ) p.apply( c.gameObject );
	}
	
	public List<SkinnerProperty> localProperties {
		get {
			return _localProperties;
		}
	}
	
	public List<string> styles {
		get {
			return _styles;
		}
	}
}
