/*
 * Base for objects identified by an id and a home location id; it supplies a log line built from
 * both. The nested FieldUpdate holds a single settable value of any type.
 */
using ToolControlSystem.Interfaces;

namespace ToolControlSystem
{
    public class BaseObjectTarget : ILoggable
    {
        /// <summary>
        /// Holds one value of type T_FIELD, given in the constructor and replaceable through
        /// UpdateValue.
        /// </summary>
        public class FieldUpdate<T_FIELD>
        {
            public FieldUpdate(T_FIELD updateValue)
            {
                UpdateValue = updateValue;
            }

            public T_FIELD UpdateValue { get; set; }
        }

        public int Id { get; }

        /// <summary>
        /// Derived classes may change the home location; Id is fixed at construction.
        /// </summary>
        public int HomeLocationId { get; protected set; }

        public BaseObjectTarget(int id, int homeLocationId)
        {
            Id = id;

            HomeLocationId = homeLocationId;
        }

        public virtual string LogInfo()
        {
            // Example: Id 5 and HomeLocationId 12 give "Id:5; HomeLocationId:12;".
            return string.Format("{0}:{1}; {2}:{3};",
            nameof(Id), Id,
            nameof(HomeLocationId), HomeLocationId
            );
        }
    }
}
