/*
 * Changes a user's password. The validator first checks that the Id is given and names a user in
 * the scoped DomainStore, and that the new password is given and differs from the stored one. The
 * handler then clones the stored user, sets the password on the clone and sends it to
 * ISynapseService unless it equals the original. Errors in the handler are rethrown as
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

namespace NorraTo.Application.UseCases.Users.Commands
{
    public class ChangeUserPasswordCommand : IRequest
    {
        public string Id { get; set; }

        public string Password { get; set; }

        public override string ToString()
        {
            // Only Id and a fixed mask are serialized, so the password text never appears in the
            // string.
            var json = JsonConvert.SerializeObject(new { Id, Password = "***" });

            return "ChangeUserPasswordCommand: " + json;
        }
    }

    public class ChangeUserPasswordCommandHandler : IRequestHandler<ChangeUserPasswordCommand>
    {
        private readonly ILogger<ChangeUserPasswordCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeUserPasswordCommandHandler(
            ILogger<ChangeUserPasswordCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeUserPasswordCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var existentUser = _domainStore.Users.GetById(request.Id);

                var newUser = existentUser.Clone();
                newUser.ChangePassword(request.Password);

                // Equal users mean there is nothing to send, so the method ends without calling
                // the service.
                if (existentUser.Equals(newUser))
                {
                    _logger.LogTrace("Пароль пользователя не изменился");
                    return Unit.Value;
                }

                await _synapseService.UpdateUser(newUser);
            }
            catch (System.Exception e)
            {
                throw new BusinessLogicException("Ошибка обновления пользователя (смена пароля)", e);
            }

            return Unit.Value;
        }
    }

    public class ChangeUserPasswordCommandValidator : AbstractValidator<ChangeUserPasswordCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeUserPasswordCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            // DependentRules makes the existence lookup run only after NotEmpty passes, so an
            // empty Id gives one message, not two.
            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор пользователя")
                .DependentRules(() =>
                {
                    RuleFor(x => x.Id)
                        .Must(x => _domainStore.Users.Any(u => u.Id == x))
                        .WithMessage("Пользователь с таким идентификатором не существует");
                });

            RuleFor(x => x.Password).NotEmpty().WithMessage("Не указан пароль пользователя")
                .DependentRules(() =>
                {
                    // The rule is placed on the whole command because it needs both Id and
                    // Password. For example, if user "7" has the stored password "abc", a request
                    // for "7" with "abc" fails here.
                    RuleFor(x => x)
                    .Must(x => !_domainStore.Users.Any(u => u.Id == x.Id && u.Password == x.Password))
                    .WithMessage("Пароль пользователя не изменился");
                });
        }
    }
}
