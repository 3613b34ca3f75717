/*
 * Carries a title, a numeric status and detail text, and ToString renders them as three labelled
 * lines.
 */
using System.Text;

namespace NorraTo.Domain.Models.Redundancy
{
    public class ErrorResponse
    {
        public string Title { get; set; }
        public int Status { get; set; }
        public string Detail { get; set; }


        public override string ToString()
        {
            var sb = new StringBuilder();

            // The first line ends in a bare \n, while AppendLine ends the other two with
            // Environment.NewLine.
            sb.Append($"Title: {Title}\n")
                .AppendLine($"Status: {Status}")
                .AppendLine($"Detail: {Detail}");

            return sb.ToString();
        }
    }
}
