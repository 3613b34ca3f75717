/*
 * Reads connection log records for a time window, optionally narrowed to selected abonents, and
 * fills two bound lists: single connection events and one summary row per connection id. The same
 * lists can be exported to an Excel file through MediatR. Audio log files created within the same
 * window in the two configured server folders can be copied into a chosen folder while a progress
 * window runs. The lists change only when ApplyFilter runs, so export uses whatever the last
 * filter produced.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Reports.Commands;
using NorraTo.Domain.Models;
using NorraTo.Infrastructure.Logs;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.MessageBox;

namespace NorraTo.Wpf.ViewModels
{
    public class LogVM : ViewModelBase
    {
        private readonly ILogger<LogVM> _logger;
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ViewModelFactory _vmFactory;

        public ICommand ApplyFilterCommand { get; set; }
        public ICommand SelectAbonentsCommand { get; set; }
        public ICommand ReportCommand { get; set; }
        public ICommand DownloadAudioLogsCommand { get; set; }
        public ObservableCollection<IConnectionLogItem> ConnectionLogs { get; set; }
        public ObservableCollection<IConnectionLogStatItem> ConnectionStatLogs { get; set; }

        private DateTime _filterFrom;
        public DateTime FilterFrom
        {
            get => _filterFrom;
            set
            {
                if (_filterFrom == value)
                    return;

                _filterFrom = value;
                OnPropertyChanged(nameof(FilterFrom));
            }
        }

        private DateTime _filterTo;
        public DateTime FilterTo
        {
            get => _filterTo;
            set
            {
                if (_filterTo == value)
                    return;

                _filterTo = value;
                OnPropertyChanged(nameof(FilterTo));
            }
        }

        /// <summary>
        /// The value must not be null because its Ids are joined at once. For example, ids "12" and
        /// "15" give the display text "12; 15".
        /// </summary>
        private List<Abonent> _filterAbonents;
        public List<Abonent> FilterAbonents
        {
            get => _filterAbonents;
            set
            {
                _filterAbonents = value;
                AbonentsFilterView = string.Join("; ", _filterAbonents.Select(x => x.Id));
            }
        }

        public LogVM(IMediator mediatr, DomainStore store, ILogger<LogVM> logger, ViewModelFactory vmFactory)
        {
            _logger = logger;
            _mediatr = mediatr;
            _store = store;
            _vmFactory = vmFactory;

            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            SelectAbonentsCommand = new DelegateCommand(SelectAbonents);
            ReportCommand = new DelegateCommand(Report);
            DownloadAudioLogsCommand = new DelegateCommand(DownloadAudioLogs);
            ConnectionLogs = new ObservableCollection<IConnectionLogItem>();
            ConnectionStatLogs = new ObservableCollection<IConnectionLogStatItem>();
            // By default the window runs from midnight today to the moment the view model is
            // created.
            FilterFrom = DateTime.Today;
            FilterTo = DateTime.Now;
            FilterAbonents = new List<Abonent>();
        }

        private void ApplyFilter(object obj)
        {
            // The reader is given only the time window. Abonent filtering happens below.
            var connectionLogs = new ConnectionLogReader(_store.ServerConfig.Config.ShareParams).Read(new LogFilter() { From = FilterFrom, To = FilterTo });
            ConnectionLogs.Clear();
            ConnectionStatLogs.Clear();
            var abonentConnections = new Dictionary<string, List<ConnectionLogItem>>();
            foreach (var item in connectionLogs)
            {
                // An entry is dropped only when abonents are selected, the entry has a connection
                // with an abonent list, and none of the selected ids is in that list. Entries
                // without a connection or abonent list always pass.
                if (FilterAbonents.Count != 0 && item.LogConnection != null && item.LogConnection.Abonents != null
                    && !FilterAbonents.Exists(x => item.LogConnection.Abonents.Contains(x.Id)))
                    continue;

                // ConnectTry entries are left out of the detail list. Inserting at index 0 shows
                // the remaining entries in the reverse of the reader's order.
                if (item.State != ConnectionLogItem.ConnectionState.ConnectTry)
                    ConnectionLogs.Insert(0, new ConnectionLogView(_store, item));

                if (item.LogConnection == null)
                    continue;

                // Groups entries by connection id for the summary list.
                if (!abonentConnections.TryGetValue(item.LogConnection.Id, out var abonentLogs))
                {
                    abonentLogs = new List<ConnectionLogItem>();
                    abonentConnections[item.LogConnection.Id] = abonentLogs;
                }

                // The check can match only when the new entry is itself ConnectTry, so only the
                // first ConnectTry of a connection is kept and entries in every other state are
                // appended.
                if (!abonentLogs.Exists(x => x.State == ConnectionLogItem.ConnectionState.ConnectTry && x.State == item.State))
                    abonentLogs.Add(item);
            }

            foreach (var abonent in abonentConnections)
            {
                // The summary row uses the group's last entry. The first entry is passed as the
                // previous one only when the last entry is a Disconnect and the group has more
                // than one entry. For entries A, B, C with C a Disconnect, the previous entry is
                // A. A lone Disconnect gets null.
                var lastConnection = abonent.Value[abonent.Value.Count - 1];
                ConnectionLogItem prevConnection = null;

                if (lastConnection.State == ConnectionLogItem.ConnectionState.Disconnect)
                    prevConnection = abonent.Value.Count > 1 ? abonent.Value[0] : null;

                ConnectionStatLogs.Add(new ConnectionLogStatView(_store, lastConnection, prevConnection));
            }
        }

        private void SelectAbonents(object obj)
        {
            var window = new AbonentsFilterWindow(_vmFactory.CreateAbonentsFilterVM());
            window.SelectedAbonents = FilterAbonents;

            var result = window.ShowDialog();
            // Only an explicit false result cancels, so a null dialog result still applies the
            // window's selection.
            if (result.HasValue && !result.Value)
                return;

            FilterAbonents = window.SelectedAbonents;
        }

        /// <summary>
        /// Exports the current contents of both lists, not a fresh read. The send is awaited inside
        /// this async void handler, and its errors are shown in a message box.
        /// </summary>
        private async void Report(object obj)
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = "Excel Documents|*.xlsx";
            dlg.FileName = "Лог соединений.xlsx";
            var result = dlg.ShowDialog();
            // Comparing the nullable result with false lets a null result continue to the export.
            if (result == false)
                return;

            try
            {
                await _mediatr.Send(new ConnectionLogReportCommand
                {
                    FilePath = dlg.FileName,
                    ConnectionLogItems = ConnectionLogs.ToList(),
                    ConnectionLogStatItems = ConnectionStatLogs.ToList()
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DownloadAudioLogs(object obj)
        {
            var dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string dstPath = dlg.SelectedPath;
            // Either path may be empty or missing, and GetAudioLogFiles skips such paths.
            var paths = new string[] { _store.ServerConfig.Config.ShareParams.Server1AudioLogPath, _store.ServerConfig.Config.ShareParams.Server2AudioLogPath };
            var logFiles = GetAudioLogFiles(paths);
            if (logFiles.Count == 0)
            {
                MessageBox.Show("Не найдено ни одного файла", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var copyLogProgress = new ProgressBarWindow();
            copyLogProgress.ProgressTitle = "Копирование аудио логов";
            copyLogProgress.ProgressMin = 0;
            copyLogProgress.ProgressMax = logFiles.Count;
            // Each copy that fails, for example because a file of that name already exists in the
            // target folder (File.Copy without overwrite), is logged and skipped. The progress
            // value is not increased for it, so the bar can stop below its maximum.
            copyLogProgress.ExecuteAction = () =>
            {
                foreach (var file in logFiles)
                {
                    try
                    {
                        File.Copy(file, Path.Combine(dstPath, Path.GetFileName(file)));
                        copyLogProgress.ProgressValue++;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Error while file {file} copy");
                    }
                }
            };

            copyLogProgress.Show();
        }

        private List<string> GetAudioLogFiles(string[] logPath)
        {
            var result = new List<string>();
            foreach (var path in logPath)
            {
                if (String.IsNullOrEmpty(path) || !Directory.Exists(path))
                    continue;

                foreach (var file in Directory.EnumerateFiles(path))
                {
                    var ctime = File.GetCreationTime(file);
                    // Both bounds are inclusive and are compared with the file's local creation
                    // time, not with times inside the file.
                    if (ctime < FilterFrom || ctime > FilterTo)
                        continue;

                    result.Add(file);
                }
            }

            return result;
        }

        private string _abonentsFilterView;
        /// <summary>
        /// Read-only summary of the selected abonent ids, set only from the FilterAbonents setter.
        /// It raises a change only when the text actually differs.
        /// </summary>
        public string AbonentsFilterView
        {
            get => _abonentsFilterView;
            set
            {
                if (_abonentsFilterView == value)
                    return;

                _abonentsFilterView = value;
                OnPropertyChanged(nameof(AbonentsFilterView));
            }
        }
    }
}
