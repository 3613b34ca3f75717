/*
 * Process-wide settings held in static properties, so any code can read or change them at any
 * time. The two selection timeouts default to 30 seconds and 5 minutes, and the matrix scroll
 * speed defaults to 5. The string and int values stay null or 0 until code assigns them.
 */
using System;

namespace NorraTo.Wpf
{
    public static class SystemSettings
    {
        public static string AppName { get; set; }
        public static string AppVersion { get; set; }
        public static int MaxColCountMatrix { get; set; }
        public static int MaxRowCountMatrix { get; set; }
        public static int MaxItemCountMatrix { get; set; }
        public static int MaxColCountMonitoring { get; set; }
        public static int MaxRowCountMonitoring { get; set; }
        public static int MaxItemCountMonitoring { get; set; }
        public static int MinColCountMonitoring { get; set; }
        public static string WorkstationId { get; set; }
        public static TimeSpan SelectionTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public static TimeSpan ConnectedSelectionTimeout { get; set; } = TimeSpan.FromMinutes(5);
        public static double OperatorMatrixScrollSpeed { get; set; } = 5;
    }
}
