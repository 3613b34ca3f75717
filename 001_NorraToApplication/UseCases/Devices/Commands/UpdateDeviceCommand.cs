namespace NorraTo.Application.UseCases.Devices.Commands
{
    using MediatR;

    using Newtonsoft.Json;

    /// <summary>
    /// Команда на обновление устройства
    /// </summary>
    public class UpdateDeviceCommand : IRequest
    {
        /// <summary>
        /// Идентификатор устройства, которое следует обновить
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Serializes the whole command, including Title and Comment, so anything that logs
            // this object writes all their values.
            var json = JsonConvert.SerializeObject(this);

            return $"{nameof(UpdateDeviceCommand)}: {json}";
        }
    }
}
