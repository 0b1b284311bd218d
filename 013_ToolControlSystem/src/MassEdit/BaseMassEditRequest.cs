using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolControlSystem.MassEdit
{
    /// <summary>
    /// A change to be applied to every one of EditTargets.
    /// </summary>
    public class BaseMassEditRequest<T> : IMassEditRequest where T : BaseObjectTarget
    {
        public List<T> EditTargets { get; }

        List<BaseObjectTarget> IMassEditRequest.EditTargets => EditTargets.Cast<BaseObjectTarget>().ToList();

        public BaseMassEditRequest(List<T> editTargets)
        {
            EditTargets = editTargets ?? new List<T>();
        }

        public virtual string LogInfo()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append($"{nameof(EditTargets)}: {EditTargets.Count}; ");
            foreach (var target in EditTargets)
            {
                builder.Append(target?.LogInfo());
            }
            return builder.ToString();
        }
    }
}
