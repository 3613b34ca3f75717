namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Перечисление, определяющее состояние матрицы для администратора. 
    /// </summary>
    public enum AdminMatrixState
    {
        /// <summary>
        /// Состояние выбора устройств для мониторинга от абонента.
        /// </summary>
        SelectingForMonitoring = 1,
        /// <summary>
        /// Состояние выбора основного устройства в группе.
        /// </summary>
        SelectingMain,
        /// <summary>
        /// Состояние подключения абонента с устройством.
        /// </summary>
        IsConnecting,
        /// <summary>
        /// Состояние по умолчанию.
        /// </summary>
        Default,
    }
}
