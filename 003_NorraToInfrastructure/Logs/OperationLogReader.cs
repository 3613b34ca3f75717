using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorraTo.Infrastructure.Logs
{
    /// <summary>
    /// Оболочка обертки данных в строке
    /// </summary>
    /// <typeparam name="T">Тип данных в обертке</typeparam>
    public class JsonLogItem<T>
    {
        /// <summary>
        /// Тип описания значения
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public string ItemType { get; set; }

        /// <summary>
        /// Описываемое значение
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "value")]
        public T ItemValue { get; set; }

        /// <summary>
        /// Если обертка не содержит описание данных и само значение, то обертка пустая
        /// </summary>
        public bool IsEmpty { get { return ItemType==null && ItemValue==null; } }
    }


    /// <summary>
    /// Чтение данных из журнала по операциям
    /// </summary>
    public class OperationLogReader
    {
        /// <summary>
        /// Запись журнала по операции
        /// </summary>
        public class LogItem
        {
            /// <summary>
            /// Дата и время записи
            /// </summary>
            public DateTime Date { get; set; }

            /// <summary>
            /// Логин пользователя
            /// </summary>
            public string UserName { get; set; }

            /// <summary>
            /// Название операции
            /// </summary>
            public string OperationName { get; set; }

            /// <summary>
            /// Описание операции
            /// </summary>
            public string Description { get; set; }
        }

        /// <summary>
        /// This is the most files ReadAsync reads at once. With 60 files and 25, they are read in
        /// batches of 25, 25 and 10. A value of zero or less makes each file wait alone.
        /// </summary>
        public int FileReadCountAsync { get; set; }

        public OperationLogReader()
        {
            this.FileReadCountAsync = 25;
        }


        /// <summary>
        /// Чтение журнала по операциям
        /// </summary>
        /// <param name="path_to_log">Путь к локальному каталогу журнала</param>
        /// <param name="filter">Параметры фильтрации</param>
        /// <returns>Список зариси журналов</returns>
        public List<LogItem> Read(string path_to_log, LogFilter filter)
        {
            // Files are read one after another in directory enumeration order, and entries are not
            // sorted by date.
            List<string> log_files = GetLogFiles(path_to_log, filter);
            List<LogItem> items = new List<LogItem>();
            foreach (var file in log_files)
            {
                items.AddRange(ReadLogFile(file));
            }
            return items;
        }

        /// <summary>
        /// Асинхронное чтение журнала по операциям
        /// </summary>
        /// <param name="path_to_log">Путь к локальному каталогу журнала</param>
        /// <param name="filter">Параметры фильтрации</param>
        public Task<List<LogItem>> ReadAsync(string path_to_log, LogFilter filter)
        {
            // The batch waits block a pool thread inside this task rather than the caller.
            return Task.Run(() =>
            {
                List<string> log_files = GetLogFiles(path_to_log, filter);
                List<LogItem> items = new List<LogItem>();
                var task_list = new List<Task<List<LogItem>>>();
                foreach (var file in log_files)
                {
                    task_list.Add(ReadLogFileAsync(file));
                    if (task_list.Count >= FileReadCountAsync)
                    {
                        Task.WaitAll(task_list.ToArray());
                        foreach (var t in task_list)
                        {
                            items.AddRange(t.Result);
                        }
                        task_list.Clear();
                    }
                }
                // This reads the last, partial batch. An empty list returns at once.
                Task.WaitAll(task_list.ToArray());
                foreach (var t in task_list)
                {
                    items.AddRange(t.Result);
                }
                task_list.Clear();
                return items;
            });
        }

        /// <summary>
        /// Чтение файла журнала
        /// </summary>
        /// <param name="file_path">Путь к файлу журнала</param>
        /// <returns>Список записей из журнала</returns>
        private List<LogItem> ReadLogFile(string file_path)
        {
            List<LogItem> items = new List<LogItem>();
            // Any I/O error ends reading this file without a trace. The lines read before the
            // error are still returned.
            try
            {
                // ReadWrite sharing lets a file be read while its writer still holds it open.
                using (FileStream file = new FileStream(file_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader stream = new StreamReader(file))
                    {
                        while (!stream.EndOfStream)
                        {
                            // A line is date@user@operation[@description]. The split stops at 4
                            // parts, so an '@' inside the description survives: "d@u@op@a@b" gives
                            // the description "a@b". Lines with fewer than three parts are
                            // skipped.
                            var props = stream.ReadLine().Split(new char[] { '@' }, 4);
                            if (props.Length >= 3)
                            {
                                LogItem item = new LogItem();
                                string datetime = props[0].Trim(); // дата записи
                                DateTime date = DateTime.Today;
                                // The date is parsed with the current culture. On failure Date
                                // stays default(DateTime), not today.
                                if (DateTime.TryParse(datetime, out date))
                                {
                                    item.Date = date;
                                }
                                item.UserName = props[1].Trim(); // логин пользователя
                                item.OperationName = props[2].Trim(); // название операции
                                // Three-part lines leave Description null.
                                if (props.Length == 4)
                                {
                                    item.Description = props[3].Trim(); // описание операции
                                }
                                items.Add(item);
                            }
                        }
                    }
                }
            }
            catch
            {
                // отбрасываем ошибки при чтении журнала по операциям
            }
            return items;
        }

        /// <summary>
        /// Чтение файла журнала асинхронно
        /// </summary>
        /// <param name="file_path">Путь к файлу журнала</param>
        /// <returns>Список записей из журнала</returns>
        private Task<List<LogItem>> ReadLogFileAsync(string file_path)
        {
            return Task.Run(() =>
            {
                return ReadLogFile(file_path);
            });
        }

        /// <summary>
        /// Список файлов журнала с учетом параметров фильтра
        /// </summary>
        /// <param name="path">Путь к каталогу журнала</param>
        /// <param name="filter">Параметры фильтрации</param>
        /// <returns>Список файлов</returns>
        private List<string> GetLogFiles(string path, LogFilter filter)
        {
            string pref = "operation_log-";
            List<string> result = new List<string>();

            // A missing or empty path yields no files rather than an error.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return result;
            }

            string postf = ".log";
            foreach (var file in Directory.EnumerateFiles(path, string.Format("*{0}", postf)))
            {
                string file_name = Path.GetFileName(file);
                // A name needs 14 characters of prefix plus 10 of date, so at least 24 characters.
                // The 10 characters after position 14 must parse as a date, or the file is
                // skipped.
                if (file_name.Length < pref.Length + 10)
                {
                    continue;
                }
                string day_file = file_name.Substring(pref.Length, 10);
                DateTime file_date = DateTime.Today;
                if (DateTime.TryParse(day_file, out file_date))
                {
                    // From and To are compared by day and both ends are inclusive. filter must not
                    // be null.
                    if (file_date < filter.From.Date)
                    {
                        continue;
                    }
                    if (file_date > filter.To.Date)
                    {
                        continue;
                    }
                    result.Add(file);
                }
            }
            return result;
        }
    }
}
