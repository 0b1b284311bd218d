namespace ToolControlGUI
{
    /// <summary>
    /// Where a main editor takes the permissions it hands to its child editors from.
    /// </summary>
    public enum PrincipalPermissions
    {
        /// <summary>The current employee's combined permissions at the selection's location.</summary>
        LocationPermissions = 0,

        /// <summary>Every permission is granted, whoever is logged in.</summary>
        AlwaysHavePermissions
    }
}
