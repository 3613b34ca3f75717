/*
 * Date range used to pick operation log files by day.
 */
using System;

namespace NorraTo.Infrastructure.Logs
{
    public class LogFilter
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }
}
