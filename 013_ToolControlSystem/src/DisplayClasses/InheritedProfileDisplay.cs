/*
 * Pairs an inherited item with the grantor it came from, each as a NameId, plus whether the
 * grantor is a group; ToString renders "inherited (grantor)".
 */
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.DisplayClasses
{
    public class InheritedProfileDisplay
    {
        public InheritedProfileDisplay(int inheritedId, string inheritedName, int grantorId, string grantorName, bool grantorIsGroup)
        {
            Inherited = new NameId(inheritedId, inheritedName);
            Grantor = new NameId(grantorId, grantorName);
            GrantorIsGroup = grantorIsGroup;
        }

        public NameId Inherited { get; }
        public NameId Grantor { get; }

        public bool GrantorIsGroup { get; }

        public override string ToString()
        {
            return Inherited.DisplayName + " (" + Grantor.DisplayName + ")";
        }
    }
}
