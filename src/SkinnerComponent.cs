using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SkinnerComponent : MonoBehaviour
{
	[SerializeField]
	private List<SkinnerProperty> _localProperties = new List<SkinnerProperty>();

	[SerializeField]
	private List<string> _styles = new List<string>();
	
	public static void apply( SkinnerComponent c, string style = "" ){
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
