using Newtonsoft.Json;
using Refit;

namespace Real.MELBENO.Schemas
{
    /// <summary>
    /// Form body of the password grant.
    /// </summary>
    public class RossoLoginRequest
    {
        [AliasAs("grant_type")]
        public string GrantType { get; set; }

        [AliasAs("scope")]
        public string Scope { get; set; }

        [AliasAs("client_id")]
        public string ClientId { get; set; }

        [AliasAs("client_secret")]
        public string ClientSecret { get; set; }

        [AliasAs("username")]
        public string Username { get; set; }

        [AliasAs("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// Form body of the refresh grant; the client authenticates with Basic auth.
    /// </summary>
    public class RossoRefreshTokenRequest
    {
        [AliasAs("grant_type")]
        public string GrantType { get; set; }

        [AliasAs("refresh_token")]
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// Form body of the sign-up; gender is "m", "w" or " ".
    /// </summary>
    public class RossoRegisterRequestBody
    {
        public RossoRegisterRequestBody(string email, string password, bool acceptedTerms, string firstName, string lastName, string gender)
        {
            Email = email;
            Password = password;
            AcceptedTerms = acceptedTerms;
            FirstName = firstName;
            LastName = lastName;
            Gender = gender;
        }

        [AliasAs("email")]
        public string Email { get; }

        [AliasAs("password")]
        public string Password { get; }

        [AliasAs("acceptedTerms")]
        public bool AcceptedTerms { get; }

        [AliasAs("firstName")]
        public string FirstName { get; }

        [AliasAs("lastName")]
        public string LastName { get; }

        [AliasAs("gender")]
        public string Gender { get; }
    }

    /// <summary>
    /// Answer of the sign-up: Response "OK", or a logical error in Errors.
    /// </summary>
    public class RossoRegisterResponseBody
    {
        [JsonProperty("response")]
        public string Response { get; set; }

        [JsonProperty("errors")]
        public RossoRegisterErrors Errors { get; set; }
    }

    public class RossoRegisterErrors
    {
        [JsonProperty("registerEmail")]
        public RossoRegisterError RegisterEmail { get; set; }
    }

    public class RossoRegisterError
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Answer of the password recovery; any object means the mail is on its way.
    /// </summary>
    public class RossoRecoveryResponseBody
    {
    }
}
