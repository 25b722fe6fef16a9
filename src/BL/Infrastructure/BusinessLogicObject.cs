namespace Encore.BL.Infrastructure
{
    /// <summary>
    /// Base of the business objects that work on one data container.
    /// </summary>
    public abstract class BusinessLogicObject<T>
    {
        public T Data { get; set; }
    }
}
