namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Перечисление, определяющее состояние матрицы для оператора. 
    /// </summary>
    public enum OperatorMatrixState
    {
        /// <summary>
        /// Состояние выбора устройств для мониторинга от абонента.
        /// </summary>
        SelectingForMonitoring = 1,
        /// <summary>
        /// Состояние создания конференции.
        /// </summary>
        CreatingConference,
        /// <summary>
        /// Состояние выбора основного устройства в группе.
        /// </summary>
        SelectingMain,
        /// <summary>
        /// Состояние создания группы.
        /// </summary>
        CreatingGroup,
        /// <summary>
        /// Состояние по умолчанию.
        /// </summary>
        Default,
    }
}
