/*
 * Changes a user's login and role. The handler reads the user from the scoped DomainStore, applies
 * the change to a clone and calls ISynapseService only when the clone differs from the stored
 * user. Any exception from these steps is rethrown as BusinessLogicException.
 */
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
    public class ChangeUserCommand : IRequest
    {
        public string Id { get; set; }

        public string Login { get; set; }

        public UserRole? Role { get; set; }

        public override string ToString()
        {
            // Serializes every property, since this command holds no password.
            var json = JsonConvert.SerializeObject(this);

            return "ChangeUserCommand: " + json;
        }
    }

    public class ChangeUserCommandHandler : IRequestHandler<ChangeUserCommand>
    {
        private readonly ILogger<ChangeUserCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeUserCommandHandler(
            ILogger<ChangeUserCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeUserCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var existentUser = _domainStore.Users.GetById(request.Id);

                // Working on a clone leaves the stored user untouched, so the Equals check below
                // can compare old values against new ones.
                var newUser = existentUser.Clone();
                // Role must be set, because with a null Role the .Value call throws
                // InvalidOperationException, which the catch reports as a failed update.
                newUser.Update(request.Login, request.Role.Value);
                
                // An unchanged user ends the command without any call to the service.
                if (existentUser.Equals(newUser))
                {
                    _logger.LogTrace("Данные пользователя не изменились");
                    return Unit.Value;
                }

                await _synapseService.UpdateUser(newUser);
            }
            catch (System.Exception e)
            {
                throw new BusinessLogicException("Ошибка обновления пользователя", e);
            }
            
            return Unit.Value;
        }
    }

}
