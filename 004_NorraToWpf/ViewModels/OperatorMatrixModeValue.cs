namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Перечисление, определяющее текущий режим работы матрицы оператора.
    /// </summary>
    public enum OperatorMatrixModeValue
    {
        /// <summary>
        /// Соединение корреспондентов.
        /// </summary>
        ConnectMode = 1,
        /// <summary>
        /// Конфигурирование матрицы.
        /// </summary>
        ConfigMode
    }
}
