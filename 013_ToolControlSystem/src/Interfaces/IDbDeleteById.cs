/*
 * Deletes by an integer id alone, with no type parameter.
 */
namespace ToolControlSystem.Interfaces
{
    public interface IDbDeleteById
    {
        void Delete(int id);    
    }
}
