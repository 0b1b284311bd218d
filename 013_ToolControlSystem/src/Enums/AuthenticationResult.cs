/*
 * Results of sign-in and password-change attempts, numbered implicitly from zero, so
 * NotAuthenticated is the enum's default value.
 */
namespace ToolControlSystem.Enums
{
    public enum AuthenticationResult
    {
        NotAuthenticated,
        Authenticated,
        AuthenticatedButNotInSystem,
        NewPasswordCannotMatchOldPassword,
        NewPasswordCannotBeBlank,
        NewPasswordTooShort,
        PasswordChangeRequired,
        Error, //Active Directory authentication Error
  }
}
