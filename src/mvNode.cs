/*
 * Adds to mvNodeBase a typed Data payload, set by the constructor and settable only by subclasses.
 */
namespace OTLoV
{
    public abstract class mvNode<T> : mvNodeBase
    {
        #region Instance Properties
        public T Data { get; protected set; }
        #endregion

        #region Instance Functionality
        protected mvNode(string Name, T Data, int Level) : base(Name, Level)
        {
            this.Data = Data;
        }
        #endregion
    }
}
