namespace Real.MELBENO.Schemas.Generated
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Gender of the the person. The enumeration values used here are &#39;M&#39; for the male gender and &#39;W&#39; for the female gender. These words originate from the GDI-DE part that defines data structures for civil registration and is agnostic of a specific language. 
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.71.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum UserGender
    {
        
        [System.Runtime.Serialization.EnumMember(Value = @"m")]
        M = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"w")]
        W = 1,
    }
}
