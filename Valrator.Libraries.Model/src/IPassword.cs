namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A stored password: the salted hash and its salt, never the password itself.
    /// </summary>
    public interface IPassword
    {
        string PasswordHash { get; set; }

        string PasswordSalt { get; set; }
    }
}
