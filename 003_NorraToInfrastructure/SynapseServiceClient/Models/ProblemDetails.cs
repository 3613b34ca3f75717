/*
 * Holds two shapes of an error body with Title, Status and Detail. The Models class keeps Status
 * nullable. The Models.Redundancy class opts in to serialisation, keeps Status as a plain int, and
 * converts to and from the domain ErrorResponse by copying the three fields.
 */
using Newtonsoft.Json;
using NorraTo.Domain.Models.Redundancy;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class ProblemDetails
    {
        public ProblemDetails() { }
        public ProblemDetails(string title = default, int? status = default, string detail = default)
        {
            Title = title;
            Status = status;
            Detail = detail;
        }

        [JsonProperty(PropertyName = "Title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "Status")]
        public int? Status { get; set; }

        [JsonProperty(PropertyName = "Detail")]
        public string Detail { get; set; }

    }
}
namespace NorraTo.Infrastructure.SynapseServiceClient.Models.Redundancy
{
    using System.Text;
    using Newtonsoft.Json;


    /// <summary>
    /// OptIn means only members marked with JsonProperty are read or written, so a new property
    /// without the attribute is silently left out of the JSON.
    /// </summary>
    [JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class ErrorResponse
    {
        [JsonProperty("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Not nullable, so a body without a Status key deserialises to 0.
        /// </summary>
        [JsonProperty("Status")]
        public int Status { get; set; }

        [JsonProperty("Detail")]
        public string Detail { get; set; }

        /// <summary>
        /// Produces three lines, each ending with the platform newline. For example: "Title: Not
        /// found", "Status: 404", "Detail: x". A null Title or Detail prints as an empty value.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder()
                .AppendLine("Title: " + Title)
                .AppendLine($"Status: {Status}")
                .AppendLine("Detail: " + Detail)
                .ToString();
        }
    }

    public static class ErrorResponseConverter
    {
        /// <summary>
        /// Extension method. A null dataModel throws NullReferenceException when its fields are
        /// read.
        /// </summary>
        public static Domain.Models.Redundancy.ErrorResponse ToModel(this ErrorResponse dataModel)
        {
            return new Domain.Models.Redundancy.ErrorResponse()
            {
                Detail = dataModel.Detail,
                Status = dataModel.Status,
                Title = dataModel.Title
            };
        }

        public static ErrorResponse ToDataModel(this Domain.Models.Redundancy.ErrorResponse model)
        {
            return new ErrorResponse()
            {
                Detail = model.Detail,
                Status = model.Status,
                Title = model.Title
            };
        }
    }
}
