namespace PrisaZo.Scenes
{
    /// <summary>
    /// A parent node that reports whether it is active.
    /// </summary>
    public interface IParentNode
    {
        bool IsActive { get; }
    }
}
