/*
 * Checks that FindNodeWithAttributeValueIn searches nested elements in document order, so the c
 * inside b wins, and that no match gives null.
 */
using System.Xml;
using Xunit;

public class XmlHelperTests
{
    [Fact]
    public void FindNodeWithAttributeValueInFindsTheFirstMatchInDocumentOrderOrNull()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<a><b><c key=\"v\" n=\"1\"/></b><c key=\"v\" n=\"2\"/></a>");

        Assert.Equal("1", XmlHelper.FindNodeWithAttributeValueIn(doc.ChildNodes, "key", "v").GetAttribute("n"));
        Assert.Null(XmlHelper.FindNodeWithAttributeValueIn(doc.ChildNodes, "key", "w"));
    }
}
