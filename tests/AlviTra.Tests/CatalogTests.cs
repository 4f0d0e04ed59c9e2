using System.Xml;
using JalveNor;
using Xunit;

namespace AlviTra.Tests
{
    public class CatalogTests : TestHome
    {
        private static XmlNode Element(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void FileEntryWithUnknownDestIsRejected()
        {
            CFileInfo info = new CFileInfo();
            Assert.False(info.LoadFromXml(Element("<File Source=\"a.txt\" Dest=\"Nowhere\"/>"), EPlatform.P3D5, false, "", 0, 0));
            Assert.Equal("Invalid destination folder in field 'Dest'", info.ErrorMsg);
        }
    }
}
