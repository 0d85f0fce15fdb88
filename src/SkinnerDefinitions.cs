/*
 * Describes how a fixed set of Unity UI and sound components can have their properties read and
 * written on a GameObject. Each component kind has a nested definition class. Its static array
 * pairs a display name and declared value type with a setter and a getter delegate, and these
 * delegates look the component up with GetComponent on every call. The static constructor
 * registers one definition per ComponentType member in _definitionMap. Callers pick a definition
 * by enum value, walk componentProps or componentPropNames by index, and call getValue or setValue
 * with boxed values.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Acts as a container: it holds the shared map and the nested definition types. Its static
/// constructor fills the map before any static member is first used or any instance is created.
/// </summary>
public class SkinnerDefinitions
{
	/// <summary>
	/// Filled once by the static constructor with exactly one entry per ComponentType member. It is
	/// public and not readonly, so other code can replace or edit it. A lookup through the indexer
	/// with a key that is not present throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<ComponentType, SkinnerComponentDefinition> _definitionMap;
	
	/// <summary>
	/// Base for every component definition. On its own it exposes no properties and a null type, so
	/// real content comes only from the subclasses registered in the map.
	/// </summary>
	public class SkinnerComponentDefinition
	{
		/// <summary>
		/// Subclasses override this to return their shared static array. The base allocates a new
		/// empty array on every call, so its length is always zero.
		/// </summary>
		public virtual SkinnerPropertyDefinition[] componentProps
		{
			get { return new SkinnerPropertyDefinition[] { }; }
		}
		
		/// <summary>
		/// Names come out in the same order as componentProps, so index i here names the property
		/// at index i there. For example, the RectTransform definition yields seven names, starting
		/// with Anchored Position and ending with Size Delta.
		/// </summary>
		public string[] componentPropNames
		{
			get
			{
				// componentProps is read again on each use inside this loop. Subclasses return the
				// same static array every time, so the length and the elements stay consistent for
				// the whole loop. For the base class the length is zero and an empty array is
				// returned.
				var propNames = new string[componentProps.Length];
				for (var i = 0; i < componentProps.Length; i++)
				{
					propNames[i] = componentProps[i].name;
				}
				return propNames;
			}
		}
		
		/// <summary>
		/// The Unity component type this definition targets. It is null in the base, where no
		/// component is targeted.
		/// </summary>
		public virtual Type type
		{
			get { return null; }
		}
	}
	
	/// <summary>
	/// One readable and writable component property, bound through delegates rather than
	/// reflection. Nothing in the class changes its fields after construction.
	/// </summary>
	public class SkinnerPropertyDefinition
	{
		/// <summary>
		/// The declared type is kept for callers only. getValue and setValue never consult it, so
		/// the working contract is whatever type the delegates cast to.
		/// </summary>
		Type _propType;
		Func<GameObject, object> _getter;
		string _name;
		Action<GameObject, object> _setter;
		
		/// <summary>
		/// No argument is checked here. A null delegate fails only later, at the moment getValue or
		/// setValue invokes it.
		/// </summary>
		public SkinnerPropertyDefinition(string name, Type propType, Action<GameObject, object> setter, Func<GameObject, object> getter)
		{
			_name = name;
			_propType = propType;
			_setter = setter;
			_getter = getter;
		}
		
		/// <summary>
		/// Returns the getter's result boxed as object. The getter fetches the component from g on
		/// every call and does not test for its absence, so g must carry the matching component.
		/// </summary>
		public object getValue(GameObject g)
		{
			return _getter(g);
		}
		
		/// <summary>
		/// v must be boxed as the exact type the setter unboxes to. For example, a float property
		/// given a boxed 1.0 double or a boxed 1 int throws InvalidCastException, while a boxed 1f
		/// works.
		/// </summary>
		public void setValue(GameObject g, object v)
		{
			_setter(g, v);
		}
		
		public Type propType
		{
			get { return _propType; }
		}
		
		/// <summary>
		/// Display name as shown by componentPropNames. The same name can appear in several
		/// definitions, such as Material in both Image and Text, but it is unique within any one
		/// definition.
		/// </summary>
		public string name
		{
			get { return _name; }
		}
	}
	
	/// <summary>
	/// Builds the map in a local and publishes it only after all eleven entries are in, one per
	/// ComponentType member. Dictionary.Add throws on a duplicate key, so registering a kind twice
	/// would make the type initializer fail. Creating each definition here also triggers that
	/// subclass's static property array to be built.
	/// </summary>
	static SkinnerDefinitions()
	{
		var _DefinitionMap = new Dictionary<ComponentType, SkinnerComponentDefinition>();
		
		_DefinitionMap.Add(ComponentType.Button, new SkinnerDefinitionButton());
		_DefinitionMap.Add(ComponentType.Text, new SkinnerDefinitionText());
		_DefinitionMap.Add(ComponentType.LayoutElement, new SkinnerDefinitionLayoutElement());
		_DefinitionMap.Add(ComponentType.Image, new SkinnerDefinitionImage());
		_DefinitionMap.Add(ComponentType.RectTransform, new SkinnerDefinitionRectTransform());
		_DefinitionMap.Add(ComponentType.SoundComponent, new SkinnerDefinitionSoundComponent());
		_DefinitionMap.Add(ComponentType.Toggle, new SkinnerDefinitionToggle());
		_DefinitionMap.Add(ComponentType.Shadow, new SkinnerDefinitionShadow());
		_DefinitionMap.Add(ComponentType.Outline, new SkinnerDefinitionOutline());
		_DefinitionMap.Add(ComponentType.HorizontalLayoutGroup, new SkinnerDefinitionHorizontalLayoutGroup());
		_DefinitionMap.Add(ComponentType.VerticalLayoutGroup, new SkinnerDefinitionVerticalLayoutGroup());
		
		_definitionMap = _DefinitionMap;
	}
	
	/// <summary>
	/// Keys for _definitionMap, each with exactly one registered definition. Adding a member also
	/// needs a matching Add in the static constructor; otherwise indexer lookups by that member
	/// throw KeyNotFoundException.
	/// </summary>
	public enum ComponentType
	{
		/// <summary>
		/// Members take the default values 0 to 10 in declaration order, so inserting a member
		/// changes the number behind every later one.
		/// </summary>
		Button,
		Text,
		LayoutElement,
		Image,
		RectTransform,
		SoundComponent,
		Toggle,
		Shadow,
		Outline,
		HorizontalLayoutGroup,
		VerticalLayoutGroup
	}
	
	/// <summary>
	/// Exposes seven Vector2 fields of RectTransform. Unity derives the offsets and the size delta
	/// from the anchors, anchored position and size, so the order in which a caller applies these
	/// entries matters. For example, setting Offset Max after Size Delta moves an edge and so
	/// changes the size just set.
	/// </summary>
	public class SkinnerDefinitionRectTransform : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// The array is static, so every instance of this class shares it. It is built the first
	    /// time the class is used, which happens inside SkinnerDefinitions' static constructor.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Anchored Position", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<RectTransform>().anchoredPosition = (Vector2)v,
			    (GameObject g) => g.GetComponent<RectTransform>().anchoredPosition
			),
			new SkinnerPropertyDefinition(
			    "Anchor Max", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<RectTransform>().anchorMax = (Vector2)v,
			    (GameObject g) => g.GetComponent<RectTransform>().anchorMax
			),
			new SkinnerPropertyDefinition(
			    "Anchor Min", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<RectTransform>().anchorMin = (Vector2)v,
			    (GameObject g) => g.GetComponent<RectTransform>().anchorMin
			),
			new SkinnerPropertyDefinition(
			    "Offset Max", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<RectTransform>().offsetMax = (Vector2)v,
			    (GameObject g) => g.GetComponent<RectTransform>().offsetMax
			),
			new SkinnerPropertyDefinition(
			    "Offset Min", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<RectTransform>().offsetMin = (Vector2)v,
			    (GameObject g) => g.GetComponent<RectTransform>().offsetMin
			),
			new SkinnerPropertyDefinition(
			    "Pivot", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<RectTransform>().pivot = (Vector2)v,
			    (GameObject g) => g.GetComponent<RectTransform>().pivot
			),
			new SkinnerPropertyDefinition(
			    "Size Delta", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<RectTransform>().sizeDelta = (Vector2)v,
			    (GameObject g) => g.GetComponent<RectTransform>().sizeDelta
			)
			};
		
		/// <summary>
		/// Returns the shared array itself, not a copy. Replacing an element through the returned
		/// array changes this definition for every user.
		/// </summary>
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			// In every definition, this type matches the component that each of its lambdas
			// fetches with GetComponent.
			get { return typeof(RectTransform); }
		}
	}
	
	/// <summary>
	/// Exposes fifteen Image settings: sprite, color, material, raycast flag, image type, aspect,
	/// centre fill, fill method, five fill-origin views, fill amount and direction.
	/// </summary>
	public class SkinnerDefinitionImage : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// The five Fill Origin entries all read and write the same int fillOrigin; only their
	    /// declared propType differs, each naming the origin enum for one fill method. Setting Fill
	    /// Origin (Radial90) to 2 and then reading Fill Origin (Horizontal) returns 2. Their
	    /// getters box an int, while the Image Type and Fill Method getters box the enum itself.
	    /// Enum-typed setters unbox v as int before converting it.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Source Image", typeof(Sprite),
			    (GameObject g, object v) => g.GetComponent<Image>().sprite = (Sprite)v,
			    (GameObject g) => g.GetComponent<Image>().sprite
			),
			new SkinnerPropertyDefinition(
			    "Color", typeof(Color),
			    (GameObject g, object v) => g.GetComponent<Image>().color = (Color)v,
			    (GameObject g) => g.GetComponent<Image>().color
			),
			new SkinnerPropertyDefinition(
			    "Material", typeof(Material),
			    (GameObject g, object v) => g.GetComponent<Image>().material = (Material)v,
			    (GameObject g) => g.GetComponent<Image>().material
			),
			new SkinnerPropertyDefinition(
			    "Raycast Target", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Image>().raycastTarget = (bool)v,
			    (GameObject g) => g.GetComponent<Image>().raycastTarget
			),
			new SkinnerPropertyDefinition(
			    "Image Type", typeof(Image.Type),
			    (GameObject g, object v) => g.GetComponent<Image>().type = (Image.Type)((int)v),
			    (GameObject g) => g.GetComponent<Image>().type
			),
			new SkinnerPropertyDefinition(
			    "Preserve Aspect", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Image>().preserveAspect = (bool)v,
			    (GameObject g) => g.GetComponent<Image>().preserveAspect
			),
			new SkinnerPropertyDefinition(
			    "Fill Center", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Image>().fillCenter = (bool)v,
			    (GameObject g) => g.GetComponent<Image>().fillCenter
			),
			new SkinnerPropertyDefinition(
			    "Fill Method", typeof(Image.FillMethod),
			    (GameObject g, object v) => g.GetComponent<Image>().fillMethod = (Image.FillMethod)((int)v),
			    (GameObject g) => g.GetComponent<Image>().fillMethod
			),
			new SkinnerPropertyDefinition(
			    "Fill Origin (Horizontal)", typeof(Image.OriginHorizontal),
			    (GameObject g, object v) => g.GetComponent<Image>().fillOrigin = (int)v,
			    (GameObject g) => g.GetComponent<Image>().fillOrigin
			),
			new SkinnerPropertyDefinition(
			    "Fill Origin (Vertical)", typeof(Image.OriginVertical),
			    (GameObject g, object v) => g.GetComponent<Image>().fillOrigin = (int)v,
			    (GameObject g) => g.GetComponent<Image>().fillOrigin
			),
			new SkinnerPropertyDefinition(
			    "Fill Origin (Radial90)", typeof(Image.Origin90),
			    (GameObject g, object v) => g.GetComponent<Image>().fillOrigin = (int)v,
			    (GameObject g) => g.GetComponent<Image>().fillOrigin
			),
			new SkinnerPropertyDefinition(
			    "Fill Origin (Radial180)", typeof(Image.Origin180),
			    (GameObject g, object v) => g.GetComponent<Image>().fillOrigin = (int)v,
			    (GameObject g) => g.GetComponent<Image>().fillOrigin
			),
			new SkinnerPropertyDefinition(
			    "Fill Origin (Radial360)", typeof(Image.Origin360),
			    (GameObject g, object v) => g.GetComponent<Image>().fillOrigin = (int)v,
			    (GameObject g) => g.GetComponent<Image>().fillOrigin
			),
			new SkinnerPropertyDefinition(
			    "Fill Amount", typeof(float),
			    (GameObject g, object v) => g.GetComponent<Image>().fillAmount = (float)v,
			    (GameObject g) => g.GetComponent<Image>().fillAmount
			),
			new SkinnerPropertyDefinition(
			    "Clockwise", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Image>().fillClockwise = (bool)v,
			    (GameObject g) => g.GetComponent<Image>().fillClockwise
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(Image); }
		}
	}

	/// <summary>
	/// Exposes seven LayoutElement settings. Ignore Layout is a bool; all six sizes are floats, so
	/// their setters need boxed float values such as 100f, not 100.
	/// </summary>
	public class SkinnerDefinitionLayoutElement : SkinnerComponentDefinition
	{
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Ignore Layout", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<LayoutElement>().ignoreLayout = (bool)v,
			    (GameObject g) => g.GetComponent<LayoutElement>().ignoreLayout
			),
			new SkinnerPropertyDefinition(
			    "Min Width", typeof(float),
			    (GameObject g, object v) => g.GetComponent<LayoutElement>().minWidth = (float)v,
			    (GameObject g) => g.GetComponent<LayoutElement>().minWidth
			),
			new SkinnerPropertyDefinition(
			    "Min Height", typeof(float),
			    (GameObject g, object v) => g.GetComponent<LayoutElement>().minHeight = (float)v,
			    (GameObject g) => g.GetComponent<LayoutElement>().minHeight
			),
			new SkinnerPropertyDefinition(
			    "Preferred Width", typeof(float),
			    (GameObject g, object v) => g.GetComponent<LayoutElement>().preferredWidth = (float)v,
			    (GameObject g) => g.GetComponent<LayoutElement>().preferredWidth
			),
			new SkinnerPropertyDefinition(
			    "Preferred Height", typeof(float),
			    (GameObject g, object v) => g.GetComponent<LayoutElement>().preferredHeight = (float)v,
			    (GameObject g) => g.GetComponent<LayoutElement>().preferredHeight
			),
			new SkinnerPropertyDefinition(
			    "Flexible Width", typeof(float),
			    (GameObject g, object v) => g.GetComponent<LayoutElement>().flexibleWidth = (float)v,
			    (GameObject g) => g.GetComponent<LayoutElement>().flexibleWidth
			),
			new SkinnerPropertyDefinition(
			    "Flexible Height", typeof(float),
			    (GameObject g, object v) => g.GetComponent<LayoutElement>().flexibleHeight = (float)v,
			    (GameObject g) => g.GetComponent<LayoutElement>().flexibleHeight
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(LayoutElement); }
		}
	}

	/// <summary>
	/// Exposes fifteen Text settings covering font, sizing, layout, overflow, best fit, color,
	/// material and raycasting.
	/// </summary>
	public class SkinnerDefinitionText : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// Font Size, Min Size and Max Size unbox as int, so a boxed 14 works but a boxed 14f
	    /// throws InvalidCastException. Font Style, Alignment and both overflow modes unbox as int
	    /// and then become their enum. Their getters return the boxed enum, not an int.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Font", typeof(Font),
			    (GameObject g, object v) => g.GetComponent<Text>().font = (Font)v,
			    (GameObject g) => g.GetComponent<Text>().font
			),
			new SkinnerPropertyDefinition(
			    "Font Style", typeof(FontStyle),
			    (GameObject g, object v) => g.GetComponent<Text>().fontStyle = (FontStyle)((int)v),
			    (GameObject g) => g.GetComponent<Text>().fontStyle
			),
			new SkinnerPropertyDefinition(
			    "Font Size", typeof(int),
			    (GameObject g, object v) => g.GetComponent<Text>().fontSize = (int)v,
			    (GameObject g) => g.GetComponent<Text>().fontSize
			),
			new SkinnerPropertyDefinition(
			    "Line Spacing", typeof(float),
			    (GameObject g, object v) => g.GetComponent<Text>().lineSpacing = (float)v,
			    (GameObject g) => g.GetComponent<Text>().lineSpacing
			),
			new SkinnerPropertyDefinition(
			    "Rich Text", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Text>().supportRichText = (bool)v,
			    (GameObject g) => g.GetComponent<Text>().supportRichText
			),
			new SkinnerPropertyDefinition(
			    "Alignment", typeof(TextAnchor),
			    (GameObject g, object v) => g.GetComponent<Text>().alignment = (TextAnchor)((int)v),
			    (GameObject g) => g.GetComponent<Text>().alignment
			),
			new SkinnerPropertyDefinition(
			    "Align By Geometry", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Text>().alignByGeometry = (bool)v,
			    (GameObject g) => g.GetComponent<Text>().alignByGeometry
			),
			new SkinnerPropertyDefinition(
			    "Horizontal Overflow", typeof(HorizontalWrapMode),
			    (GameObject g, object v) => g.GetComponent<Text>().horizontalOverflow = (HorizontalWrapMode)((int)v),
			    (GameObject g) => g.GetComponent<Text>().horizontalOverflow
			),
			new SkinnerPropertyDefinition(
			    "Vertical Overflow", typeof(VerticalWrapMode),
			    (GameObject g, object v) => g.GetComponent<Text>().verticalOverflow = (VerticalWrapMode)((int)v),
			    (GameObject g) => g.GetComponent<Text>().verticalOverflow
			),
			new SkinnerPropertyDefinition(
			    "Best Fit", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Text>().resizeTextForBestFit = (bool)v,
			    (GameObject g) => g.GetComponent<Text>().resizeTextForBestFit
			),
			new SkinnerPropertyDefinition(
			    "Min Size", typeof(int),
			    (GameObject g, object v) => g.GetComponent<Text>().resizeTextMinSize = (int)v,
			    (GameObject g) => g.GetComponent<Text>().resizeTextMinSize
			),
			new SkinnerPropertyDefinition(
			    "Max Size", typeof(int),
			    (GameObject g, object v) => g.GetComponent<Text>().resizeTextMaxSize = (int)v,
			    (GameObject g) => g.GetComponent<Text>().resizeTextMaxSize
			),
			new SkinnerPropertyDefinition(
			    "Font Color", typeof(Color),
			    (GameObject g, object v) => g.GetComponent<Text>().color = (Color)v,
			    (GameObject g) => g.GetComponent<Text>().color
			),
			new SkinnerPropertyDefinition(
			    "Material", typeof(Material),
			    (GameObject g, object v) => g.GetComponent<Text>().material = (Material)v,
			    (GameObject g) => g.GetComponent<Text>().material
			),
			new SkinnerPropertyDefinition(
			    "Raycast Target", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Text>().raycastTarget = (bool)v,
			    (GameObject g) => g.GetComponent<Text>().raycastTarget
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(Text); }
		}
	}

	/// <summary>
	/// Exposes ten Button settings: three Selectable fields set directly, four ColorBlock colors
	/// and three SpriteState sprites.
	/// </summary>
	public class SkinnerDefinitionButton : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// Target Graphic is declared as Image, and its setter casts v to Image, so only an Image
	    /// or null can be stored through it. The getter returns whatever Graphic is currently
	    /// assigned, which may be another Graphic type.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Interactable", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Button>().interactable = (bool)v,
			    (GameObject g) => g.GetComponent<Button>().interactable
			),
			new SkinnerPropertyDefinition(
			    "Transition", typeof(Selectable.Transition),
			    (GameObject g, object v) => g.GetComponent<Button>().transition = (Selectable.Transition)((int)v),
			    (GameObject g) => g.GetComponent<Button>().transition
			),
			new SkinnerPropertyDefinition(
			    "Target Graphic", typeof(Image),
			    (GameObject g, object v) => g.GetComponent<Button>().targetGraphic = (Image)v,
			    (GameObject g) => g.GetComponent<Button>().targetGraphic
			),
			new SkinnerPropertyDefinition(
			    "Normal Color", typeof(Color),
			    (GameObject g, object v) => {
			        // colors returns a ColorBlock struct, so the property hands back a copy.
			        // Assigning a field directly on the property result would not compile, so the
			        // copy is edited here and written back afterwards.
			        var Colors = g.GetComponent<Button>().colors;
			        Colors.normalColor = (Color)v;
			        // Writing the whole block back also stores the other colors just read, so only
			        // the targeted color changes.
			        g.GetComponent<Button>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Button>().colors.normalColor
			),
			new SkinnerPropertyDefinition(
			    "Highlight Color", typeof(Color),
			    (GameObject g, object v) => {
			        var Colors = g.GetComponent<Button>().colors;
			        Colors.highlightedColor = (Color)v;
			        g.GetComponent<Button>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Button>().colors.highlightedColor
			),
			new SkinnerPropertyDefinition(
			    "Pressed Color", typeof(Color),
			    (GameObject g, object v) => {
			        var Colors = g.GetComponent<Button>().colors;
			        Colors.pressedColor = (Color)v;
			        g.GetComponent<Button>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Button>().colors.pressedColor
			),
			new SkinnerPropertyDefinition(
			    "Disabled Color", typeof(Color),
			    (GameObject g, object v) => {
			        var Colors = g.GetComponent<Button>().colors;
			        Colors.disabledColor = (Color)v;
			        g.GetComponent<Button>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Button>().colors.disabledColor
			),
			new SkinnerPropertyDefinition(
			    "Pressed Sprite", typeof(Sprite),
			    (GameObject g, object v) => {
			        // spriteState returns a SpriteState struct, so the same read, edit and
			        // write-back pattern applies. Without the final assignment, the new sprite
			        // would stay in the local copy.
			        var Sprites = g.GetComponent<Button>().spriteState;
			        Sprites.pressedSprite = (Sprite)v;
			        g.GetComponent<Button>().spriteState = Sprites;
			    },
			    (GameObject g) => g.GetComponent<Button>().spriteState.pressedSprite
			),
			new SkinnerPropertyDefinition(
			    "Highlighted Sprite", typeof(Sprite),
			    (GameObject g, object v) => {
			        var Sprites = g.GetComponent<Button>().spriteState;
			        Sprites.highlightedSprite = (Sprite)v;
			        g.GetComponent<Button>().spriteState = Sprites;
			    },
			    (GameObject g) => g.GetComponent<Button>().spriteState.highlightedSprite
			),
			new SkinnerPropertyDefinition(
			    "Disabled Sprite", typeof(Sprite),
			    (GameObject g, object v) => {
			        var Sprites = g.GetComponent<Button>().spriteState;
			        Sprites.disabledSprite = (Sprite)v;
			        g.GetComponent<Button>().spriteState = Sprites;
			    },
			    (GameObject g) => g.GetComponent<Button>().spriteState.disabledSprite
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(Button); }
		}
	}
	
	/// <summary>
	/// Private, yet registered in the public map under ComponentType.SoundComponent, so outside
	/// code reaches it only as the base type. It covers a clip and a volume for each of the
	/// onStart, onClick and onDestroy members.
	/// </summary>
	private class SkinnerDefinitionSoundComponent : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// Clip setters cast v to AudioClip, so null clears a clip. Volume setters unbox as float
	    /// and need a boxed float such as 1f.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "OnStart (Audio)", typeof(AudioClip),
			    (GameObject g, object v) => g.GetComponent<SoundComponent>().onStart.clip = (AudioClip)v,
			    (GameObject g) => g.GetComponent<SoundComponent>().onStart.clip
			),
			new SkinnerPropertyDefinition(
			    "OnClick (Audio)", typeof(AudioClip),
			    (GameObject g, object v) => g.GetComponent<SoundComponent>().onClick.clip = (AudioClip)v,
			    (GameObject g) => g.GetComponent<SoundComponent>().onClick.clip
			),
			new SkinnerPropertyDefinition(
			    "OnDestroy (Audio)", typeof(AudioClip),
			    (GameObject g, object v) => g.GetComponent<SoundComponent>().onDestroy.clip = (AudioClip)v,
			    (GameObject g) => g.GetComponent<SoundComponent>().onDestroy.clip
			),
			new SkinnerPropertyDefinition(
			    "OnStart (Audio Volume)", typeof(float),
			    (GameObject g, object v) => g.GetComponent<SoundComponent>().onStart.volume = (float)v,
			    (GameObject g) => g.GetComponent<SoundComponent>().onStart.volume
			),
			new SkinnerPropertyDefinition(
			    "OnClick (Audio Volume)", typeof(float),
			    (GameObject g, object v) => g.GetComponent<SoundComponent>().onClick.volume = (float)v,
			    (GameObject g) => g.GetComponent<SoundComponent>().onClick.volume
			),
			new SkinnerPropertyDefinition(
			    "OnDestroy (Audio Volume)", typeof(float),
			    (GameObject g, object v) => g.GetComponent<SoundComponent>().onDestroy.volume = (float)v,
			    (GameObject g) => g.GetComponent<SoundComponent>().onDestroy.volume
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(SoundComponent); }
		}
 	}
	
	/// <summary>
	/// Repeats the ten Selectable entries of the Button definition, in the same order and bound to
	/// Toggle, then adds Is On and Toggle Transition. Indexes 0 to 9 therefore name the same
	/// settings in both definitions.
	/// </summary>
	public class SkinnerDefinitionToggle : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// Is On is written through Toggle.isOn, which raises onValueChanged whenever the value
	    /// actually changes. Applying this entry can therefore run the toggle's listeners.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Interactable", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Toggle>().interactable = (bool)v,
			    (GameObject g) => g.GetComponent<Toggle>().interactable
			),
			new SkinnerPropertyDefinition(
			    "Transition", typeof(Selectable.Transition),
			    (GameObject g, object v) => g.GetComponent<Toggle>().transition = (Selectable.Transition)((int)v),
			    (GameObject g) => g.GetComponent<Toggle>().transition
			),
			new SkinnerPropertyDefinition(
			    "Target Graphic", typeof(Image),
			    (GameObject g, object v) => g.GetComponent<Toggle>().targetGraphic = (Image)v,
			    (GameObject g) => g.GetComponent<Toggle>().targetGraphic
			),
			new SkinnerPropertyDefinition(
			    "Normal Color", typeof(Color),
			    (GameObject g, object v) => {
			        // Uses the same ColorBlock copy, edit and write-back as the Button definition.
			        // Dropping the final assignment would leave the toggle's colors unchanged.
			        var Colors = g.GetComponent<Toggle>().colors;
			        Colors.normalColor = (Color)v;
			        g.GetComponent<Toggle>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Toggle>().colors.normalColor
			),
			new SkinnerPropertyDefinition(
			    "Highlight Color", typeof(Color),
			    (GameObject g, object v) => {
			        var Colors = g.GetComponent<Toggle>().colors;
			        Colors.highlightedColor = (Color)v;
			        g.GetComponent<Toggle>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Toggle>().colors.highlightedColor
			),
			new SkinnerPropertyDefinition(
			    "Pressed Color", typeof(Color),
			    (GameObject g, object v) => {
			        var Colors = g.GetComponent<Toggle>().colors;
			        Colors.pressedColor = (Color)v;
			        g.GetComponent<Toggle>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Toggle>().colors.pressedColor
			),
			new SkinnerPropertyDefinition(
			    "Disabled Color", typeof(Color),
			    (GameObject g, object v) => {
			        var Colors = g.GetComponent<Toggle>().colors;
			        Colors.disabledColor = (Color)v;
			        g.GetComponent<Toggle>().colors = Colors;
			    },
			    (GameObject g) => g.GetComponent<Toggle>().colors.disabledColor
			),
			new SkinnerPropertyDefinition(
			    "Pressed Sprite", typeof(Sprite),
			    (GameObject g, object v) => {
			        // SpriteState is a struct too, so the local copy must be assigned back for the
			        // sprite to take effect.
			        var Sprites = g.GetComponent<Toggle>().spriteState;
			        Sprites.pressedSprite = (Sprite)v;
			        g.GetComponent<Toggle>().spriteState = Sprites;
			    },
			    (GameObject g) => g.GetComponent<Toggle>().spriteState.pressedSprite
			),
			new SkinnerPropertyDefinition(
			    "Highlighted Sprite", typeof(Sprite),
			    (GameObject g, object v) => {
			        var Sprites = g.GetComponent<Toggle>().spriteState;
			        Sprites.highlightedSprite = (Sprite)v;
			        g.GetComponent<Toggle>().spriteState = Sprites;
			    },
			    (GameObject g) => g.GetComponent<Toggle>().spriteState.highlightedSprite
			),
			new SkinnerPropertyDefinition(
			    "Disabled Sprite", typeof(Sprite),
			    (GameObject g, object v) => {
			        var Sprites = g.GetComponent<Toggle>().spriteState;
			        Sprites.disabledSprite = (Sprite)v;
			        g.GetComponent<Toggle>().spriteState = Sprites;
			    },
			    (GameObject g) => g.GetComponent<Toggle>().spriteState.disabledSprite
			),
			new SkinnerPropertyDefinition(
			    "Is On", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Toggle>().isOn = (bool)v,
			    (GameObject g) => g.GetComponent<Toggle>().isOn
			),
			new SkinnerPropertyDefinition(
			    "Toggle Transition", typeof(Toggle.ToggleTransition),
			    (GameObject g, object v) => g.GetComponent<Toggle>().toggleTransition = (Toggle.ToggleTransition)((int)v),
			    (GameObject g) => g.GetComponent<Toggle>().toggleTransition
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(Toggle); }
		}
	}
	
	/// <summary>
	/// Outline derives from Shadow in Unity UI. These three entries match the Shadow definition in
	/// name, type and order, bound to Outline.
	/// </summary>
	public class SkinnerDefinitionOutline : SkinnerComponentDefinition
	{
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Effect Color", typeof(Color),
			    (GameObject g, object v) => g.GetComponent<Outline>().effectColor = (Color)v,
			    (GameObject g) => g.GetComponent<Outline>().effectColor
			),
			new SkinnerPropertyDefinition(
			    "Effect Distance", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<Outline>().effectDistance = (Vector2)v,
			    (GameObject g) => g.GetComponent<Outline>().effectDistance
			),
			new SkinnerPropertyDefinition(
			    "Use Graphic Alpha", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Outline>().useGraphicAlpha = (bool)v,
			    (GameObject g) => g.GetComponent<Outline>().useGraphicAlpha
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(Outline); }
		}
	}
	
	/// <summary>
	/// GetComponent&lt;Shadow&gt; also matches an Outline, because Outline is a Shadow subclass. On
	/// an object that carries an Outline, these entries may therefore read and write that Outline
	/// instead of a plain Shadow.
	/// </summary>
	public class SkinnerDefinitionShadow : SkinnerComponentDefinition
	{
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Effect Color", typeof(Color),
			    (GameObject g, object v) => g.GetComponent<Shadow>().effectColor = (Color)v,
			    (GameObject g) => g.GetComponent<Shadow>().effectColor
			),
			new SkinnerPropertyDefinition(
			    "Effect Distance", typeof(Vector2),
			    (GameObject g, object v) => g.GetComponent<Shadow>().effectDistance = (Vector2)v,
			    (GameObject g) => g.GetComponent<Shadow>().effectDistance
			),
			new SkinnerPropertyDefinition(
			    "Use Graphic Alpha", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<Shadow>().useGraphicAlpha = (bool)v,
			    (GameObject g) => g.GetComponent<Shadow>().useGraphicAlpha
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(Shadow); }
		}
	}
	
	/// <summary>
	/// padding is a RectOffset object, so its fields are assigned in place on the component's own
	/// instance. Unlike the ColorBlock entries, no write-back is needed.
	/// </summary>
	public class SkinnerDefinitionHorizontalLayoutGroup : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// The four padding values unbox as int and Spacing as float. Child Alignment unboxes as
	    /// int and converts to TextAnchor, while its getter returns the boxed TextAnchor.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Padding Left", typeof(int),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().padding.left = (int)v,
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().padding.left
			),
			new SkinnerPropertyDefinition(
			    "Padding Right", typeof(int),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().padding.right = (int)v,
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().padding.right
			),
			new SkinnerPropertyDefinition(
			    "Padding Top", typeof(int),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().padding.top = (int)v,
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().padding.top
			),
			new SkinnerPropertyDefinition(
			    "Padding Bottom", typeof(int),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().padding.bottom = (int)v,
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().padding.bottom
			),
			new SkinnerPropertyDefinition(
			    "Spacing", typeof(float),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().spacing = (float)v,
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().spacing
			),
			new SkinnerPropertyDefinition(
			    "Child Alignment", typeof(TextAnchor),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().childAlignment = (TextAnchor)((int)v),
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().childAlignment
			),
			new SkinnerPropertyDefinition(
			    "Child Force Expand Width", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = (bool)v,
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth
			),
			new SkinnerPropertyDefinition(
			    "Child Force Expand Height", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = (bool)v,
			    (GameObject g) => g.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(HorizontalLayoutGroup); }
		}
	}
	
	/// <summary>
	/// Holds the same eight entries as the horizontal group definition, in matching order, bound to
	/// VerticalLayoutGroup. An index therefore names the same setting in both definitions.
	/// </summary>
	public class SkinnerDefinitionVerticalLayoutGroup : SkinnerComponentDefinition
	{
	    /// <summary>
	    /// As in the horizontal group, padding is edited in place on the component's RectOffset,
	    /// and each value must be boxed as the type its setter unboxes.
	    /// </summary>
	    static SkinnerPropertyDefinition[] _Properties = new SkinnerPropertyDefinition[] {
			new SkinnerPropertyDefinition(
			    "Padding Left", typeof(int),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().padding.left = (int)v,
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().padding.left
			),
			new SkinnerPropertyDefinition(
			    "Padding Right", typeof(int),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().padding.right = (int)v,
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().padding.right
			),
			new SkinnerPropertyDefinition(
			    "Padding Top", typeof(int),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().padding.top = (int)v,
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().padding.top
			),
			new SkinnerPropertyDefinition(
			    "Padding Bottom", typeof(int),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().padding.bottom = (int)v,
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().padding.bottom
			),
			new SkinnerPropertyDefinition(
			    "Spacing", typeof(float),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().spacing = (float)v,
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().spacing
			),
			new SkinnerPropertyDefinition(
			    "Child Alignment", typeof(TextAnchor),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().childAlignment = (TextAnchor)((int)v),
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().childAlignment
			),
			new SkinnerPropertyDefinition(
			    "Child Force Expand Width", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().childForceExpandWidth = (bool)v,
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().childForceExpandWidth
			),
			new SkinnerPropertyDefinition(
			    "Child Force Expand Height", typeof(bool),
			    (GameObject g, object v) => g.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = (bool)v,
			    (GameObject g) => g.GetComponent<VerticalLayoutGroup>().childForceExpandHeight
			)
			};
		
		public override SkinnerPropertyDefinition[] componentProps
		{
			get { return _Properties; }
		}
		
		public override Type type
		{
			get { return typeof(VerticalLayoutGroup); }
		}
	}
	
}
