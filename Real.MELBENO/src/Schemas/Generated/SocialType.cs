namespace Real.MELBENO.Schemas.Generated
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Social network types.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.71.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum SocialType
    {
        
        [System.Runtime.Serialization.EnumMember(Value = @"facebook")]
        Facebook = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"apple")]
        Apple = 1,
    }
}
