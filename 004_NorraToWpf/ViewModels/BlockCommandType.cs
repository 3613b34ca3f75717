namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// With no explicit values, Lock is 0 and the default value.
    /// </summary>
    public enum BlockCommandType
    {
        /// <summary>
        /// Заблокировать.
        /// </summary>
        Lock,
        /// <summary>
        /// Разблокировать.
        /// </summary>
        Unlock
    }
}
