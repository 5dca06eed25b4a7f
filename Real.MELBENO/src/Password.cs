/// <summary>
/// Holds a password value together with a type string, both settable.
/// </summary>
public class Password
{
    public string value { get; set; }
    public string type { get; set; }
}
