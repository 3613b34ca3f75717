/*
 * A plain settings shape whose count limits match the SystemSettings names, but it holds the two
 * timeouts and the scroll speed as text, where SystemSettings holds a TimeSpan and a double.
 */
namespace NorraTo.Wpf
{
    public class UISettings
    {
        public string AppName { get; set; }
        public int MaxColCountMatrix { get; set; }
        public int MaxRowCountMatrix { get; set; }
        public int MaxItemCountMatrix { get; set; }
        public int MaxColCountMonitoring { get; set; }
        public int MaxRowCountMonitoring { get; set; }
        public int MaxItemCountMonitoring { get; set; }
        public int MinColCountMonitoring { get; set; }
        /// <summary>
        /// These three values are text here, so they must be parsed before they can fill the
        /// TimeSpan and double properties of SystemSettings.
        /// </summary>
        public string SelectionTimeout { get; set; }
        public string ConnectedSelectionTimeout { get; set; }
        public string OperatorMatrixScrollSpeed { get; set; }
    }
}
