namespace Microsoft.Manifest
{


using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum manifestversion {
        
        [System.Xml.Serialization.XmlEnumAttribute("1.0")]
        Item10,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum flags {
        
        CONTROL,
        
        HIDDEN,
        
        RESTRICTED,
        
        HASDISKIMAGE,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum hashalg {
        
        SHA1,
        
        SHA,
        
        MD5,
        
        MD4,
        
        MD2,
    }
}
