namespace ZalteLin.StandardLib.Interfaces
{
    /// <summary>
    /// Let you display a object type by its title
    /// </summary>
    public interface IDisplayable
    {
        /// <summary>
        /// Read-only, so implementers supply the text and callers cannot set it.
        /// </summary>
        string Title { get; }
    }

}
