namespace Real.MELBENO.Schemas.Generated
{
    #pragma warning disable // Disable all warnings

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.71.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Gender
    {
        
        [System.Runtime.Serialization.EnumMember(Value = @"m")]
        M = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"w")]
        W = 1,
    }
}
