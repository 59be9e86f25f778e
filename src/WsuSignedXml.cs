using System.Security.Cryptography.Xml;
using System.Xml;

namespace WelreNex.EET.Sender
{
    /// <summary>
    /// SignedXml that also finds the element that a reference names by its wsu:Id, the way
    /// WS-Security marks the signed SOAP body.
    /// </summary>
    internal class WsuSignedXml : SignedXml
    {
        public const string WSU_NAMESPACE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        public WsuSignedXml(XmlDocument document) : base(document)
        {
        }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            return base.GetIdElement(document, idValue)
                   ?? document.SelectSingleNode($"//*[@*[local-name()='Id' and namespace-uri()='{WSU_NAMESPACE}']='{idValue}']") as XmlElement;
        }
    }
}
