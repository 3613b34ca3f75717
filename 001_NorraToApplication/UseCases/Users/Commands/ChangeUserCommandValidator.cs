/*
 * Checks a ChangeUserCommand against the users held in DomainStore. The target id must exist, the
 * login must not belong to another user, and a role must be given. A current user with the User
 * role cannot change anyone's role, and a current admin cannot take the Admin role away from
 * themselves.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using System.Linq;

namespace NorraTo.Application.UseCases.Users.Commands
{
    public class ChangeUserCommandValidator : AbstractValidator<ChangeUserCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeUserCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            
            // StopOnFirstFailure makes an empty id skip the existence lookup, so it reports one
            // message.
            RuleFor(x => x.Id)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage("Не указан идентификатор пользователя")
                .Must(x => _domainStore.Users.Any(u => u.Id == x))
                .WithMessage("Пользователь с таким идентификатором не существует");
            
            RuleFor(x => x.Login)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage("Не указан логин пользователя")
                .Must((x, login) => !_domainStore.Users.Any(u => u.Login == x.Login && u.Id != x.Id))
                .WithMessage("Пользователь с таким логином уже существует");
            
            RuleFor(x => x.Role)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotNull()
                .WithMessage("Не выбрана роль пользователя");

            RuleFor(x => x.Role)
                .Must((x, role) => _domainStore.Users.All(u => u.Id != x.Id || u.Role == role))
                .When(x => x.Role.HasValue)
                .When(x => _domainStore.Users.Current.Role == UserRole.User)
                .WithMessage("Только администратор может изменить роль пользователя");

            RuleFor(x => x.Role)
                .Must(role => role == UserRole.Admin)
                .When(x => x.Role.HasValue)
                .When(x => _domainStore.Users.Current.Id == x.Id && _domainStore.Users.Current.Role == UserRole.Admin)
                .WithMessage("Нельзя понизить роль текущего пользователя");
        }
    }
}
