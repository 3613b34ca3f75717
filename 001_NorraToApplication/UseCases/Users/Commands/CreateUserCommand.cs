/*
 * Creates a user through ISynapseService and returns the identifier the service gives back. The
 * validator requires a non-empty login that no user in the scoped DomainStore already has, a role
 * and a non-empty password. The handler forwards these values and rethrows any failure as
 * BusinessLogicException.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Domain.Models;

namespace NorraTo.Application.UseCases.Users.Commands
{
    public class CreateUserCommand : IRequest<string>
    {
        public string Login { get; set; }

        public string Password { get; set; }

        public UserRole? Role { get; set; }

        public override string ToString()
        {
            // Login and Role are serialized, but the password is replaced by a mask, which keeps
            // it out of the string.
            var json = JsonConvert.SerializeObject(new { Login, Password = "***", Role });

            return "CreateUserCommand: " + json;
        }
    }

    public class CreateUserCommandHandler : IRequestHandler<CreateUserCommand, string>
    {
        private readonly ILogger<CreateUserCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public CreateUserCommandHandler(
            ILogger<CreateUserCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<string> Handle(CreateUserCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Role.Value needs a non-null Role, and the NotNull rule in the validator below is
                // what requires it.
                string operatorId = await _synapseService.CreateUser(request.Login, request.Password, request.Role.Value);

                return operatorId;
            }
            catch (System.Exception e)
            {
                throw new BusinessLogicException("Ошибка создания пользователя", e);
            }
        }
    }

    public class CreateUserCommandValidator : AbstractValidator<CreateUserCommand>
    {
        private readonly DomainStore _domainStore;

        public CreateUserCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Login).NotEmpty().WithMessage("Не указан логин пользователя")
                .DependentRules(() =>
                {
                    // Uniqueness uses ordinal string equality, so "Admin" is rejected when "Admin"
                    // exists, but "admin" is accepted.
                    RuleFor(x => x.Login)
                        .Must(x => !_domainStore.Users.Any(u => u.Login == x))
                        .WithMessage("Пользователь с таким логином уже существует");
                });

            RuleFor(x => x.Role).NotNull().WithMessage("Не выбрана роль пользователя");

            // The password has only a presence check, and no length or content rule is applied
            // here.
            RuleFor(x => x.Password).NotEmpty().WithMessage("Не указан пароль пользователя");
        }
    }
}
