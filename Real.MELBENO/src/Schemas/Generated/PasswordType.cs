namespace Real.MELBENO.Schemas.Generated
{
    #pragma warning disable // Disable all warnings

    /// <summary>
    /// The type of the password hash value. Currently this format is required, anything else might be needlessly ignored. If not defined, plain type is assumed and the value of this password attribute will be hashed according to system configuration.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.71.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum PasswordType
    {
        
        [System.Runtime.Serialization.EnumMember(Value = @"password-bcrypt")]
        PasswordBcrypt = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"plain")]
        Plain = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"password-hmac-sha1")]
        PasswordHmacSha1 = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"password-jalberen")]
        PasswordJalberen = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"password-md5")]
        PasswordMd5 = 4,
    }
}
