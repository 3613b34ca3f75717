namespace NorraTo.Wpf.ViewModels.Operator.OperatorMonitoring
{
    /// <summary>
    /// Перечисление, определяющее текущий режим работы панели мониторинга оператора.
    /// </summary>
    public enum MonitoringPanelModeValue
    {
        /// <summary>
        /// Default is 0, so an unset mode reads as Default.
        /// </summary>
        Default,
        Details
    }
}
