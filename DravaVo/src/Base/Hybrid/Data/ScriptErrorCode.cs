namespace DravaVo.Base.Hybrid.Data
{
    /// <summary>
    /// Grouped by thousands. 1xxx means a page element was not found, 2xxx a validation error on
    /// input, 3xxx user or password not validated. Values arrive as JSON numbers, so they must
    /// match the scripts.
    /// </summary>
    public enum ScriptErrorCode
    {
        /// <summary>
        /// Could not find a login form on the page
        /// </summary>
        NoLoginForm = 1001,

        /// <summary>
        /// Could not find a user input field
        /// </summary>
        NoUserInput = 1002,

        /// <summary>
        /// Could not find a password input field
        /// </summary>
        NoPasswordInput = 1003,

        /// <summary>
        /// Could not find a login checkbox
        /// </summary>
        NoLoginCheckBox = 1004,

        /// <summary>
        /// Could not find a login button
        /// </summary>
        NoLoginButton = 1005,

        /// <summary>
        /// Could not find a register form link element
        /// </summary>
        NoRegisterFormLink = 1006,

        /// <summary>
        /// Validation error on username
        /// </summary>
        PreUserNotValid = 2001,

        /// <summary>
        /// Validation error on password
        /// </summary>
        PrePasswordNotValid = 2002,

        /// <summary>
        /// Returns that the script could not validate the user
        /// </summary>
        UserNotValid = 3001,

        /// <summary>
        /// Returns that the script could not validate the password
        /// </summary>
        PasswordNotValid = 3002,

        /// <summary>
        /// Returns that there is a combine error with user and password
        /// </summary>
        InvalidCredentials = 3003,

        /// <summary>
        /// Set by ScriptResultConverter when a script result cannot be parsed.
        /// </summary>
        InvalidState = -1
    }
}
