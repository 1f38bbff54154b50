namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes the possible action when the width or height of the container instance has changed.
    /// </summary>
    public enum ContainerSizeMode
    {
        /// <summary>
        /// None is the default value, so an unset field takes no size action.
        /// </summary>
        None,
        SetParentFormMinimumSize,
        SetParentSize,
        SetThisSize
    }
}
