namespace SMFramework.Entities
{
    /// <summary>
    /// Marks a model stored in the local database. Each model declares its own key.
    /// </summary>
    public interface IEntity
    {
    }
}
