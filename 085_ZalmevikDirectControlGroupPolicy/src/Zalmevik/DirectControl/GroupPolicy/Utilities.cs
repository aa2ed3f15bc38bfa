/*
 * Holds enums and constant strings and integers that name the elements, attributes and special
 * values of the zalmevikgp policy schema, so that parsing and writing code share one spelling per
 * name. Each struct carries only const members, so it is used through its type name and never
 * needs an instance. Because const values are copied into the code that uses them, changing a
 * value means rebuilding everything that refers to it.
 */
namespace Zalmevik.DirectControl.GroupPolicy
{
	/// <summary>
	/// Members number from 0 in declaration order, so CSharp is 0 and VB is 1; reordering them
	/// changes any value stored as an integer.
	/// </summary>
	internal enum DotNetLanguage
	{
		CSharp,
		VB
	}

	/// <summary>
	/// Single is 0, Prefix 1 and Explicit 2, so an unset field of this type reads as Single. It
	/// sits alongside the LISTTYPE and PREFIX attribute names below.
	/// </summary>
	internal enum ListBoxType
	{
		Single,
		Prefix,
		Explicit
	}

	/// <summary>
	/// TopDown is 0 and is therefore the value of an unset field; LeftRight is 1.
	/// </summary>
	internal enum RadioGroupType
	{
		TopDown,
		LeftRight
	}

	/// <summary>
	/// String is 0, DWord 1 and ExpandString 2, so an unset field defaults to String.
	/// </summary>
	internal enum RegistryValueType
	{
		String,
		DWord,
		ExpandString
	}

	/// <summary>
	/// All values are lowercase. Several come in plain and id-suffixed pairs, such as TITLE and
	/// TITLEID or TEXT and TEXTID, and each member of a pair is a separate attribute name.
	/// </summary>
	internal struct SchemaAttribute
	{
		public const string KEYNAME = "keyname";
		public const string KEYNAMEID = "keynameid";
		public const string VALUENAME = "valuename";
		public const string TITLE = "title";
		public const string TITLEID = "titleid";
		public const string TYPE = "type";
		public const string VALUETYPE = "valuetype";
		public const string LANGUAGE = "language";
		public const string SCRIPT = "script";
		public const string ASSEMBLY = "assembly";
		public const string PLUGINID = "pluginid";
		public const string FORCESHOW = "forceshow";
		public const string VALUE = "value";
		public const string DELETE = "delete";
		public const string TEXT = "text";
		public const string TEXTID = "textid";
		public const string DEFAULT = "default";
		public const string NAME = "name";
		public const string EDITABLE = "editable";
		public const string SORT = "sort";
		public const string READONLY = "readonly";
		public const string CHARCASING = "charcasing";
		public const string PASSWORDCHAR = "passwordchar";
		public const string MAXLENGTH = "maxlength";
		public const string HEADER = "header";
		public const string VALUEID = "valueid";
		public const string MAX = "max";
		public const string MIN = "min";
		public const string SPIN = "spin";
		public const string DECIMALPLACES = "decimalplaces";
		public const string LISTTYPE = "listtype";
		public const string SEPARATOR = "separator";
		public const string PREFIX = "prefix";
		public const string VALUEON = "valueon";
		public const string VALUEOFF = "valueoff";
		public const string REQUIRED = "required";
		public const string ID = "id";
		public const string CHECKED = "checked";
		public const string SELECTED = "selected";
		public const string ADDITIVE = "additive";
		/// <summary>
		/// The member names end in VALUE1 and VALUE2, but the strings are value1 and value2, so
		/// search schema files by the string rather than by the member name.
		/// </summary>
		public const string DEFAULT_VALUE1 = "value1";
		public const string DEFAULT_VALUE2 = "value2";
		public const string ENCRYPTED = "encrypted";
		public const string KEYVALUESEPARATOR = "keyvalueseparator";
		public const string DISPLAYID = "displayid";
		public const string COLUMNS = "columns";
		public const string ROWS = "rows";
		public const string FLOWTYPE = "flowtype";
		public const string WIDTH = "width";
	}

	/// <summary>
	/// VALUEON, VALUEOFF, SCRIPT and TEXT repeat strings also found in SchemaAttribute, so the
	/// struct a name is taken from, not the string itself, shows whether an element or an attribute
	/// is meant.
	/// </summary>
	internal struct SchemaElement
	{
		public const string ZALMEVIKGP = "zalmevikgp";
		public const string CLASS = "class";
		public const string CATEGORY = "category";
		public const string POLICY = "policy";
		public const string SCRIPT = "script";
		public const string DOTNETSCRIPT = "dotnetscript";
		public const string REFERENCE = "reference";
		public const string VALUEON = "valueon";
		public const string VALUEOFF = "valueoff";
		public const string CODE = "code";
		public const string PAGE = "page";
		public const string EXPLAINPAGE = "explainpage";
		public const string DIALOG = "dialog";
		public const string EDITTEXT = "edittext";
		public const string NUMERIC = "numeric";
		public const string DROPDOWNLIST = "dropdownlist";
		public const string LISTBOX = "listbox";
		public const string CHECKBOX = "checkbox";
		public const string GROUPBOX = "groupbox";
		public const string RADIOGROUP = "radiogroup";
		public const string TEXT = "text";
		public const string TEXTEDITOR = "texteditor";
		public const string MENU = "menu";
		public const string INSERT = "insert";
		public const string SUBMENU = "submenu";
		public const string BUTTON = "button";
		public const string RADIOBUTTON = "radiobutton";
		public const string LISTITEM = "listitem";
		public const string COLUMN = "column";
		public const string ACTIONVALUE = "actionvalue";
		public const string VALIDATION = "validation";
		public const string PARAM = "param";
		public const string PARAMVAL = "paramval";
		public const string PARAMID = "paramid";
		public const string METHOD = "method";
		public const string DATAPROCESS = "dataprocess";
		public const string STRING = "string";
		public const string PARAMETERS = "parameters";
		public const string SUPPPORTED = "supported";
		public const string DEFAULTITEM = "defaultitem";
		public const string ENABLED = "enabled";
		public const string VISIBLE = "visible";
		/// <summary>
		/// Six names for combining conditions (and, or) and comparing values (equals, notequals,
		/// contains, notcontains).
		/// </summary>
		public const string AND = "and";
		public const string OR = "or";
		public const string EQUALS = "equals";
		public const string NOTEQUALS = "notequals";
		public const string CONTAINS = "contains";
		public const string NOTCONTAINS = "notcontains";
		public const string TABLELAYOUT = "tablelayout";
	}

	internal struct SchemaValue
	{
		/// <summary>
		/// ON and OFF are the integers 1 and 0, which fit a DWord value. NULL is the four-letter
		/// text null, not a C# null reference, so it can be written and compared as an ordinary
		/// string.
		/// </summary>
		public const int ON = 1;
		public const int OFF = 0;
		public const string NULL = "null";
	}
}
