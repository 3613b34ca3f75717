/*
 * Deletes a user by identifier through ISynapseService. The validator checks that the Id is given,
 * names a user in the scoped DomainStore and is not the store's Current user. The handler then
 * makes the single service call and rethrows any failure as BusinessLogicException.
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

namespace NorraTo.Application.UseCases.Users.Commands
{
    public class DeleteUserCommand : IRequest
    {
        public string Id { get; set; }

        public override string ToString()
        {
            // Only Id is present, so the whole command is serialized.
            var json = JsonConvert.SerializeObject(this);

            return "DeleteUserCommand: " + json;
        }
    }

    public class DeleteUserCommandHandler : IRequestHandler<DeleteUserCommand>
    {
        private readonly ILogger<DeleteUserCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public DeleteUserCommandHandler(
            ILogger<DeleteUserCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(DeleteUserCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The handler checks nothing itself and relies on the validator for the existence
                // and self-deletion checks.
                await _synapseService.DeleteUser(request.Id);
            }
            catch (System.Exception e)
            {
                throw new BusinessLogicException("Ошибка удаления пользователя", e);
            }

            return Unit.Value;
        }
    }

    public class DeleteUserCommandValidator : AbstractValidator<DeleteUserCommand>
    {
        private readonly DomainStore _domainStore;

        public DeleteUserCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            // Both DependentRules blocks hang on the NotEmpty rule, so the existence and
            // self-deletion checks run only for a non-empty Id and do not depend on each other.
            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор пользователя")
                .DependentRules(() =>
                {
                    RuleFor(x => x.Id)
                        .Must(x => _domainStore.Users.Any(u => u.Id == x))
                        .WithMessage("Пользователь с указанным идентификатором не существует");
                })
                .DependentRules(() =>
                {
                    // Compares against the Id of Users.Current, so a request whose Id equals that
                    // user's Id fails even though the user exists.
                    RuleFor(x => x.Id)
                        .Must(x => _domainStore.Users.Current.Id != x)
                        .WithMessage("Невозможно удалить свою собственную учетную запись");
                });
        }
    }
}
