namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Делегат для события при изменении состояния чекбокса VM абонента оператора
    /// </summary>
    public delegate void IntercomAbonentCheckedChange(IntercomAbonentView view);
}
