/*
 * The two credential kinds: a badge, or a username and password.
 */
namespace ToolControlSystem.Enums
{
    public enum AuthenticationCredentialTypes
    {
        Badge,
        UsernamePassword,
    }
}
