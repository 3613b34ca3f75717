/*
 * Creates or edits one subscriber group. A null group means a new one, and saving then sends
 * CreateGroupCommand; otherwise it sends UpdateGroupCommand with the group's Id. While a group is
 * bound, its Changed event keeps Name and SelectedColor in step with outside edits, and Close must
 * be called to detach that handler. Both commands raise OnFinished so the window can close. Save
 * raises it only after success, and name validation messages go to OnNameError instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Groups.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Группа абонентов (название и цвет): элемент списка настроек и модель окна GroupPropertyWindow.
    /// </summary>
    public class GroupVM : ViewModelBase
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<GroupVM> _logger;

        public delegate void OnFinishedDelegate();
        public event OnFinishedDelegate OnFinished;

        public delegate void OnNameErrorDelegate(string errorMessage);
        public event OnNameErrorDelegate OnNameError;

        /// <summary>
        /// Stays null for a new group, which selects the create path in SaveChanges.
        /// </summary>
        public Group Group { get; private set; }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private Color _selectedColor;
        public Color SelectedColor
        {
            get => _selectedColor;
            set => SetProperty(ref _selectedColor, value);
        }

        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public GroupVM(IMediator mediatr, DomainStore store, ILogger<GroupVM> logger, Group group)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;

            // With no group, Name stays null and SelectedColor stays the default Color until the
            // user edits them.
            if (group != null)
            {
                Group = group;
                Group.Changed.Event += UpdateGroupData;

                Name = group.Name;
                SelectedColor = ToColor(group.Color);
            }

            SaveCommand = new AsyncCommand(async () =>
            {
                // A failed save returns false, so the window stays open with the error shown.
                if (await SaveChanges())
                    OnFinished?.Invoke();
            }, () => !IsSaving);

            CancelCommand = new DelegateCommand(_ => OnFinished?.Invoke(), _ => !IsSaving);
        }

        private bool _isSaving;
        public bool IsSaving
        {
            get => _isSaving;
            // Both commands' CanExecute read this flag, so they are refreshed here to disable Save
            // and Cancel while a save is running.
            set
            {
                _isSaving = value;
                Mouse.OverrideCursor = _isSaving ? Cursors.Wait : null;
                (CancelCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SaveCommand as AsyncCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Overwrites the user's unsaved input with the group's current values.
        /// </summary>
        private void UpdateGroupData(Group sender, EventArgs args)
        {
            Name = sender.Name;
            SelectedColor = ToColor(sender.Color);
        }

        // Цвет группы хранится как RGB в int (см. ColorExtensions.ToHexColor)
        private static Color ToColor(int? color)
        {
            // If ToBrush yields null, the result is the default Color, with all channels including
            // alpha at zero.
            return color.ToHexColor().ToBrush()?.Color ?? new Color();
        }

        private static int ToInt(Color color)
        {
            // Packs the colour as 0xRRGGBB and drops alpha; for example R=0x12, G=0x34, B=0x56
            // gives 0x123456 = 1193046.
            return (color.R << 16) | (color.G << 8) | color.B;
        }

        private async Task<bool> SaveChanges()
        {
            try
            {
                IsSaving = true;
                // The setter raises change notification, so the UI shows the trimmed text.
                if (!string.IsNullOrEmpty(Name)) Name = Name.Trim();

                if (Group == null)
                {
                    await _mediatr.Send(new CreateGroupCommand
                    {
                        Name = Name,
                        Color = ToInt(SelectedColor)
                    });
                }
                else
                {
                    await _mediatr.Send(new UpdateGroupCommand
                    {
                        Id = Group.Id,
                        Name = Name,
                        Color = ToInt(SelectedColor)
                    });
                }
                return true;
            }
            catch (ValidationException ex)
            {
                // Only the first Name error goes to the name field and only the first other error
                // goes to a message box; both can appear for one failure.
                var nameError = ex.Errors.FirstOrDefault(x => x.PropertyName == nameof(Name));
                if (nameError != null)
                    OnNameError?.Invoke(nameError.ErrorMessage);

                var otherError = ex.Errors.FirstOrDefault(x => x.PropertyName != nameof(Name));
                if (otherError != null)
                    MessageBox.Show(otherError.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            catch (BusinessLogicException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error at SaveGroupChanges command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                // Runs on every path, so the cursor and the commands are always restored.
                IsSaving = false;
            }
        }

        public void Close()
        {
            if (Group != null)
            {
                // Detaches the handler added in the constructor.
                Group.Changed.Event -= UpdateGroupData;
            }
        }
    }
}
