using System.Data.Common;

namespace Database.Getters
{
    /// <summary>
    /// One part of a composed SELECT: its own select list, the join that ties it to its parent,
    /// and the joins of its own children.
    /// </summary>
    public interface IQueryBuilder
    {
        string Alias { get; }
        string JoinToParent { get; }
        string Selects { get; }
        string Joins { get; }

        void RefreshDbConnection(DbConnection newConnection);
    }
}
