/*
 * Stores the chosen operator board's Id under one appSettings key in the executable's own
 * configuration file, and reads it back. Each call opens the configuration afresh, so a save
 * becomes visible to a later read without any state held in the class.
 */
using NorraTo.Domain.Models;
using NorraTo.Application.Services;
using System.Configuration;
using System.Linq;

namespace NorraTo.Infrastructure
{
    public class LocalPersistentSettings : ILocalPersistentSettings
    {
        private const string OPERATOR_BOARD_SETTING_KEY = "OperatorBoardId";
        public void SaveOperatorBoardSettings(OperatorBoard operatorBoard)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // An existing key has its value replaced, and Add is used only when the key is absent,
            // so the file keeps a single entry for the key.
            if (configuration.AppSettings.Settings.AllKeys.Any(x => x == OPERATOR_BOARD_SETTING_KEY))
            {
                configuration.AppSettings.Settings[OPERATOR_BOARD_SETTING_KEY].Value = operatorBoard.Id;
            }
            else
            {
                configuration.AppSettings.Settings.Add(OPERATOR_BOARD_SETTING_KEY, operatorBoard.Id);
            }
            configuration.Save();
        }

        public string GetConfiguredOperatorBoardId()
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var appSetting = configuration.AppSettings.Settings[OPERATOR_BOARD_SETTING_KEY];

            // Returns null when the key has never been saved, because the settings indexer yields
            // null for a missing key.
            return appSetting?.Value;
        }
    }
}
