/*
 * An XML-serializable root element that holds a list of X509Certificate child elements, each a
 * string. SaveToConfigFile fills it with two Base64 DER certificates before it is written to a
 * file.
 */
using System.Xml.Serialization;

namespace CryptoStream
{
    [XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class destinations
    {

        private string[] x509CertificateField;

        [System.Xml.Serialization.XmlElementAttribute("X509Certificate")]
        public string[] X509Certificate
        {
            get
            {
                return this.x509CertificateField;
            }
            set
            {
                this.x509CertificateField = value;
            }
        }
    }
}
