using System;
using System.Xml;
using utils;

/// <summary>
/// A cursor on an XML element for the Load(xmlNode) readers. A key is an attribute of the element
/// (or, failing that, the text of a child element of that name); a missing child gives an invalid
/// node, on which every getter returns its default, so chains such as
/// <c>node.GetChild("time").GetInt("value")</c> never fail. FirstChild and Next walk the child
/// elements:
/// <code>
/// var child = node.GetChild("quests").FirstChild;
/// while (child.IsValid) { ...; child.Next(); }
/// </code>
/// </summary>
public class xmlNode
{
    private XmlNode _node;

    /// <summary>
    /// Wraps an element; a whole document stands for its root element, and null gives an invalid
    /// node.
    /// </summary>
    public xmlNode(XmlNode node)
    {
        XmlDocument document = node as XmlDocument;
        _node = document != null ? document.DocumentElement : node;
    }

    /// <summary>
    /// False when the element this node was asked for does not exist, or Next went past the last
    /// sibling.
    /// </summary>
    public bool IsValid
    {
        get { return _node != null; }
    }

    /// <summary>
    /// The first child element (text and comments are skipped), invalid when there is none.
    /// </summary>
    public xmlNode FirstChild
    {
        get { return new xmlNode(_node == null ? null : SkipToElement(_node.FirstChild)); }
    }

    /// <summary>
    /// Moves this node to its next sibling element; it becomes invalid after the last one.
    /// </summary>
    public void Next()
    {
        if (_node != null)
            _node = SkipToElement(_node.NextSibling);
    }

    /// <summary>
    /// The first child element named name, or an invalid node.
    /// </summary>
    public xmlNode GetChild(string name)
    {
        return new xmlNode(FindChild(name));
    }

    /// <summary>
    /// The attribute key, or the text of the child element key, or def when there is neither.
    /// </summary>
    public string GetKey(string key, string def = "")
    {
        XmlElement element = _node as XmlElement;
        if (element == null || key == null)
            return def;

        XmlAttribute attribute = element.Attributes[key];
        if (attribute != null)
            return attribute.Value;

        XmlNode child = FindChild(key);
        return child != null ? child.InnerText : def;
    }

    /// <summary>
    /// The key as a whole number ("12"; "2.7" gives 2), or def when it is missing or not a
    /// number.
    /// </summary>
    public int GetInt(string key, int def = 0)
    {
        int value;
        return TextValue.TryParseInt(GetKey(key, null), out value) ? value : def;
    }

    /// <summary>
    /// The key as a flag: "true"/"false" in any case, or a number where anything but zero is
    /// true.
    /// </summary>
    public bool GetBool(string key, bool def)
    {
        bool value;
        return TextValue.TryParseBool(GetKey(key, null), out value) ? value : def;
    }

    /// <summary>
    /// The key as an enum member, by name (any letter case) or number; def when it is missing or
    /// unknown.
    /// </summary>
    public T GetEnum<T>(string key, T def) where T : struct, Enum
    {
        T value;
        return TextValue.TryParseEnum(GetKey(key, null), out value) ? value : def;
    }

    private XmlNode FindChild(string name)
    {
        if (_node == null || name == null)
            return null;

        XmlNode child = SkipToElement(_node.FirstChild);
        while (child != null && child.Name != name)
            child = SkipToElement(child.NextSibling);
        return child;
    }

    /// <summary>
    /// The node itself when it is an element, else the first element among its next siblings.
    /// </summary>
    private static XmlNode SkipToElement(XmlNode node)
    {
        while (node != null && node.NodeType != XmlNodeType.Element)
            node = node.NextSibling;
        return node;
    }
}
