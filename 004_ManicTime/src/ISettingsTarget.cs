/// <summary>Protects the secrets kept in settings.</summary>
public interface ISettingsTarget
{
    string Protect(string password);

    string Unprotect(string password);

    /// <summary>Null when the value cannot be unprotected.</summary>
    string TryUnprotect(string password);
}
