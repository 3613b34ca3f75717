/*
 * JSON model of an intercom group with an id, name, description and a list of member entries. The
 * constructor stores the given list itself rather than a copy, and Abonents stays null when the
 * body omits it, so check it before iterating.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class SynIntercomGroup
    {
        public SynIntercomGroup() { }
        public SynIntercomGroup(string id = default, string name = default, string description = default, IList<SynIntercomGroupAbonent> abonents = default)
        {
            Id = id;
            Name = name;
            Description = description;
            Abonents = abonents;
        }

        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "Abonents")]
        public IList<SynIntercomGroupAbonent> Abonents { get; set; }
    }
}
