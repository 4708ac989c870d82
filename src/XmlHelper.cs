/*
 * Searches element lists recursively, depth-first and in document order, for the first element
 * whose named attribute equals the required value exactly.
 */
using System.Linq;
using System.Xml;

/// <summary>
/// Helpers for namespace-insensitive xml searches.
/// </summary>
public static class XmlHelper
{
    public static XmlElement FindNodeWithAttributeValueIn(XmlNodeList nodes, string key, string reqVal)
    {
        var elements = nodes.OfType<XmlElement>();
        foreach (var element in elements)
        {
            // Each parent is tested before its descendants; null is returned only after every
            // subtree has been searched without a match.
            if (element.HasAttribute(key) && element.GetAttribute(key) == reqVal)
            {
                return element;
            }
            if (element.HasChildNodes)
            {
                var found = FindNodeWithAttributeValueIn(element.ChildNodes, key, reqVal);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }
}
